/*
 * Phone-number and SMS-code login form opened by LoginController. Awake caches the form controls
 * and wires the send-code and login buttons, and both buttons validate input and the agreement
 * toggle before calling HttpUtils. A successful code request starts a 60-second resend countdown.
 * A successful login hands the response to LoginController.GetClassProgress, so progress syncing
 * and scene choice stay in the controller, while Update slides the form when the on-screen
 * keyboard appears or disappears.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace com.selsatix.train
{
    public class LoginWindow : WindowController
    {
        /// <summary>
        /// Set in Awake and cleared in OnDestroy; LoginController checks it for null to decide
        /// whether to instantiate the prefab.
        /// </summary>
        public static LoginWindow Instance { get; private set; }

        private RectTransform _login;

        private InputField _ifPhone;
        private InputField _ifCode;
        private Button _btnSendCode;
        private Text _txtCodeInfo;
        private Text _txtWrong;

        private bool _hasUserAgreement;
        private Toggle _tggUserAgreement;

        private void Awake()
        {
            Instance = this;

            InitWindow(true);
            _login = transform.Find("Login").GetComponent<RectTransform>();
            _ifPhone = _login.Find("IfPhone").GetComponent<InputField>();
            _ifCode = _login.Find("IfCode").GetComponent<InputField>();
            _btnSendCode = _ifCode.transform.Find("BtnSendCode").GetComponent<Button>();
            _btnSendCode.onClick.AddListener(OnSendCode);
            _txtCodeInfo = _btnSendCode.GetComponentInChildren<Text>();
            _txtWrong = _login.Find("TxtWrong").GetComponent<Text>();
            // Null clears the error line; each later validation failure writes its message here.
            _txtWrong.text = null;
            _login.Find("BtnLogin").GetComponent<Button>().onClick.AddListener(OnLogin);

            HyperlinkText txtUserAgreement = _login.Find("TxtUserAgreement").GetComponent<HyperlinkText>();
            txtUserAgreement.onHrefClick.AddListener((href) =>
            {
                SoundManager.Instance.PlayButton();
                Dictionary<string, string> parameters = new Dictionary<string, string>();
                WebviewController.Instance.Open(href, parameters);
            });
            // Unlike LoginController, the window starts with the agreement accepted, and
            // ShowAction ticks the toggle again each time the window is shown.
            _hasUserAgreement = true;
            _tggUserAgreement = txtUserAgreement.transform.Find("TggUserAgreement").GetComponent<Toggle>();
            _tggUserAgreement.isOn = _hasUserAgreement;
            _tggUserAgreement.onValueChanged.AddListener((isOn) =>
            {
                _hasUserAgreement = isOn;
            });
        }

        protected override void ShowAction()
        {
            base.ShowAction();
            _tggUserAgreement.isOn = true;
        }

        private void OnSendCode()
        {
            SoundManager.Instance.PlayButton();

            string phone = _ifPhone.text;
            // Only the length is checked: exactly 11 characters, with no digit check.
            if (phone.Length != 11)
            {
                _txtWrong.text = "手机号码格式不对";
                return;
            }

            if (!_hasUserAgreement)
            {
                Public.Instance.UserAgreementInstance.ShowUserAgreement((confirm) =>
                {
                    _tggUserAgreement.isOn = confirm;
                });
                return;
            }

            _txtWrong.text = null;
            HttpUtils.GetVerification(this, phone, delegate (string err, Response response)
            {
                if (response == null)
                {
                    Public.Instance.ShowNetworkWindow(null);
                }
                else if (!Externs.IsEmpty(err))
                {
                    Public.Instance.ShowWindow("获取验证码", "无法获取验证码：" + err, null, false, null, "确  定");
                }
                else if (response.result != 1)
                {
                    Public.Instance.ShowWindow("获取验证码", response.description, null, false, null, "确  定");
                }
                else
                {
                    // The countdown runs on LoginController.Instance rather than on this window,
                    // so its lifetime follows the controller's object.
                    LoginController.Instance.StartCoroutine(CountCodeSeconds(60));
                }
            });
        }

        private IEnumerator CountCodeSeconds(int seconds)
        {
            // ToFileTime counts 100-nanosecond ticks, so dividing the difference by 10,000,000
            // gives seconds; with 12.3 seconds elapsed of 60, CeilToInt gives 48 left.
            long time = DateTime.Now.ToFileTime();
            // The button stays disabled until left reaches 0, and the label is refreshed every
            // frame.
            _btnSendCode.interactable = false;
            while (true)
            {
                float costSeconds = (DateTime.Now.ToFileTime() - time) / 1000f / 10000f;
                int left = Mathf.CeilToInt(seconds - costSeconds);
                if (left <= 0)
                {
                    break;
                }
                _txtCodeInfo.text = String.Format("重发({0}秒)", left);
                yield return null;
            }
            _btnSendCode.interactable = true;
            _txtCodeInfo.text = "获取验证码";
        }

        private void OnLogin()
        {
            SoundManager.Instance.PlayButton();

            _txtWrong.text = null;
            String phone = _ifPhone.text;
            if (phone.Length != 11)
            {
                _txtWrong.text = "手机号码格式不对";
                return;
            }
            string code = _ifCode.text;
            // The code must be 4 to 6 characters long; length is again the only check, and the
            // agreement is checked last.
            if ((code.Length < 4) || (code.Length > 6))
            {
                _txtWrong.text = "验证码格式不对";
                return;
            }
            if (!_hasUserAgreement)
            {
                Public.Instance.UserAgreementInstance.ShowUserAgreement((confirm) =>
                {
                    _tggUserAgreement.isOn = confirm;
                });
                return;
            }
            HttpUtils.LoginOrRegister(this, phone, code, delegate(string err, LoginResponse response)
            {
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
                    LoginController.Instance.GetClassProgress(response.info);
                }
            });
        }

        private bool _keyboardVisible;

        private void Update()
        {
            // Runs only when keyboard visibility flips; the target uses the previous state, so a
            // keyboard appearing moves the form to -100 and one disappearing moves it to -200.
            if (TouchScreenKeyboard.visible != _keyboardVisible)
            {
                // With SetSpeedBased, DOTween reads 500 as a speed in units per second rather than
                // a duration.
                _login.DOAnchorPosY((_keyboardVisible ? -200 : -100), 500).SetSpeedBased().SetEase(Ease.OutBack);
                _keyboardVisible = TouchScreenKeyboard.visible;
            }
        }

        private void OnDestroy()
        {
            // Cleared so the next OnLogin in LoginController instantiates a fresh window.
            Instance = null;
        }
    }
}
