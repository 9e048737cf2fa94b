/*
 * Drives a side panel that rests off-screen at x = -1030 and moves to x = 0, either animated by
 * ShowOrHide or dragged by the pointer handlers. A half-transparent cover tracks the panel each
 * frame, and its opacity follows the panel's position. The Top area shows the user's name, age and
 * head image, refreshed from outside through RefreshInfo and RefreshHead. Bottom buttons open
 * other windows, creating each prefab under the scene's Canvas on first use. Awake must run first,
 * since it finds the child transforms the other methods use and publishes Instance.
 */
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.EventSystems;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace com.selsatix.train
{
    public class SideBarController : MonoBehaviour, IBeginDragHandler, IDragHandler, IEndDragHandler, IPointerClickHandler
    {
        /// <summary>
        /// Window prefabs are created under the object named Canvas when the matching Bottom button
        /// is pressed and no instance exists.
        /// </summary>
        public GameObject userDataWindowPrefab;
        public GameObject courseWindowPrefab;
        public GameObject safetyWindowPrefab;
        public GameObject syncWindowPrefab;

        /// <summary>
        /// Panel travel distance in canvas units; the drag in OnDrag is clamped to it as well.
        /// </summary>
        private const float Space = 1030;

        private RectTransform _rectTransform;
        private RectTransform _top;
        private RectTransform _bottom;
        private RawImage _rawCover;

        private RawImage _rawHead;
        private Texture _defaultHead;
        private Text _txtUserInfo;

        public static SideBarController Instance { get; private set; }
        /// <summary>
        /// Set at the start of ShowOrHide, so it reports the target state even while the slide is
        /// still running.
        /// </summary>
        public bool IsShow { get; private set; }

        private void Awake()
        {
            Instance = this;

            _rectTransform = transform.GetComponent<RectTransform>();
            _rectTransform.anchoredPosition = new Vector2(-Space, 0);

            _rawCover = transform.Find("RawCover").GetComponent<RawImage>();
            _rawCover.gameObject.SetActive(false);

            _top = transform.Find("Top").GetComponent<RectTransform>();
            _bottom = transform.Find("Bottom").GetComponent<RectTransform>();

            InitUI();
            InitButtons();
        }

        public IEnumerator ShowOrHide(bool isShow)
        {
            Public.Instance.Clickable = false;
            _rawCover.gameObject.SetActive(true);
            IsShow = isShow;
            if (isShow)
            {
                // The tween is speed-based at 3000 canvas units per second, so a full 1030 move
                // takes about 0.34 s and a half-open panel finishes sooner.
                yield return _rectTransform.DOAnchorPosX(0, 3000).SetSpeedBased().SetEase(Ease.OutSine).WaitForCompletion();
            }
            else
            {
                yield return _rectTransform.DOAnchorPosX(-Space, 3000).SetSpeedBased().SetEase(Ease.OutSine).WaitForCompletion();
                // The cover is turned off only once the close has finished, so it keeps fading out
                // with the panel.
                _rawCover.gameObject.SetActive(false);
            }
            Public.Instance.Clickable = true;
        }

        private void LateUpdate()
        {
            // The cover is a child of the panel, so offsetting it by the negative of the panel's
            // position keeps it fixed on screen while the panel moves.
            _rawCover.rectTransform.anchoredPosition = -_rectTransform.anchoredPosition;
            // Opacity reaches its 0.7 maximum at half open: progress 0.25 gives 0.5 × 0.7 = 0.35,
            // and any progress from 0.5 up gives 0.7.
            _rawCover.SetAlpha(Mathf.Clamp((CalcProgress() * 2), 0, 1) * 0.7f); // 遮罩的透明度
        }

        private void OnDestroy()
        {
            Instance = null;
        }

        private void InitUI()
        {
            _rawHead = _top.Find("BtnHead/MaskHead/RawHead").GetComponent<RawImage>();
            _defaultHead = _rawHead.texture;
            _txtUserInfo = _top.Find("TxtUserInfo").GetComponent<Text>();
        }

        public void RefreshInfo()
        {
            if (!UserPrefs.HasUser()) { return; }

            // 1区显示
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                // On iPhone only the alias is shown; the second line keeps its colour and size
                // markup but holds a blank.
                _txtUserInfo.text = UserPrefs.UserInfo.alias + "\r\n<color=#585858><size=36> </size></color>";
                return;
            }

            // 2区显示
            TimeSpan ts = (DateTime.Now - new DateTime(1970, 1, 1, 0, 0, 1) - TimeSpan.FromMilliseconds(UserPrefs.UserInfo.birthday));
            // birthday is read as milliseconds after the epoch and subtracted from local now. Age
            // then uses 365-day years and 30-day months: 400 days gives 1 year and 35 / 30 = 1
            // month, 365 days gives the year alone, and under 30 days gives the newborn label.
            int days = ts.Days;
            int years = days / 365;
            int months = days % 365 / 30;
            var dateStr = (years == 0 ? "" : string.Format("{0}岁", years)) + (months == 0 ? (years == 0 ? "新生儿" : "") : string.Format("{0}个月", months));
            _txtUserInfo.text = UserPrefs.UserInfo.alias + "\r\n<color=#585858><size=36>" + dateStr + "</size></color>";
        }

        public void RefreshHead(Texture texture)
        {
            if (!UserPrefs.HasUser()) { return; }

            // A null texture restores the head image captured in InitUI.
            _rawHead.texture = texture == null ? _defaultHead : texture;
        }

        private void InitButtons()
        {
            // 消息中心
            var btnMessage = _bottom.Find("Message").GetComponent<Button>();
            btnMessage.onClick.AddListener(OnMessage);

            // 宝宝资料
            var btnUserData = _bottom.Find("UserData").GetComponent<Button>();
            btnUserData.onClick.AddListener(OnUserData);

            // 认知卡
            var btnCourse = _bottom.Find("Course").GetComponent<Button>();
            btnCourse.onClick.AddListener(OnCourse);

            // 安全使用指南（底部TAB=》安全使用指南）
            var btnSafety = _bottom.Find("Safety").GetComponent<Button>();
            btnSafety.onClick.AddListener(OnSafety);

            // 用户协议
            var btnUserAgreement = _bottom.Find("UserAgreement").GetComponent<Button>();
            btnUserAgreement.onClick.AddListener(OnUserAgreement);

            // 同步学习进度
            var btnSync = _bottom.Find("Sync").GetComponent<Button>();
            btnSync.onClick.AddListener(OnSync);
        }

        private void OnMessage()
        {
            SoundManager.Instance.PlayButton();
            GameUtils.VerifyLogin();
        }

        private void OnUserData()
        {
            SoundManager.Instance.PlayButton();
            if (!GameUtils.VerifyLogin()) { return; }
            if (UserDataWindow.Instance == null)
            {
                // Instantiate runs the new window's Awake, which assigns its Instance, so the next
                // line finds it whether the window was just made or already existed.
                Instantiate(userDataWindowPrefab, GameObject.Find("Canvas").transform);
            }
            UserDataWindow.Instance.ShowOrHide(true);

        }

        private void OnCourse()
        {
            SoundManager.Instance.PlayButton();
            if (!GameUtils.VerifyLogin()) { return; }
            if (CourseWindow.Instance == null)
            {
                Instantiate(courseWindowPrefab, GameObject.Find("Canvas").transform);
            }
            CourseWindow.Instance.ShowOrHide(true);
        }

        private void OnSafety()
        {
            SoundManager.Instance.PlayButton();
            if (!GameUtils.VerifyLogin()) { return; }
            if (SafetyWindow.Instance == null)
            {
                Instantiate(safetyWindowPrefab, GameObject.Find("Canvas").transform);
            }
            SafetyWindow.Instance.ShowOrHide(true);
        }

        private void OnUserAgreement()
        {
            SoundManager.Instance.PlayButton();
            if (!GameUtils.VerifyLogin()) { return; }
            Public.Instance.UserAgreementInstance.ShowUserAgreement(null, false, false);
        }

        private void OnSync()
        {
            SoundManager.Instance.PlayButton();
            // Unlike the other window buttons, this one opens without a login check.
            if (SyncWindow.Instance == null)
            {
                Instantiate(syncWindowPrefab, GameObject.Find("Canvas").transform);
            }
            SyncWindow.Instance.ShowOrHide(true);
        }

        #region 拖动

        private float _originX;
        private float _startX;
        /// <summary>
        /// Set when a drag begins; OnPointerClick clears it and ignores that one click.
        /// </summary>
        private bool _isDrag;

        public void OnBeginDrag(PointerEventData eventData)
        {
            _isDrag = true;
            // Panel and pointer positions are taken at drag start, both in the parent's local
            // space. OnDrag then moves the panel by the pointer's offset rather than jumping to
            // the pointer.
            _originX = _rectTransform.anchoredPosition.x;
            _startX = _rectTransform.ParentRect().ScreenToLocal(eventData.position).x;
            _rawCover.gameObject.SetActive(true);
        }

        public void OnDrag(PointerEventData eventData)
        {
            var distance = _rectTransform.ParentRect().ScreenToLocal(eventData.position).x - _startX;
            // Keeps the panel between fully closed (-1030) and fully open (0), however far the
            // pointer goes.
            var x = Mathf.Clamp((_originX + distance), -Space, 0);
            _rectTransform.anchoredPosition = new Vector2(x, 0);
        }

        public void OnEndDrag(PointerEventData eventData)
        {
            var distance = _rectTransform.ParentRect().ScreenToLocal(eventData.position).x - _startX;
            var x = CalcProgress();
            if (distance > 0)
            {
                // Swiping right uses the lower threshold: a swipe that stops at -700 gives
                // progress 330 / 1030 ≈ 0.32 and finishes opening.
                StartCoroutine(ShowOrHide(x > 0.3f));
            }
            else
            {
                // Swiping left closes unless over 70% remains open: stopping at -300 gives ≈ 0.71
                // and stays open, while -400 gives ≈ 0.61 and closes.
                StartCoroutine(ShowOrHide(x > 0.7f));
            }
        }

        private float CalcProgress()
        {
            // Maps the panel position to 0..1: -1030 → 0, -515 → 0.5, 0 → 1.
            return Mathf.Clamp(((_rectTransform.anchoredPosition.x + Space) / Space), 0, 1);
        }

        public void OnPointerClick(PointerEventData eventData)
        {
            if (_isDrag)
            {
                _isDrag = false;
                return;
            }

            // Clicks on the Top or Bottom content leave the panel alone; any other click the panel
            // receives, such as one on the cover, closes it.
            if (RectTransformUtility.RectangleContainsScreenPoint(_top, eventData.position))
            {
                return;
            }
            if (RectTransformUtility.RectangleContainsScreenPoint(_bottom, eventData.position))
            {
                return;
            }

            StartCoroutine(ShowOrHide(false));
        }

        #endregion
    }
}
