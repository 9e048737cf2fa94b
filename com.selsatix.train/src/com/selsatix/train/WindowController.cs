/*
 * Base for windows that slide in from the right. InitWindow, called by subclasses in Awake before
 * anything else, parks the window at x = 1200 and sets up its back behaviour; ShowOrHide slides it
 * to 0 or back out. A finished show hides MainController and LoginController when they exist and
 * registers a back-press handler, while starting a hide removes the handler and shows them again.
 * Subclasses add work through ShowAction, run before the slide in, and HideAction. With needBack,
 * a transparent strip on the left edge lets the user drag the window closed.
 */
using com.selsatix.phonics.DataBase;
using DG.Tweening;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.UI;

namespace com.selsatix.train
{
    public class WindowController : MonoBehaviour
    {
        protected RectTransform RectTransform;

        private Button _btnReturn;

        private const float Space = 1200;
        private bool _needBack;
        private float _originX;
        private float _startX;

        protected void InitWindow(bool needBack = true)
        {
            RectTransform = transform.GetComponent<RectTransform>();
            RectTransform.anchoredPosition = new Vector2(Space, 0);

            _needBack = needBack;

            var trans = transform.Find("ImgTop/BtnReturn"); // 返回键
            // Windows without a return button skip this step.
            if (trans != null)
            {
                if (needBack)
                {
                    trans.GetComponent<Button>().onClick.AddListener(() =>
                    {
                        SoundManager.Instance.PlayButton();
                        ShowOrHide(false);
                    });
                }
                else
                {
                    trans.gameObject.SetActive(false);
                }
            }

            if (needBack)
            {
                // Builds the drag strip at runtime: a transparent RawImage still receives pointer
                // events, and LayoutElement.ignoreLayout keeps a parent layout from positioning
                // it.
                var o = new GameObject("Slider");
                o.transform.SetParent(RectTransform);
                o.transform.localScale = Vector3.one;
                o.AddComponent<LayoutElement>().ignoreLayout = true;
                o.AddComponent<RawImage>().color = new Color(0, 0, 0, 0);

                var rt = o.GetComponent<RectTransform>();
                rt.anchorMin = Vector2.zero;
                rt.anchorMax = Vector2.up;
                rt.pivot = Vector2.zero;
                rt.anchoredPosition = Vector2.zero;
                // The strip is anchored to the left edge and stretched vertically. It is
                // Screen.width / 50 wide (21 for 1080 pixels, with integer division) and 130 units
                // shorter than the window, leaving the top uncovered.
                rt.sizeDelta = new Vector2(Screen.width / 50, -130f);

                o.AddTriggersListener(EventTriggerType.PointerDown, arg0 => OnPointerDown(arg0 as PointerEventData));
                o.AddTriggersListener(EventTriggerType.Drag, arg0 => OnDrag(arg0 as PointerEventData));
                o.AddTriggersListener(EventTriggerType.PointerUp, arg0 => OnPointerUp(arg0 as PointerEventData));
            }
        }

        public void ShowOrHide(bool isShow, bool needAction = true)
        {
            // Activated first because a coroutine cannot be started on an inactive object.
            gameObject.SetActive(true);
            Public.Instance.Clickable = false;
            StartCoroutine(ShowOrHideCoroutine(isShow, needAction));
        }

        private IEnumerator ShowOrHideCoroutine(bool isShow, bool needAction = true)
        {
            Public.Instance.Clickable = false;
            if (isShow)
            {
                if (needAction)
                {
                    ShowAction();
                }
                // Moved to the end of its parent's children so it draws over earlier siblings.
                RectTransform.SetAsLastSibling();
                yield return RectTransform.DOAnchorPosX(0, 3000).SetSpeedBased().SetEase(Ease.OutSine).WaitForCompletion();
                if (MainController.Instance != null) { MainController.Instance.ShowOrHide(false); }
                if (LoginController.Instance != null) { LoginController.Instance.ShowOrHide(false); }
                if (_needBack)
                {
                    MessageReceiver.Instance.RegisterHandler("internal/back_pressed", (a) =>
                    {
                        // Returns 0 when the window is inactive and 1 when it handled the press.
                        if (!gameObject.activeSelf) { return "0"; }
                        ShowOrHide(false);
                        return "1";
                    });
                }
                else
                {
                    MessageReceiver.Instance.RegisterHandler("internal/back_pressed", (a) =>
                    {
                        if (!gameObject.activeSelf) { return "0"; }
                        PlatformMethod.Instance.GoHome();
                        return "1";
                    });
                }
            }
            else
            {
                MessageReceiver.Instance.UnRegisterHandler("internal/back_pressed");
                if (MainController.Instance != null) { MainController.Instance.ShowOrHide(true); }
                if (LoginController.Instance != null) { LoginController.Instance.ShowOrHide(true); }

                yield return RectTransform.DOAnchorPosX(Space, 3000).SetSpeedBased().SetEase(Ease.OutSine).WaitForCompletion();
                gameObject.SetActive(false);
                if (needAction)
                {
                    HideAction();
                }
            }
            Public.Instance.Clickable = true;
        }

        protected virtual void ShowAction()
        { }

        protected virtual void HideAction()
        { }

        #region 左侧拖动

        private void OnPointerDown(PointerEventData eventData)
        {
            _originX = RectTransform.anchoredPosition.x;
            _startX = RectTransform.ParentRect().ScreenToLocal(eventData.position).x;
            // The screens behind are turned on at touch so they are visible while the window is
            // dragged aside.
            if (MainController.Instance != null) { MainController.Instance.gameObject.SetActive(true); }
            if (LoginController.Instance != null) { LoginController.Instance.gameObject.SetActive(true); }
        }

        private void OnDrag(PointerEventData eventData)
        {
            var distance = RectTransform.ParentRect().ScreenToLocal(eventData.position).x - _startX;
            // The drag range runs from open (0) to fully off-screen (1200).
            var x = Mathf.Clamp((_originX + distance), 0, Space);
            RectTransform.anchoredPosition = new Vector2(x, 0);
        }

        private void OnPointerUp(PointerEventData eventData)
        {
            var x = Mathf.Clamp(RectTransform.anchoredPosition.x / Space, 0, 1);
            var isShow = x < 0.3f;
            // Under 30% dragged, the window springs back open without rerunning ShowAction,
            // keeping any edits: released at 300 gives 0.25 and stays, while 400 gives 0.33 and
            // closes. A tap without a drag gives 0 and so reruns the show, hiding the screens that
            // OnPointerDown turned on.
            ShowOrHide(isShow, !isShow);
        }


        #endregion
    }
}
