/*
 * Sends app requests to native features through one shared object whose subclass is picked from
 * Application.platform the first time Instance is read. On iPhone players each call goes to a C
 * function linked into the app binary. On Android each call goes by name to a Java method on the
 * current Unity activity. On any other platform, the Unity editor included, void calls are logged
 * and value calls return fixed strings. Callers should go through Instance and the abstract
 * members; the extra Android-only getters need a cast to PlatformAndroid.
 */
using System.Runtime.InteropServices;
using UnityEngine;
using UnityEngine.Networking;

namespace com.selsatix.train
{
    /// <summary>
    /// 各平台原生方法的封装
    /// </summary>
    public abstract class PlatformMethod
    {
        //单例
        private static PlatformMethod _instance;

        public static PlatformMethod Instance
        {
            get
            {
                // The object is built here on first access, not when the type loads, and every
                // later read returns that same object.
                if (_instance == null)
                {
                    switch (Application.platform)
                    {
                        //Iphone 平台
                        case RuntimePlatform.IPhonePlayer:
                            _instance = new PlatformIos();
                            break;
                        //安卓平台
                        case RuntimePlatform.Android:
                            _instance = new PlatformAndroid();
                            break;
                        // Every platform other than iPhone player and Android gets
                        // PlatformDefault, which has no native code behind it.
                        default:
                            _instance = new PlatformDefault();
                            break;
                    }
                }

                return _instance;
            }
        }

        /// <summary>
        /// Every subclass must implement each member below. A subclass with nothing native to call
        /// still overrides it, either as an empty body or with a log line.
        /// </summary>
        public abstract void GoHome();
        public abstract string NativeMode();
        public abstract string DeviceCode();
        public abstract void ShowWebUI();
        public abstract void HideWebUI();
        public abstract void WxMiniProgram(string userName, string path, int type);
        public abstract void InitSingSound(string json);
        public abstract void StartSingSound(string json);
        public abstract void StopSingSound();
        public abstract void ShowDatePicker(string msSince1970);
        public abstract void SystemAlertView(string title, string content);
        public abstract string GetChannelId();
        public abstract void OnUmengSignIn(string uid);
        public abstract void OnUmengSignOff();
        public abstract void InstallApk(string apkPath);
        public abstract void AlicomLogin();
        public abstract void ShanyanLogin();
        public abstract void WeChatPay(string orderInfo);
        public abstract void AliPay(string orderInfo);
        public abstract void JumpApp(string data);


        #region iOS平台调用

        /// <summary>
        /// Each override forwards to the extern of the same name in lower camel case. GoHome,
        /// OnUmengSignIn, OnUmengSignOff and InstallApk do nothing here, and GetChannelId returns
        /// the constant "ios" without a native call.
        /// </summary>
        public class PlatformIos : PlatformMethod
        {
            /// <summary>
            /// "__Internal" makes Unity bind to a function statically linked into the iOS app
            /// rather than to a separate library. The C symbol names must therefore match these
            /// method names exactly.
            /// </summary>
            [DllImport("__Internal")]
            public static extern string nativeMode();

            [DllImport("__Internal")]
            public static extern string getIDFA();

            [DllImport("__Internal")]
            public static extern void showUI();

            [DllImport("__Internal")]
            public static extern void hideUI();

            [DllImport("__Internal")]
            public static extern void wxMiniProgram(string userName, string path, int type);

            [DllImport("__Internal")]
            public static extern void initSingSound(string json);

            [DllImport("__Internal")]
            public static extern void startSingSound(string json);

            [DllImport("__Internal")]
            public static extern void stopSingSound();

            [DllImport("__Internal")]
            public static extern void showDatePicker(string msSince1970);

            [DllImport("__Internal")]
            public static extern void systemAlertView(string title, string content);

            [DllImport("__Internal")]
            public static extern void alicomLogin();

            [DllImport("__Internal")]
            public static extern void shanyanLogin();

            [DllImport("__Internal")]
            public static extern void weChatPay(string orderInfo);

            [DllImport("__Internal")]
            public static extern void aliPay(string orderInfo);

            [DllImport("__Internal")]
            public static extern void jumpApp(string data);

            public override void GoHome()
            {
            }

            public override string NativeMode()
            {
                return nativeMode();
            }

            /// <summary>
            /// On iOS this value comes from getIDFA, while on Android DeviceCode comes from
            /// getUUID. The same member can therefore return different kinds of identifier on each
            /// platform.
            /// </summary>
            public override string DeviceCode()
            {
                return getIDFA();
            }

            public override void ShowWebUI()
            {
                showUI();
            }

            public override void HideWebUI()
            {
                hideUI();
            }

            public override void WxMiniProgram(string userName, string path, int type)
            {
                wxMiniProgram(userName, path, type);
            }

            public override void InitSingSound(string json)
            {
                initSingSound(json);
            }

            public override void StartSingSound(string json)
            {
                startSingSound(json);
            }

            public override void StopSingSound()
            {
                stopSingSound();
            }

            public override void ShowDatePicker(string msSince1970)
            {
                showDatePicker(msSince1970);
            }

            public override void SystemAlertView(string title, string content)
            {
                systemAlertView(title, content);
            }

            public override string GetChannelId()
            {
                return "ios";
            }

            public override void OnUmengSignIn(string uid)
            {
            }

            public override void OnUmengSignOff()
            {
            }

            public override void InstallApk(string apkPath)
            {
            }

            public override void AlicomLogin()
            {
                alicomLogin();
            }

            public override void ShanyanLogin()
            {
                shanyanLogin();
            }


            public override void WeChatPay(string orderInfo)
            {
                weChatPay(orderInfo);
            }

            public override void AliPay(string orderInfo)
            {
                aliPay(orderInfo);
            }

            public override void JumpApp(string data)
            {
                jumpApp(data);
            }
        }
        #endregion

        #region 安卓平台调用

        /// <summary>
        /// Each override calls a method of the same name on the current activity. Java methods are
        /// looked up by name at run time, so a mismatch on either side only shows up when that
        /// member is called.
        /// </summary>
        public class PlatformAndroid : PlatformMethod
        {
            private readonly AndroidJavaObject _unityActivity;

            /// <summary>
            /// The activity is read once when the singleton is built. The same reference is then
            /// used for every later call.
            /// </summary>
            public PlatformAndroid()
            {
                var unityPlayerClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
                _unityActivity = unityPlayerClass.GetStatic<AndroidJavaObject>("currentActivity");
            }

            public override void GoHome()
            {
                _unityActivity.Call("goHome");
            }

            public override string NativeMode()
            {
                return _unityActivity.Call<string>("nativeMode");
            }

            public override string DeviceCode()
            {
                return _unityActivity.Call<string>("getUUID");
            }

            public override void ShowWebUI()
            {
                _unityActivity.Call("showWebUI");
            }

            public override void HideWebUI()
            {
                _unityActivity.Call("hideWebUI");
            }

            public override void WxMiniProgram(string userName, string path, int type)
            {
                _unityActivity.Call("wxMiniProgram", userName, path, type);
            }

            public override void InitSingSound(string json)
            {
                _unityActivity.Call("initSingSound", json);
            }

            /// <summary>
            /// setUserId is sent before startSingSound on every start, and UserPrefs.UserId is read
            /// fresh each time, so a user change between sessions is passed along.
            /// </summary>
            public override void StartSingSound(string json)
            {
                _unityActivity.Call("setUserId", UserPrefs.UserId);
                _unityActivity.Call("startSingSound", json);
            }

            public override void StopSingSound()
            {
                _unityActivity.Call("stopSingSound");
               
            }

            public override void ShowDatePicker(string msSince1970)
            {
                _unityActivity.Call("showDatePicker", msSince1970);
            }

            public override void SystemAlertView(string title, string content)
            {
                _unityActivity.Call("systemAlertView", title, content);
            }

            /// <summary>
            /// GetImei and the getters after it are not declared on PlatformMethod. Callers must
            /// cast Instance to PlatformAndroid, and that cast only succeeds when running on
            /// Android.
            /// </summary>
            public string GetImei()
            {
                return _unityActivity.Call<string>("getImei");
            }

            public override string GetChannelId()
            {
                return _unityActivity.Call<string>("getChannelId");
            }

            public string GetAndroidId()
            {
                return _unityActivity.Call<string>("getAndroidId");
            }

            public string GetIPAddress()
            {
                return _unityActivity.Call<string>("getIPAddress");
            }

            public string GetMacAddress()
            {
                return _unityActivity.Call<string>("getMacAddress");
            }

            public string GetUA()
            {
                return _unityActivity.Call<string>("getUA");
            }

            public string GetOaid()
            {
                return _unityActivity.Call<string>("getOaid");
            }

            public string GetGeo()
            {
                return _unityActivity.Call<string>("getGeo");
            }

            public override void OnUmengSignIn(string uid)
            {
                _unityActivity.Call("onUmengSignIn", uid);
            }

            public override void OnUmengSignOff()
            {
                _unityActivity.Call("onUmengSignOff");
            }

            public override void InstallApk(string apkPath)
            {
                _unityActivity.Call("installApk", apkPath);
            }

            public override void AlicomLogin()
            {
                _unityActivity.Call("alicomLogin");
            }
            
            public override void ShanyanLogin()
            {
                _unityActivity.Call("shanyanLogin");
            }

            /// <summary>
            /// Parses orderInfo with LitJson into WechatPayInfoResponse. It then passes seven of
            /// its fields to the Java method as separate string arguments. If orderInfo is not
            /// valid JSON, the parse throws before any native call is made.
            /// </summary>
            public override void WeChatPay(string orderInfo)
            {
                WechatPayInfoResponse response =
                    LitJson.JsonMapper.ToObject<WechatPayInfoResponse>(orderInfo);

                string appid = response.appid;
                string partnerid = response.partnerid;
                string prepayid = response.prepayid;
                string noncestr = response.noncestr;
                string timestamp = response.timestamp;
                string sign = response.sign;
                string package = response.package;

                Debug.Log("appid:" + appid);
                Debug.Log("package:" + package);
                Debug.Log("noncestr:" + noncestr);
                Debug.Log("partnerid:" + partnerid);
                Debug.Log("prepayid:" + prepayid);
                Debug.Log("sign:" + sign);
                Debug.Log("timestamp:" + timestamp);

                // The argument order here is appid, partnerid, prepayid, noncestr, timestamp,
                // sign, package, which differs from the log order above. It must match the
                // parameter order of the Java weChatPay method.
                _unityActivity.Call("weChatPay", appid, partnerid, prepayid, noncestr, timestamp,
                    sign, package);
            }

            public override void AliPay(string orderInfo)
            {
                _unityActivity.Call("aliPay", orderInfo);
            }

            /// <summary>
            /// Tries three fallbacks in turn. Example: with androidAppName "a", marketNameByChannel
            /// "m", marketDeepLink "d" and appDownload "u", openApp("a") returning true ends the
            /// call. Otherwise, if "m" is not installed, "u" is opened. If "m" is installed but
            /// launchAppMarket("m","d") returns false, "u" is also opened. Only a successful market
            /// launch skips the URL.
            /// </summary>
            public override void JumpApp(string data)
            {
                var jsonData = LitJson.JsonMapper.ToObject(data);

                if (!OpenApp(jsonData["androidAppName"].ToString()))
                {
                    // Because || short-circuits, launchAppMarket is never called when
                    // checkAppInstalled reports the market package as missing.
                    if (!CheckAppInstalled(jsonData["marketNameByChannel"].ToString())
                        || !LaunchAppMarket(jsonData["marketNameByChannel"].ToString(),
                            jsonData["marketDeepLink"].ToString()))
                    {
                        Application.OpenURL((jsonData["appDownload"].ToString()));
                    }
                }
            }


            /// <summary>
            /// This helper and the next two are private and return the Java method's boolean result
            /// unchanged. JumpApp relies on those values to decide which fallback to take next.
            /// </summary>
            bool CheckAppInstalled(string pkgName)
            {
                return _unityActivity.Call<bool>("checkAppInstalled", pkgName);
            }

            bool OpenApp(string pkgName)
            {
                return _unityActivity.Call<bool>("openApp", pkgName);
            }

            bool LaunchAppMarket(string marketPkgName, string deepLink)
            {
                return _unityActivity.Call<bool>("launchAppMarket", marketPkgName, deepLink);
            }
        }
        #endregion

        /// <summary>
        /// Used wherever neither native bridge applies. NativeMode returns "Default", DeviceCode
        /// returns an empty string, GetChannelId returns "ios" and GoHome does nothing. Every other
        /// member only writes a Debug.Log line with its arguments.
        /// </summary>
        public class PlatformDefault : PlatformMethod
        {
            public override void GoHome()
            {
            }

            public override string NativeMode()
            {
                return "Default";
            }

            /// <summary>
            /// Callers that use the device code as an identifier get an empty string here and need
            /// to handle that case.
            /// </summary>
            public override string DeviceCode()
            {
                return "";
            }

            public override void ShowWebUI()
            {
                // GetType().FullName of a nested type joins names with a plus sign. Log lines
                // therefore start with com.selsatix.train.PlatformMethod+PlatformDefault, or with
                // a subclass's name if one is derived from it.
                Debug.Log(GetType().FullName + "======ShowWebUI");
            }

            public override void HideWebUI()
            {
                Debug.Log(GetType().FullName + "======HideWebUI");
            }

            public override void WxMiniProgram(string userName, string path, int type)
            {
                // Arguments are separated by tabs, so the user name, path and numeric type can be
                // told apart in the log even when one of them is empty.
                Debug.Log($"{GetType().FullName}======WxMiniProgram : {userName}\t{path}\t{type}");
            }

            public override void InitSingSound(string json)
            {
                Debug.Log(GetType().FullName + "======InitSingSound : " + json);
            }

            public override void StartSingSound(string json)
            {
                Debug.Log(GetType().FullName + "======StartSingSound : " + json);
            }

            public override void StopSingSound()
            {
                Debug.Log(GetType().FullName + "======StopSingSound");
            }

            public override void ShowDatePicker(string msSince1970)
            {
                Debug.Log(GetType().FullName + "======ShowDatePicker : " + msSince1970);
            }

            public override void SystemAlertView(string title, string content)
            {
                Debug.Log(GetType().FullName + "======SystemAlertView : " + title + "\t" + content);
            }

            public override string GetChannelId()
            {
                return "ios";
            }

            public override void OnUmengSignIn(string uid)
            {
                Debug.Log(GetType().FullName + "======OnUmengSignIn : " + uid);
            }

            public override void OnUmengSignOff()
            {
                Debug.Log(GetType().FullName + "======OnUmengSignOff");
            }

            public override void InstallApk(string apkPath)
            {
                Debug.Log(GetType().FullName + "======InstallApk : " + apkPath);
            }

            public override void AlicomLogin()
            {
                Debug.Log($"{GetType().FullName}======AlicomLogin");
            }

            public override void ShanyanLogin()
            {
                Debug.Log($"{GetType().FullName}======ShanyanLogin");
            }

            public override void WeChatPay(string orderInfo)
            {
                // Logs the raw order JSON as passed in. Unlike the Android override, nothing is
                // parsed here, so malformed input does not throw in the editor.
                Debug.Log(GetType().FullName + "======WeChatPay : " + orderInfo);
            }

            public override void AliPay(string orderInfo)
            {
                Debug.Log(GetType().FullName + "======AliPay : " + orderInfo);
            }

            public override void JumpApp(string data)
            {
                // The data JSON is logged without being parsed, so none of the app, market or URL
                // fallbacks run on this platform.
                Debug.Log(GetType().FullName + "======JumpApp : " + data);
            }
        }
    }
}
