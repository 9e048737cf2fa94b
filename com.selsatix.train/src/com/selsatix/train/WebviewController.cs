/*
 * Shows app and web pages in a UniWebView component added to this GameObject, and passes page
 * requests back to the app. Awake publishes the instance and maps URL paths to handlers. Start
 * registers the "WeChat/wxMiniProgram" and "Web/show" handlers with MessageReceiver. Open builds
 * the full URL with session and client parameters, and ShowUrl silences sound, creates a fresh web
 * view and shows it. Closing runs the OnShouldClose handler, which tears the view down, restores
 * sound, orientation and input, and then calls the caller's onClose. PayCallback receives payment
 * results and reacts through a task posted to Public.
 */
using com.selsatix.phonics.DataBase;
using LitJson;
using System;
using System.Collections.Generic;
using System.Text;
using UnityEngine;
using Uri = System.Uri;

namespace com.selsatix.train
{
    public class WebviewController : MonoBehaviour
    {
        /// <summary>
        /// Assigned in Awake, so the most recently awakened controller is the one used.
        /// </summary>
        public static WebviewController Instance { get; private set; }

        private const string ReleaseHead = "https://www.train-app.example/";
        private const string DebugHead = "http://test.train-app.example:83/";
        /// <summary>
        /// Only messages with this scheme are dispatched. The message path names the listener key
        /// registered in InitListeners.
        /// </summary>
        private const string UrlScheme = "u3dscheme";

        // URLs.
        public const string ShopCenter = "myhtml/bigComplexWeb/app/buyCourse.html";
        /// <summary>
        /// Relative page paths: Open prefixes them with UrlHead and appends the session parameters.
        /// </summary>
        public const string Read = "myhtml/market/apptz/index.html";
        public const string UserAgreement = "myhtml/change_app/CourseCenter/html/userAgreement.html";
        public const string DeleteAccount = "myhtml/change_app/component/cancellation2.html";

        /// <summary>
        /// HttpUtils.Mode 0 selects the release host, and any other mode selects the debug host.
        /// </summary>
        private static string UrlHead
        {
            get
            {
                if (HttpUtils.Mode != 0)
                {
                    return DebugHead;
                }

                return ReleaseHead;
            }
        }

        private UniWebView _webview;

        /// <summary>
        /// Maps a message path to a combined delegate; the capacity of 10 is only an initial size.
        /// </summary>
        private readonly Dictionary<string, Action<UniWebViewMessage>> _listeners = new Dictionary<string, Action<UniWebViewMessage>>(10);

        /// <summary>
        /// Becomes false as soon as the close handler nulls the field, even before the component is
        /// gone.
        /// </summary>
        public bool Visible => _webview != null && _webview.isActiveAndEnabled;

        private void Awake()
        {
            Instance = this;
            InitListeners();
        }

        void Start()
        {
            InitMessages();
        }

        /// <summary>
        /// Destroys any existing UniWebView component so only one view is live, then creates a new
        /// one framed by this object's RectTransform. The cast gives null if the transform is not a
        /// RectTransform.
        /// </summary>
        private void CreateWebView(Action onClose = null, bool isGame = false)
        {
            if (_webview != null) Destroy(_webview);
            _webview = gameObject.AddComponent<UniWebView>();
            _webview.SetShowSpinnerWhileLoading(false);
            _webview.ReferenceRectTransform = transform as RectTransform;
            _webview.AddUrlScheme(UrlScheme);
            // Logs the raw message outside release mode, drops messages with other schemes and
            // ignores paths with no listener.
            _webview.OnMessageReceived += ((UniWebView view, UniWebViewMessage message) =>
            {
                if (HttpUtils.Mode != 0)
                {
                    Debug.Log("来自网页：" + message.RawMessage);
                }

                if (message.Scheme != UrlScheme)
                {
                    return;
                }

                if (_listeners.ContainsKey(message.Path))
                {
                    _listeners[message.Path]?.Invoke(message);
                }
            });

            // Returns false when the view is already closed, so a repeated close request does
            // nothing. Nulling the field before the cleanup means LoadPage, OnBackClick and
            // PayCallback treat the view as gone from this point on.
            _webview.OnShouldClose += ((UniWebView view) =>
            {
                if (_webview == null)
                {
                    return false;
                }

                UniWebView webview = _webview;
                _webview = null;

                Debug.Log("Webview OnShouldClose");
                webview.Stop();

                // Cache and cookies are cleared on every close, so the next page starts without
                // this page's cookies.
                webview.CleanCache();
                UniWebView.ClearCookies();


                PlatformMethod.Instance.HideWebUI();

                // When a "MainMono" object exists, it receives "Web/close" and handles resuming.
                // Otherwise background music is restarted here.
                GameObject main = GameObject.Find("MainMono");
                if (main != null)
                {
                    main.SendMessage("OnMsg", "Web/close");
                }
                else
                {
                    SoundManager.Instance.PlayBgm(null, 0.5f, -1, -1, true);
                }

                if (MainController.Instance != null)
                {
                    GameUtils.ChangeScreenOrientation(true);
                }

                // Input is re-enabled before the caller's onClose runs.
                Public.Instance.Clickable = true;
                onClose?.Invoke();
                return true;
            });
        }

        /// <summary>
        /// Handlers for the same path are combined with +=. Adding the same handler twice makes it
        /// run twice, while alias keys such as "pay" and "requestPay" each run RequestPay once.
        /// </summary>
        public void AddListener(string path, Action<UniWebViewMessage> listener)
        {
            if (_listeners.ContainsKey(path))
            {
                _listeners[path] += listener;
            }
            else
            {
                _listeners[path] = listener;
            }
        }

        /// <summary>
        /// In the Windows editor the URL opens in the system browser and returns early, so onClose
        /// is never called. Elsewhere, sound is stopped, a new view is created and shown without a
        /// transition. The web UI is shown only when isGame is false.
        /// </summary>
        public void ShowUrl(string url, Action onClose = null, bool isGame = false)
        {
            if (HttpUtils.Mode != 0)
            {
                Debug.Log("打开url:" + url);
            }

            if (Application.platform == RuntimePlatform.WindowsEditor)
            {
                Application.OpenURL(url);
                return;
            }

            SoundManager.Instance.StopAllSound();
            SoundManager.Instance.StopBgm(0.5f);

            CreateWebView(onClose, isGame);
            _webview.Load(url);
            _webview.Show(false, UniWebViewTransitionEdge.None, 0.4f, null);

            if (!isGame)
            {
                PlatformMethod.Instance.ShowWebUI();
            }
        }

        /// <summary>
        /// Reuses the open view and loads the raw URL without adding parameters; cache and cookies
        /// are cleared right after the load is issued. With no view, Open builds the full URL and
        /// creates one.
        /// </summary>
        public void LoadPage(string url)
        {
            if (_webview)
            {
                _webview.Load(url);
                _webview.CleanCache();
                UniWebView.ClearCookies();
            }
            else
            {
                Open(url, new Dictionary<string, string>(8));
            }
        }

        /// <summary>
        /// With no network it shows the network window and returns; nothing opens and onClose is
        /// not called. The caller's dictionary is filled in place. Dictionary.Add throws on
        /// duplicates, so data must not already contain any of the keys added here.
        /// </summary>
        public void Open(string action, Dictionary<string, string> data, Action onClose = null, bool isGame = false)
        {
            if (Application.internetReachability == NetworkReachability.NotReachable)
            {
                Public.Instance.ShowNetworkWindow(null);
                return;
            }

            // The uid and token are sent only to relative paths or to absolute URLs on the release
            // or debug host, not to other sites.
            if (!action.StartsWith("http") || IsAppHost(action))
            {
                data.Add("uid", UserPrefs.UserId);
                data.Add("token", UserPrefs.Token);
            }

            data.Add("client_version", HttpUtils.Version());
            data.Add("package_name", HttpUtils.PkgName());
            data.Add("channel", HttpUtils.AppChannel());
            data.Add("channels", HttpUtils.AppChannel());
            data.Add("isFrom", "u3d");

            StringBuilder builder = new StringBuilder();
            if (!action.StartsWith("http"))
            {
                builder.Append(UrlHead);
            }

            // EscapeUriString keeps ? and & intact, so an action that already has a query gets &
            // as the separator. Example: "a.html?x=1" becomes ".../a.html?x=1&uid=...". Values go
            // through EscapeDataString, and a null value is sent as "".
            builder.Append(Uri.EscapeUriString(action)).Append(action.Contains("?") ? "&" : "?");
            foreach (KeyValuePair<string, string> item in data)
            {
                builder.Append(item.Key).Append("=").Append(Uri.EscapeDataString(item.Value ?? "")).Append("&");
            }

            // Removes the trailing "&"; data always holds at least the five client entries at this
            // point, so the last character is always "&".
            builder.Length -= 1;

            string url = builder.ToString();
            ShowUrl(url, onClose, isGame);
        }

        private static bool IsAppHost(string url)
        {
            if (!Uri.TryCreate(url, UriKind.Absolute, out Uri uri))
            {
                return false;
            }

            string authority = uri.GetLeftPart(UriPartial.Authority);
            return string.Equals(authority, new Uri(ReleaseHead).GetLeftPart(UriPartial.Authority), StringComparison.OrdinalIgnoreCase)
                || string.Equals(authority, new Uri(DebugHead).GetLeftPart(UriPartial.Authority), StringComparison.OrdinalIgnoreCase);
        }

        /// <summary>
        /// Goes back in the page history when possible. Otherwise it asks UniWebView to close,
        /// which runs the OnShouldClose handler above.
        /// </summary>
        private void OnBackClick(string clicked)
        {
            if (!_webview)
            {
                return;
            }

            SoundManager.Instance.PlayButton();
            if (_webview.CanGoBack)
            {
                _webview.GoBack();
            }
            else
            {
                _webview.InternalOnShouldClose();
            }
        }

        /// <summary>
        /// Several aliases point to the same handler, such as openwx and openWeixin, so pages can
        /// use either name.
        /// </summary>
        private void InitListeners()
        {
            AddListener("openwx", OpenWx);
            AddListener("openWeixin", OpenWx);
            AddListener("pay", RequestPay);
            AddListener("requestPay", RequestPay);
            AddListener("tel", CallPhone);
            AddListener("logout", Logout);
            AddListener("launchMiniProgram", LaunchMiniProgram);
            AddListener("jumpApp", JumpApp);
            AddListener("closeWeb", CloseWeb);
        }

        private void OpenWx(UniWebViewMessage message)
        {
            Application.OpenURL("weixin://");
        }

        /// <summary>
        /// The Dictionary indexer throws if "type" or "orderinfo" is missing. Type "1" goes to
        /// AliPay and "2" to WeChatPay; any other value shows an error window.
        /// </summary>
        private void RequestPay(UniWebViewMessage message)
        {
            Dictionary<string, string> args = message.Args;
            string type = args["type"];
            string orderinfo = args["orderinfo"];

            Debug.Log("type:" + type);
            Debug.Log("orderinfo:" + orderinfo);
            if (type == "1")
            {
                Debug.Log("AliPay");
                PlatformMethod.Instance.AliPay(orderinfo);
            }
            else if (type == "2")
            {
                Debug.Log("WechatPay");
                PlatformMethod.Instance.WeChatPay(orderinfo);
            }
            else
            {
                Public.Instance.ShowWindow("请求支付", "请求支付失败，请稍后重试。", null, false, null, "确  定");
            }
        }

        /// <summary>
        /// Any code other than "1" or "0" produces the same failure text as "-1". The work runs as
        /// a task posted to Public. If the view has already closed, nothing is shown. Otherwise the
        /// view is hidden but not destroyed.
        /// </summary>
        public void PayCallback(string resultCode)
        {
            Debug.Log("支付回调: " + resultCode);
            string result = "";
            switch (resultCode)
            {
                case "1":
                    result = "支付成功";
                    break;
                case "0":
                    result = "已取消支付";
                    break;
                case "-1":
                    result = "支付失败";
                    break;
                default:
                    result = "支付失败";
                    break;
            }


            Public.Instance.PostTask(() =>
            {
                if (_webview == null)
                {
                    return;
                }

                _webview.Hide(false, UniWebViewTransitionEdge.None, 0.4f, null);
                PlatformMethod.Instance.HideWebUI();
                Public.Instance.Clickable = true;
                Public.Instance.ShowWindow("支付结果", result, (bool _) =>
                {
                    // Success goes back or closes the view and refreshes levels. Any other result
                    // reopens ShopCenter through Open, which replaces the hidden view with a new
                    // one.
                    if (result == "支付成功")
                    {
                        OnBackClick("");
                        MainController.Instance.RefreshLevel();
                    }
                    else
                    {
                        Instance.Open(ShopCenter, new Dictionary<string, string>(10));
                    }
                }, false, null, "确  定");
            });
        }

        private void CallPhone(UniWebViewMessage message)
        {
            string phone = message.Args["phone"];
            // iOS uses the telprompt scheme and other platforms use tel; a missing "phone"
            // argument throws.
            Application.OpenURL(Application.platform == RuntimePlatform.IPhonePlayer ? ("telprompt://" + phone) : ("tel://" + phone));
        }

        private void Logout(UniWebViewMessage message)
        {
            UserPrefs.ForcedLogout();
        }

        private void LaunchMiniProgram(UniWebViewMessage message)
        {
            string userName = message.Args["userName"];
            string path = message.Args["path"];
            // int.Parse throws if "type" is missing or not numeric.
            int type = int.Parse(message.Args["type"]);
            PlatformMethod.Instance.WxMiniProgram(userName, path, type);
        }

        private void CloseWeb(UniWebViewMessage message)
        {
            OnBackClick("");
        }

        private void JumpApp(UniWebViewMessage message)
        {
            // All message arguments are passed on as a single JSON object.
            PlatformMethod.Instance.JumpApp(JsonMapper.ToJson(message.Args));
        }

        /// <summary>
        /// The handlers return "1" when they act and "0" when they refuse.
        /// </summary>
        private void InitMessages()
        {
            MessageReceiver.Instance.RegisterHandler("WeChat/wxMiniProgram", OnWxMiniProcess);
            MessageReceiver.Instance.RegisterHandler("Web/show", OnOpenAction);
        }

        private string OnWxMiniProcess(string json)
        {
            // Refuses with a notice window when no user is logged in or IsAppVerify is set.
            if (!UserPrefs.HasUser() || UserPrefs.IsAppVerify)
            {
                Public.Instance.ShowWindow("课程", "此功能正在开发中，敬请期待！", _ => { }, false, null, "确  定");
                return "0";
            }

            JsonData value = JsonMapper.ToObject(json);
            // The third argument is 0 in release mode and 2 otherwise.
            PlatformMethod.Instance.WxMiniProgram(value["userName"].ToString(), value["path"].ToString(),
                HttpUtils.Mode == 0 ? 0 : 2);
            return "1";
        }

        private string OnOpenAction(string json)
        {
            JsonData value = JsonMapper.ToObject(json);

            Dictionary<string, string> map = new Dictionary<string, string>(10);
            // Opened with isGame true, so the web UI is not shown. The empty map still receives
            // the client parameters, plus the session parameters when the URL belongs to the app.
            Open(value["url"].ToString(), map, null, true);
            return "1";
        }
    }
}
