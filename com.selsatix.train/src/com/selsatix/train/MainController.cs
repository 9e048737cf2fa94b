/*
 * Drives the main lesson screen for a logged-in user or a visitor. Awake finds UI parts, wires the
 * buttons and the back-press handler, and for a logged-in user hooks pull-to-refresh; for a
 * visitor it forces the Nt lesson type at "Lv.1". Start then either refreshes the display, uploads
 * stored study logs and progress and fetches class info from the server, or, for a visitor, loads
 * bundled class info JSON from Resources. Server requests are throttled through _checkTime. A
 * successful class-info response is stored in LessonPrefs, triggers the common-resource check and
 * updates the level display.
 */
using System;
using System.Collections.Generic;
using System.IO;
using com.selsatix.phonics.DataBase;
using DG.Tweening;
using DG.Tweening.Core;
using DG.Tweening.Plugins.Options;
using LitJson;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace com.selsatix.train
{
    public class MainController : MonoBehaviour
    {
        public static MainController Instance { get; private set; }
        /// <summary>
        /// Static, so it keeps its value when the screen is rebuilt; it is cleared only in Start's
        /// logged-in branch, so the version check and sign-in report run on the first such Start of
        /// the process.
        /// </summary>
        private static bool _isFirstEnter = true;

        public GameObject coinWindowPrefab;
        public GameObject introWindowPrefab;
        public GameObject levelWindowPrefab;
        public GameObject dayPrefab;
        public Sprite[] lessonStates;

        private LessonManager _lessonManager;

        private RawImage _rawHead;
        private Texture _defaultHead;
        private Text _txtUserInfo;
        private Text _txtLevel;

        /// <summary>
        /// Maps a request key ("userInfo", or lesson type and level) to the server systemTime of
        /// its last successful response; 0 marks a key that was allowed once but has no response
        /// stored yet.
        /// </summary>
        private readonly Dictionary<string, long> _checkTime = new Dictionary<string, long>(20);

        private void Awake()
        {
            GameUtils.ChangeScreenOrientation(true);
            Instance = this;
            UserPrefs.UserAgreement = true;
            // LessonManager is given the scroll content that holds the lesson entries and is
            // refreshed through RefreshLevel.
            _lessonManager = new LessonManager(transform.Find("Bottom/Viewport/Content").GetComponent<RectTransform>());
            // InitUI runs only in this branch, so the head and text fields stay null for visitors;
            // RefreshUser and RefreshLevel return early without a user, which keeps them off those
            // fields.
            if (UserPrefs.HasUser())
            {
                // 有登录账号是，设置为非游客
                UserPrefs.IsVisitor = false;
                // 当下拉刷新时触发
                transform.Find("Bottom").GetComponent<RefreshScrollRect>().RefreshEvent += delegate
                {
                    // Pull-to-refresh re-fetches user info at most every 300 seconds and class
                    // info for the current type and level at most every 5 seconds.
                    CheckUserInfo();
                    CheckAppClassInfo(UserPrefs.LessonType, UserPrefs.Level, 5);
                };
                InitUI();
            }
            else
            {
                // 没有没有登录账号时，设置为游客
                UserPrefs.IsVisitor = true;
                // These visitor defaults match the bundled class info that Start stores under
                // LessonType.Nt.
                UserPrefs.LessonType = LessonType.Nt;
                UserPrefs.Level = "Lv.1";
                Debug.Log("no login");
            }
            // Runs for both users and visitors; InitButtons checks HasUser itself to choose which
            // buttons appear.
            InitButtons();
            ShowOrHide(true);
            Public.Instance.TeacherPopInstance.RefreshTeacherPop();
            GameUtils.ReceiveClientMessage(this);
        }

        private void Start()
        {
            // The drag threshold scales with screen width: 1080 pixels wide gives 1080 / 50 = 21
            // pixels.
            EventSystem.current.pixelDragThreshold = Screen.width / 50;
            //判断是否有登录账号
            if (UserPrefs.HasUser())
            {
                RefreshUser();
                RefreshLevel();
                //将之前已经保存好的学习记录数据上传服务器
                UploadClassStudyLog(this);
                // UpdateClassProgress calls its callback on success, failure and empty data, so
                // class info is always requested after the progress upload ends; -1 selects the
                // 20-second default interval.
                UpdateClassProgress(this, delegate { CheckAppClassInfo(UserPrefs.LessonType, UserPrefs.Level, -1); });
                if (_isFirstEnter)
                {
                    _isFirstEnter = false;
                    CheckVersion();
                    PlatformMethod.Instance.OnUmengSignIn(UserPrefs.UserId);
                }
            }
            else
            {
                // The resource name ends in "android" on Android and "ios" on every other
                // platform, the editor included.
                TextAsset appClassInfo = Resources.Load("Json/AppClassInfoResponse_" + (Application.platform == RuntimePlatform.Android ? "android" : "ios")) as TextAsset;
                if (appClassInfo != null && !Externs.IsEmpty(appClassInfo.text))
                {
                    var info = JsonMapper.ToObject<AppClassInfoResponse.Info>(appClassInfo.text);
                    LessonPrefs.AddAppClassInfo(LessonType.Nt, info);
                    // The visitor path refreshes the lesson list directly from the bundled JSON,
                    // because RefreshLevel returns early when there is no user.
                    _lessonManager.RefreshLevel(LessonType.Nt, info.levels.level);
                    CheckCommon();
                }
            }
        }
        /// <summary>
        /// 显示或者隐藏课程界面
        /// </summary>
        /// <param name="isShow"></param>
        public void ShowOrHide(bool isShow)
        {//true 显示 false 隐藏
            if (isShow)
            {
                gameObject.SetActive(true);
                // The handler is registered when the screen is shown and removed when it is
                // hidden. It returns "0" when the controller is gone or inactive. Otherwise it
                // closes an open side bar, or goes home when none is open, and returns "1".
                MessageReceiver.Instance.RegisterHandler("internal/back_pressed", delegate(string msg)
                {
                    if (Instance == null || !gameObject.activeSelf)
                    {
                        return "0";
                    }
                    SideBarController bar = SideBarController.Instance;
                    if (bar != null && bar.IsShow)
                    {
                        bar.StartCoroutine(bar.ShowOrHide(false));
                    }
                    else
                    {
                        PlatformMethod.Instance.GoHome();
                    }
                    return "1";
                });
            }
            else
            {
                gameObject.SetActive(false);
                MessageReceiver.Instance.UnRegisterHandler("internal/back_pressed");
            }
        }

        private void OnDestroy()
        {
            Instance = null;
        }

        #region 检查接口信息

        /// <summary>
        /// T如果有更新 ，提醒用户
        /// </summary>
        private void CheckVersion()
        {
            // Nothing is shown on an error, a null response, no pending update or a negative
            // forceUpdate. forceUpdate 0 and 1 both show the window. The flag passed to ShowWindow
            // is true only for 0, and only 1 adds a waiting message after the install or store
            // link.
            HttpUtils.CheckAppVersion(this, delegate(string err, CheckVersionResponse response)
            {
                if (!Externs.IsEmpty(err) || response == null)
                {
                    return;
                }
                CheckVersionResponse.Info data = response.info;
                if (!data.needUpdate)
                {
                    return;
                }
                if (data.forceUpdate < 0)
                {
                    return;
                }
                Public.Instance.ShowWindow("版本更新", "发现新版本，请尽快更新以获得更好的体验！", delegate(bool confirm)
                {
                    if (!confirm)
                    {
                        return;
                    }
                    if (Application.platform == RuntimePlatform.Android)
                    {
                        DownloadManager.Instance.DownloadApk(data, delegate(string apkPath)
                        {
                            if (data.forceUpdate == 1)
                            {
                                Public.Instance.ShowWait("请安装新的客户端！");
                            }
                            PlatformMethod.Instance.InstallApk(apkPath);
                        });
                    }
                    else
                    {
                        Application.OpenURL(data.fullUrl);
                        if (data.forceUpdate == 1)
                        {
                            Public.Instance.ShowWait("请到AppStore更新客户端！");
                        }
                    }
                }, data.forceUpdate == 0, data.content, "更  新");
            });
            // Called right after the version request starts, without waiting for its response, so
            // the first entry also refreshes user info.
            CheckUserInfo();
        }

        /// <summary>
        /// 检查用户是否已经付费
        /// </summary>
        private void CheckPayments()
        {
            //已经有过付费了，暂时屏蔽请求接口
            if (UserPrefs.PaymentsInfo.isPay == 1)
            {
                return;
            }
            // Skipped when the cached payment info already says paid; otherwise the Zh payment
            // info is fetched and cached only when the request succeeds.
            HttpUtils.GetPayments(this, (int)LessonType.Zh, delegate(string err, PaymentsResponse response)
            {
                if (!Externs.IsEmpty(err) || response?.info == null)
                {
                    return;
                }
                UserPrefs.PaymentsInfo = response.info;
            });
        }


        /// <summary>
        /// 接口间隔时间
        /// </summary>
        /// <param name="key">接口名字</param>
        /// <param name="intervalSecond">请求间隔时间</param>
        /// <returns></returns>
        private bool HttpInterval(string key, int intervalSecond = -1)
        {
            // Returns true when a request may be sent. The first call for a key records 0 and
            // allows it. Later calls pass the stored server time to HttpUtils.HttpInterval with
            // the given interval, or 20 seconds when the interval is negative.
            if (_checkTime.ContainsKey(key))
            {
                if (intervalSecond >= 0)
                {
                    return HttpUtils.HttpInterval(_checkTime[key], intervalSecond);
                }
                else
                {
                    return HttpUtils.HttpInterval(_checkTime[key], 20);
                }
            }
            else
            {
                _checkTime[key] = 0;
                return true;
            }
        }
        /// <summary>
        /// 检查用户信息
        /// </summary>
        private void CheckUserInfo()
        {
            if (!HttpInterval("userInfo", 300))
            {
                return;
            }
            HttpUtils.GetUserInfo(this, delegate(string err, UserInfoResponse response)
            {
                if (response == null || !Externs.IsEmpty(err))
                {
                    return;
                }
                // The stamp is the server's systemTime, and it is stored only on success, so a
                // failed request does not delay the next try.
                _checkTime["userInfo"] = response.systemTime;
                // Only alias, sex, birthday and headThumb are taken from the response; other
                // stored user fields are kept, and the result is written back through
                // UserPrefs.UserInfo.
                UserInfo userInfo = UserPrefs.UserInfo;
                userInfo.alias = response.info.alias;
                userInfo.sex = response.info.sex;
                userInfo.birthday = response.info.birthday;
                userInfo.headThumb = response.info.headThumb;
                UserPrefs.UserInfo = userInfo;
                RefreshUser();
            });
        }

        /// <summary>
        /// 检查课程级别信息
        /// </summary>
        /// <param name="lessonType"></param>
        /// <param name="level"></param>
        /// <param name="intervalSecond"></param>
        public void CheckAppClassInfo(LessonType lessonType, string level, int intervalSecond = -1)
        {
            // Each lesson type and level pair is throttled separately, e.g. "Nt_Lv.1" for
            // LessonType.Nt at level "Lv.1".
            string checkTimeKey = lessonType + "_" + level;
            // When throttled, the requested type and level still become current and the display
            // refreshes from cached data, so switching levels works without a request.
            if (!HttpInterval(checkTimeKey, intervalSecond))
            {
                UserPrefs.LessonType = lessonType;
                UserPrefs.Level = level;
                RefreshLevel();
                return;
            }
            // The locally stored lesson records travel with the request as JSON.
            string data = JsonMapper.ToJson(LessonPrefs.GetRecords());
            HttpUtils.GetAppClassInfo(this, (int)lessonType, level, data, delegate(string err, AppClassInfoResponse response)
            {
                // A null response shows the network window and an error string shows a message;
                // both leave UserPrefs and the throttle stamp unchanged.
                if (response == null)
                {
                    Public.Instance.ShowNetworkWindow();
                    return;
                }
                if (!Externs.IsEmpty(err))
                {
                    Public.Instance.ShowWindow("阶段课程", "无法获取阶段课程：" + err, null, false, null);
                    return;
                }
                _checkTime[checkTimeKey] = response.systemTime;
                LessonPrefs.AddAppClassInfo(lessonType, response.info);
                // The common-resource check runs on the freshly stored info before the new type
                // and level become current.
                CheckCommon();
                UserPrefs.LessonType = lessonType;
                UserPrefs.Level = level;
                RefreshLevel();
            });
        }

        /// <summary>
        /// 如果有更新课程新的公共资源，(游客四不需要更新公共资源的）
        /// </summary>
        /// <returns></returns>
        public bool CheckCommon()
        {
            AppClassInfoResponse.Common common = LessonPrefs.CommonInfo;
            if (common == null)
            {
                return false;
            }
            // A download starts when the common folder is missing or its version is newer than the
            // stored one. For a logged-in user it also starts when isUpdate is 1. The method
            // returns true once the network check is started, whatever its outcome.
            if (!Directory.Exists(DownloadManager.LessonPath + "/common") || (common.classVersion > LessonPrefs.GetVersion("common")|| (!UserPrefs.IsVisitor && common.isUpdate == 1)))
            {
                DownloadManager.CheckNet(delegate(bool success)
                {
                    if (!success)
                    {
                        return;
                    }
                    DownloadManager.Instance.DownloadCommon(common);
                }, "公共资源");
                return true;
            }
            return false;
        }
        #endregion
        #region 上传课程进度
        //课程进度
        public static void UpdateClassProgress(MonoBehaviour monoBehaviour, Action onFinish)
        {
            var scheduleClass = DBUtil.Instance.GetScheduleClass();//课程
            var scheduleChapter = DBUtil.Instance.GetScheduleChapter();//节课
            // With nothing to sync the callback runs at once.
            if (scheduleClass.Count + scheduleChapter.Count < 1)
            {
                onFinish();
                return;
            }
            HttpUtils.UpdateClassProgress(monoBehaviour, scheduleClass, scheduleChapter, delegate(string err, Response response)
            {
                if (response == null || !Externs.IsEmpty(err))
                {
                    // On failure the callback still runs so the caller's follow-up happens; rows
                    // are marked synced only on success, so they are sent again next time.
                    onFinish?.Invoke();
                    return;
                }
                DBUtil.Instance.SetClassSynced();
                DBUtil.Instance.SetChapterSynced();
                onFinish?.Invoke();
            });
        }
        #endregion
        #region 上传课程学习记录
        // 上传课程学习记录
        public static void UploadClassStudyLog(MonoBehaviour monoBehaviour)
        {
            var recClass = DBUtil.Instance.GetRecClass();//课程学习记录
            var recChapter = DBUtil.Instance.GetRecChapter();//节课学习记录
            var recWrong = DBUtil.Instance.GetRecWrong();//答错的题记录
            // Local records are deleted only after the server accepts them, so a failed upload
            // keeps them for the next Start.
            if (recClass.Count + recChapter.Count + recWrong.Count < 1)
            {
                return;
            }
            HttpUtils.UploadClassStudyLog(monoBehaviour, recClass, recChapter, recWrong, delegate(string err, Response response)
            {
                if (response == null || !Externs.IsEmpty(err))
                {
                    return;
                }
                DBUtil.Instance.DeleteRecClass();
                DBUtil.Instance.DeleteRecChapter();
                DBUtil.Instance.DeleteRecWrong();
            });
        }
        #endregion

        #region 用户UI界面
        /// <summary>
        ///初始化按钮上的 UI
        /// </summary>
        private void InitUI()
        {
            _rawHead = transform.Find("Top/BtnHead/MaskHead/RawHead").GetComponent<RawImage>();
            // The head image's starting texture is kept so it can be restored when the user has no
            // headThumb.
            _defaultHead = _rawHead.texture;
            _txtUserInfo = transform.Find("Top/TxtUserInfo").GetComponent<Text>();
            _txtLevel = transform.Find("Mid/Level/TxtLevel").GetComponent<Text>();
        }

        /// <summary>
        /// 更改个人图标
        /// </summary>
        public void RefreshUser()
        {
            if (!UserPrefs.HasUser())
            {
                return;
            }
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                // On iPhone only the alias is shown, followed by an empty grey size-36 second line
                // without the age.
                _txtUserInfo.text = UserPrefs.UserInfo.alias + "\r\n<color=#585858><size=36> </size></color>";
            }
            else
            {
                // birthday is milliseconds since the epoch. Age uses 365-day years and 30-day
                // months: 400 days gives 1 year and 35 / 30 = 1 month, "1岁1个月"; 730 days gives
                // "2岁"; 20 days gives 0 and 0, "新生儿".
                TimeSpan days = (DateTime.Now - new DateTime(1970, 1, 1, 0, 0, 1)) - TimeSpan.FromMilliseconds(UserPrefs.UserInfo.birthday);
                int totalDay = days.Days;
                int year = totalDay / 365;
                int month = totalDay % 365 / 30;
                string birthday = (year == 0 ? "" : string.Format("{0}岁", year)) + (month == 0 ? (year == 0 ? "新生儿" : "") : string.Format("{0}个月", month));
                _txtUserInfo.text = UserPrefs.UserInfo.alias + "\r\n<color=#585858><size=36>" + birthday + "</size></color>";
            }
            SideBarController.Instance.RefreshInfo();
            string url = UserPrefs.UserInfo.headThumb;
            //url 是空说明没有头像
            if (Externs.IsEmpty(url))
            {
                _rawHead.texture = _defaultHead;
                SideBarController.Instance.RefreshHead(null);
            }
            else
            {
                // The old texture is cleared so it is not shown while the new head loads; the side
                // bar gets the loaded texture on success or null for its default.
                _rawHead.texture = null;
                DownloadManager.Instance.ShowRawImage(_rawHead, url, delegate(bool success)
                {
                    // 如果头像拉取成功，则使用拉取的头像，否则使用默认头像
                    SideBarController.Instance.RefreshHead(success ? _rawHead.texture : null);
                }, false);
            }
        }

        /// <summary>
        /// 获取当前的等级
        /// </summary>
        public void RefreshLevel()
        {
            if (!UserPrefs.HasUser())
            {
                return;
            }
            // Type Nt shows a trial-lesson label instead of a level.
            if (UserPrefs.LessonType == LessonType.Nt)
            {
                _txtLevel.text = "      体验课";
            }
            else
            {
                //Level 当前阶段 加载“LV”的片段
                _txtLevel.text = "当前阶段 — " + UserPrefs.Level.Substring(3);
            }
            //刷新等级
            _lessonManager.RefreshLevel(UserPrefs.LessonType, UserPrefs.Level);
        }
        #endregion
        #region 按钮功能初始化

        /// <summary>
        /// 初始化按钮功能
        /// </summary>
        private void InitButtons()
        {
            //个人界面底部蒙版 按钮
            transform.Find("Top/BtnHead").GetComponent<Button>().onClick.AddListener(OnHead);
            //主页界面下方的(课程库)按钮
            transform.Find("Mid/BtnLevel").GetComponent<Button>().onClick.AddListener(OnLevel);
            //麦粒按钮
            transform.Find("Top/BtnCoin").GetComponent<Button>().onClick.AddListener(OnCoin);
            //根据 IsAppVerify 判断是否审核模式
            if (UserPrefs.IsAppVerify || !UserPrefs.HasUser())
            {
                //审核模式下的课程介绍按钮
                var button = transform.Find("Mid/BtnIntro").GetComponent<Button>();
                button.onClick.AddListener(OnIntro);
                button.GetComponentInChildren<Text>().text = "课程介绍";
                transform.Find("Bottom/BtnTeacher").gameObject.SetActive(false);
                transform.Find("Top/BtnRead").gameObject.SetActive(false);
            }
            else
            {
                //非审核模式下的课程购买按钮
                var button = transform.Find("Mid/BtnIntro").GetComponent<Button>();
                button.onClick.AddListener(OnShop);
                button.GetComponentInChildren<Text>().text = "课程购买";
                transform.Find("Bottom/BtnTeacher").GetComponent<Button>().onClick.AddListener(OnTeacher);
                transform.Find("Top/BtnRead").GetComponent<Button>().onClick.AddListener(OnRead);
            }
        }

        private void OnHead()
        {
            SoundManager.Instance.PlayButton();
            //显示侧边栏
            SideBarController bar = SideBarController.Instance;
            if (bar != null)
            {
                bar.StartCoroutine(bar.ShowOrHide(true));
            }
        }
        //阅读地址
        private void OnRead()
        {
            SoundManager.Instance.PlayButton();
            var param = new Dictionary<string, string>(10);
            // The target app name is passed to the web page as a parameter.
            param["toAppName"] = "com.selsatix.appstore.read";
            WebviewController.Instance.Open("myhtml/market/apptz/index.html", param);
        }

        //购买课程
        private static void OnShop()
        {
            SoundManager.Instance.PlayButton();
            var param = new Dictionary<string, string>(10);
            //跳转到具体的课程购买界面
            WebviewController.Instance.Open("myhtml/bigComplexWeb/app/buyCourse.html", param);
        }

        //课程介绍
        private void OnIntro()
        {
            SoundManager.Instance.PlayButton();
            if (IntroWindow.Instance == null)
            {
                // The window's Instance is read right after Instantiate, so the prefab must set it
                // during instantiation; an existing window is reused.
                Instantiate(introWindowPrefab, GameObject.Find("Canvas").transform);
            }
            IntroWindow.Instance.ShowOrHide(true, true);
        }

        //麦粒
        private void OnCoin()
        {
            SoundManager.Instance.PlayButton();
            // Lessons keep the coin total in the database; the window shows UserPrefs.Coin.
            UserPrefs.Coin = DBUtil.Instance.getTotalCoin(UserPrefs.UserId);
            if (CoinWindow.Instance == null)
            {
                Instantiate(coinWindowPrefab, GameObject.Find("Canvas").transform);
            }
            CoinWindow.Instance.ShowOrHide(true, true);
        }

        //课程列表
        private void OnLevel()
        {
            SoundManager.Instance.PlayButton();
            if (LevelWindow.Instance == null)
            {
                Instantiate(levelWindowPrefab, GameObject.Find("Canvas").transform);
            }
            LevelWindow.Instance.ShowOrHide(true, true);
        }

        //联系老师
        public static void OnTeacher()
        {
            SoundManager.Instance.PlayButton();
            // The user id and token go in the page query; the last argument is 0 when
            // HttpUtils.Mode is 0, otherwise 2.
            PlatformMethod.Instance.WxMiniProgram("YOUR_MINIPROGRAM_ID", "pages/contactTeacher?uid=" + UserPrefs.UserId + "&token=" + UserPrefs.Token, HttpUtils.Mode == 0 ? 0 : 2);
        }
        #endregion
    }
}
