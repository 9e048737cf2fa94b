/*
 * Shows the account-safety window with the user's phone number. It has a button that opens the
 * account-cancellation web page and an exit button that asks for confirmation before logging out.
 * ShowOrHideDialog animates the confirmation dialog over a dimming cover and blocks clicks while
 * it runs. ShowAction hides the cover and dialog each time the window opens.
 */
using System.Collections; 
using System.Collections.Generic;
using DG.Tweening;
using UnityEngine;
using UnityEngine.Events;
using UnityEngine.UI;

namespace com.selsatix.train {
    public class SafetyWindow : WindowController {
        public static SafetyWindow Instance { get; private set; }

        private Text _txtPhone;

        private RawImage _rawCover;
        private RectTransform _dialogExit;

        private void Awake() {
            Instance = this;

            InitWindow(true);

            _txtPhone = transform.Find("Content/TxtPhone").GetComponent<Text>();
            transform.Find("Content/BtnDeleteAccount").GetComponent<Button>().onClick.AddListener(() => {
                SoundManager.Instance.PlayButton();
                var param = new Dictionary<string, string>(10);
                WebviewController.Instance.Open("myhtml/change_app/component/cancellation2.html", param);
            });
            transform.Find("Content/BtnExit").GetComponent<Button>().onClick.AddListener(() => {
                // _dialogExit is assigned further down in Awake, which works because this lambda
                // only runs on a click after Awake has finished.
                StartCoroutine(ShowOrHideDialog(_dialogExit, true));
            });
            _rawCover = transform.Find("RawCover").GetComponent<RawImage>();
            _rawCover.gameObject.SetActive(false);
            _dialogExit = transform.Find("DialogExit").GetComponent<RectTransform>();
            _dialogExit.Find("BtnConfirm").GetComponent<Button>().onClick.AddListener(OnExit);
            _dialogExit.Find("BtnCancel").GetComponent<Button>().onClick.AddListener(() => {
                StartCoroutine(ShowOrHideDialog(_dialogExit, false));
            });
            _dialogExit.gameObject.SetActive(false);
        }

        protected override void ShowAction() {
            base.ShowAction();
            // Resetting here means a window closed while the dialog was open reopens without it.
            _rawCover.gameObject.SetActive(false);
            _dialogExit.gameObject.SetActive(false);
            _txtPhone.text = UserPrefs.Phone;
        }

        private IEnumerator ShowOrHideDialog(RectTransform dialog, bool isShow) {
            // Clicks stay blocked until the scale tween finishes, in both branches.
            Public.Instance.Clickable = false;
            SoundManager.Instance.PlayButton();
            if (isShow) {
                // The cover fades from 0 to 0.7 alpha over 0.35 s while the dialog grows from 0 to
                // 1 over 0.4 s with an overshoot; the coroutine waits only for the scale tween.
                _rawCover.SetAlpha(0);
                _rawCover.gameObject.SetActive(true);
                _rawCover.DOFade(0.7f, 0.35f);
                dialog.localScale = Vector3.zero;
                dialog.gameObject.SetActive(true);
                yield return dialog.DOScale(1, 0.4f).SetEase(Ease.OutBack).WaitForCompletion();
            }
            else {
                // Hiding fades the cover out and waits for the dialog to shrink to 0 before
                // deactivating both.
                _rawCover.gameObject.SetActive(true);
                _rawCover.DOFade(0, 0.35f);
                dialog.gameObject.SetActive(true);
                yield return dialog.DOScale(0, 0.4f).SetEase(Ease.InBack).WaitForCompletion();
                _rawCover.gameObject.SetActive(false);
                dialog.gameObject.SetActive(false);
            }
            Public.Instance.Clickable = true;
        }

        private void OnExit() {
            SoundManager.Instance.PlayButton();
            // Logs out first, then reports the sign-off.
            UserPrefs.ForcedLogout();//退出登录
            PlatformMethod.Instance.OnUmengSignOff();
        }

        private void OnDestroy() {
            Instance = null;
        }
    }
}
