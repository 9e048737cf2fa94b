/*
 * Drives the login screen by wiring the one-key, phone-code and visitor buttons, registering
 * native message handlers for one-key results, and keeping a user-agreement flag that each login
 * path checks before acting. One-key login asks the platform layer for a token, and the result
 * arrives as a message that HttpUtils.FastLogin exchanges for a login response. Phone-code login
 * is handed to LoginWindow. Both paths meet in GetClassProgress, which syncs class progress into
 * the local database before OnLoginSuccess stores the user and picks the next window or scene.
 */
using System.Collections.Generic;
using com.selsatix.phonics.DataBase;
using LitJson;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace com.selsatix.train
{
    public class LoginController : MonoBehaviour
    {
        /// <summary>
        /// Target of JsonMapper.ToObject for the one-key success payload; fields are matched by
        /// name, so they stay public with these names.
        /// </summary>
        private class OneKeyToken
        {
            public string token;
            public string checkType;
        }
        /// <summary>
        /// Set in Awake and cleared in OnDestroy; LoginWindow reaches GetClassProgress and
        /// StartCoroutine through it, and the back handler treats null as nothing to do.
        /// </summary>
        public static LoginController Instance { get; private set; }

        public GameObject loginWindowPrefab;
        public GameObject userDataWindowPrefab;
        public RectTransform canvas;

        /// <summary>
        /// Mirrors the agreement toggle through its onValueChanged listener; OnOneKeyLogin, OnLogin
        /// and OnVisitor show the agreement dialog instead of proceeding while it is false.
        /// </summary>
        private bool _hasUserAgreement;
        private Toggle _tggUserAgreement;

        private void Awake()
        {
            Instance = this;

            GameUtils.ChangeScreenOrientation(true);

            // The platform layer reports the one-key outcome through these message names, so the
            // handlers are registered before the one-key button can be pressed.
            MessageReceiver.Instance.RegisterHandler("OneKeyLogin/Success", OneKeyLoginSuccess);
            MessageReceiver.Instance.RegisterHandler("OneKeyLogin/Fail", OneKeyLoginFail);

            canvas.Find("Login/Btns/BtnOneKeyLogin").GetComponent<Button>().onClick.AddListener(OnOneKeyLogin);
            canvas.Find("Login/Btns/BtnLogin").GetComponent<Button>().onClick.AddListener(OnLogin);
            Button btnVisitor = canvas.Find("Login/Btns/BtnVisitor").GetComponent<Button>();
            btnVisitor.onClick.AddListener(OnVisitor);
            // Visitor mode is reset on each entry to this screen; the visitor button stays visible
            // on other platforms, and on iPhone only while UserPrefs.IsAppVerify is true.
            UserPrefs.IsVisitor = false;
            if (Application.platform == RuntimePlatform.Android)
            {
                btnVisitor.gameObject.SetActive(false);
            }
            else if ((Application.platform == RuntimePlatform.IPhonePlayer) && (!UserPrefs.IsAppVerify))
            {
                btnVisitor.gameObject.SetActive(false);
            }

            HyperlinkText txtUserAgreement = canvas.Find("Login/Btns/TxtUserAgreement").GetComponent<HyperlinkText>();
            txtUserAgreement.onHrefClick.AddListener((href) =>
            {
                SoundManager.Instance.PlayButton();
                Dictionary<string, string> parameters = new Dictionary<string, string>();
                WebviewController.Instance.Open(href, parameters);
            });
            _hasUserAgreement = UserPrefs.UserAgreement;
            _tggUserAgreement = txtUserAgreement.transform.Find("TggUserAgreement").GetComponent<Toggle>();
            _tggUserAgreement.isOn = _hasUserAgreement;
            _tggUserAgreement.onValueChanged.AddListener((isOn) => {
                _hasUserAgreement = isOn;
            });

            if (_hasUserAgreement)
            {
                Public.Instance.UserAgreementInstance.HideUserAgreement();
            }
            else
            {
                // The dialog's answer is written to the toggle, whose onValueChanged listener then
                // updates _hasUserAgreement; each blocked login button repeats this pattern.
                Public.Instance.UserAgreementInstance.ShowUserAgreement((confirm) =>
                {
                    _tggUserAgreement.isOn = confirm;
                });
            }

            ShowOrHide(true);

            GameUtils.ReceiveClientMessage(this);
        }

        public void ShowOrHide(bool isShow)
        {
            if (isShow)
            {
                gameObject.SetActive(true);

                // Returns "1" after going home, or "0" without acting when the controller is gone
                // or inactive.
                MessageReceiver.Instance.RegisterHandler("internal/back_pressed", delegate (string message)
                {
                    if (Instance == null || !gameObject.activeSelf)
                        return "0";
                    PlatformMethod.Instance.GoHome();
                    return "1";
                });
            }
            else
            {
                // Hiding removes the back handler only; the GameObject stays active.
                MessageReceiver.Instance.UnRegisterHandler("internal/back_pressed");
            }
        }

        private void OnOneKeyLogin()
        {
            SoundManager.Instance.PlayButton();
            if (!_hasUserAgreement)
            {
                Public.Instance.UserAgreementInstance.ShowUserAgreement((confirm) =>
                {
                    _tggUserAgreement.isOn = confirm;
                });
            }
            else
            {
                // CheckType picks the one-key provider: 2 and 1 start the two native SDK logins
                // and return, leaving the result to OneKeyLoginSuccess or OneKeyLoginFail; any
                // other value falls through to the phone-code window.
                if (UserPrefs.CheckType == 2)
                {
                    Public.Instance.ShowWait("一键登录中。。。", 2);
                    PlatformMethod.Instance.AlicomLogin();
                    return;
                }
                if (UserPrefs.CheckType == 1)
                {
                    Public.Instance.ShowWait("一键登录中。。。");
                    PlatformMethod.Instance.ShanyanLogin();
                    return;
                }
                OnLogin();
            }
        }

        private string OneKeyLoginSuccess(string json)
        {
            OneKeyToken oneKeyToken = JsonMapper.ToObject<OneKeyToken>(json);
            // A null response is treated as a network failure, a non-empty error or any result
            // other than 1 shows the failure dialog, and only a successful login continues to
            // progress syncing.
            HttpUtils.FastLogin(this, null, oneKeyToken.token, oneKeyToken.checkType, delegate (string err, LoginResponse response) {
                if (response == null)
                {
                    Public.Instance.ShowNetworkWindow(null);
                }
                else if (!Externs.IsEmpty(err) || response.result != 1)
                {
                    Public.Instance.ShowWindow("用户登陆", "用户登陆失败：" + err, null, false, null, "确  定");
                }
                else
                {
                    GetClassProgress(response.info);
                }
            });
            // "1" is returned as soon as the request starts, before FastLogin's callback runs.
            return "1";
        }

        private string OneKeyLoginFail(string json)
        {
            // Clears the wait indicator shown by OnOneKeyLogin, then falls back to phone-code
            // login, which repeats the agreement check.
            Public.Instance.HideWait();

            OnLogin();

            return "1";
        }

        private void OnLogin()
        {
            SoundManager.Instance.PlayButton();
            if (!_hasUserAgreement)
            {
                Public.Instance.UserAgreementInstance.ShowUserAgreement((confirm) =>
                {
                    _tggUserAgreement.isOn = confirm;
                });
            }
            else
            {
                // LoginWindow.Awake assigns LoginWindow.Instance when the instantiated prefab
                // wakes, so the next line can use it; later presses reuse the existing window.
                if (LoginWindow.Instance == null)
                {
                    Instantiate(loginWindowPrefab, GameObject.Find("Canvas").transform);
                }
                LoginWindow.Instance.ShowOrHide(true);
            }
        }

        private void OnVisitor()
        {
            SoundManager.Instance.PlayButton();
            if (!_hasUserAgreement)
            {
                Public.Instance.UserAgreementInstance.ShowUserAgreement((confirm) =>
                {
                    _tggUserAgreement.isOn = confirm;
                });
            }
            else
            {
                LoadingController.LoadAsync(SceneType.Main);
            }
        }

        // Use this for initialization
        void Start()
        {
            // Scales the drag threshold with screen width; on a 1080-pixel-wide screen integer
            // division gives 21 pixels.
            UnityEngine.EventSystems.EventSystem.current.pixelDragThreshold = Screen.width / 50;
        }

        private void OnDestroy()
        {
            Instance = null;
        }

        /// <summary>
        /// 获取课程历史
        /// </summary>
        public void GetClassProgress(LoginResponse.Info loginResponseInfo)
        {
            // Shared by one-key login and LoginWindow.OnLogin; the uid is sent as text alongside
            // the session token.
            HttpUtils.GetClassProgress(this, loginResponseInfo.uid.ToString(), loginResponseInfo.token, delegate (string err, ClassProgressResponse response)
            {
                if (response == null)
                {
                    Public.Instance.ShowNetworkWindow(null);
                }
                else if (!Externs.IsEmpty(err))
                {
                    Public.Instance.ShowWindow("同步课程学习进度", "无法同步课程学习进度：" + err, null, false, null, "确  定");
                }
                else
                {
                    Public.Instance.ShowWait("同步课程学习进度已完成, 请稍后...");
                    // The sync coroutine runs on this controller; OnLoginSuccess is called only
                    // when it reports a null error, so the user is stored only after progress is
                    // in the local database.
                    StartCoroutine(DBUtil.Instance.SyncClsAndChInfo(response.info.cls, response.info.ch, delegate (string error)
                    {
                        Public.Instance.HideWait();
                        if (error != null)
                        {
                            Public.Instance.ShowWindow("同步课程学习进度", "同步课程学习进度失败，请重新尝试登录", null, false, null, "确  定");
                        }
                        else
                        {
                            OnLoginSuccess(loginResponseInfo);
                        }
                    }));
                }
            });
        }

        /// <summary>
        /// 登陆成功
        /// </summary>
        private void OnLoginSuccess(LoginResponse.Info loginResponseInfo)
        {
            UserPrefs.SetUser(loginResponseInfo.userInfo);
            // needComplementInfo equal to 1 routes to the user-data window, created on first use
            // like LoginWindow; any other value goes straight to the main scene.
            if (loginResponseInfo.needComplementInfo == 1)
            {
                if (UserDataWindow.Instance == null)
                {
                    Instantiate(Instance.userDataWindowPrefab, GameObject.Find("Canvas").transform);
                }
                UserDataWindow.Instance.ShowOrHide(true);
            }
            else
            {
                LoadingController.LoadAsync(SceneType.Main);
            }
        }
    }
}
