/*
 * A persistent UI singleton that owns shared overlay widgets: a modal confirm window, a spinning
 * wait indicator, a user agreement panel and a teacher popup. It also keeps a queue of actions
 * that run on the main thread each frame. Awake keeps the first instance and destroys later
 * copies. Start then looks up child objects by path and builds the nested panels, so the Show
 * methods need Start to have run first. A full-screen click mask, toggled through Clickable,
 * blocks input while DOTween open and close animations play, and their completion callbacks lift
 * it. Date picking goes through PlatformMethod, and the result comes back through OnDatePicked.
 */
using UnityEngine;
using UnityEngine.UI;
using DG.Tweening;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using Object = UnityEngine.Object;
using Random = UnityEngine.Random;

namespace com.selsatix.train {
	public class Public : MonoBehaviour
	{
        /// <summary>
        /// Full-screen mask that swallows clicks while its GameObject is active; Start makes it
        /// fully transparent, so it blocks input without being seen.
        /// </summary>
        private RawImage _clickMask;

        // window 弹窗.
        Transform _window;
        RawImage _windowCover;
        RectTransform _windowBg;
        Image _imgNetwork;
        Text _txtTitle, _txtInfo, _txtDetailInfo, _txtConfirm;
        Button _btnConfirm, _btnCancel;
        /// <summary>
        /// Result handler for the open window, called with true for confirm and false for cancel;
        /// each ShowWindow call replaces it.
        /// </summary>
        Action<bool> _onWindowResult;

        // wait 菊花加载.
        Transform _wait;
        Transform _load;
        Text _txtLoad;

        public static Public Instance { get; private set; }
        public UserAgreement UserAgreementInstance { get; private set; }
        public TeacherPop TeacherPopInstance { get; private set; }

        void Awake()
        {
            // A later copy is destroyed at once and returns before overwriting Instance, so only
            // the first instance survives.
            if (Instance)
            {
                DestroyImmediate(gameObject);
                return;
            }
            Instance = this;
        }

        void Start()
        {
            // Survives scene loads. The lookups below need children named exactly as given; Find
            // returns null otherwise and the GetComponent call on it throws.
            DontDestroyOnLoad(gameObject);
            _clickMask = transform.Find("ClickMask").GetComponent<RawImage>();
            _clickMask.color = Color.clear;
            Clickable = true;

            UserAgreementInstance = new UserAgreement(transform.Find("UserAgreement"));
            TeacherPopInstance = new TeacherPop(transform.Find("TeacherPop"));

            InitWindow();
            InitWait();
        }

        /// <summary>
        /// Swaps the canvas reference resolution between 1080x1920 for portrait and 1920x1080 for
        /// landscape; does nothing before Instance is set or when this object has no CanvasScaler.
        /// </summary>
        public static void ChangeScreenOrientation(bool isPortrait) 
        {
            if (Instance == null)
            {
                return;
            }
            var cs = Instance.transform.GetComponent<CanvasScaler>();
            if (cs != null)
            {
                cs.referenceResolution = isPortrait ? new Vector2(1080, 1920) : new Vector2(1920, 1080);
            }
		}

        /// <summary>
        /// True when the mask is not active in the hierarchy. Setting false shows the mask and
        /// blocks input; the open and close animations turn it off again when they finish.
        /// </summary>
        public bool Clickable
        {
            get => !_clickMask.gameObject.activeInHierarchy;
            set => _clickMask.gameObject.SetActive(!value);
        }

        /// <summary>
        /// Actions waiting to run on the main thread in Update; only touched under _lockObj. The
        /// initial capacity of 20 is not a limit.
        /// </summary>
        readonly Queue<Action> _tasks = new Queue<Action>(20);
        readonly object _lockObj = new object();

        public void PostTask(Action task)
        {
            lock (_lockObj)
            {
                // Null tasks are dropped here, so the queue never holds null.
                if (task != null)
                {
                    _tasks.Enqueue(task);
                }
            }
        }
        /// <summary>
        /// Runs every frame on Unity's main thread and drains the tasks that were queued when the
        /// pass began.
        /// </summary>
        void Update()
        {
            lock (_lockObj)
            {
                // The lock is held while tasks run. A task that calls PostTask re-enters the same
                // lock on this thread; its new task waits for the next pass.
                for (var count = _tasks.Count; count > 0; count--)
                {
                    _tasks.Dequeue()?.Invoke();
                }
            }
        }
        #region Window.

        /// <summary>
        /// Caches the window's parts by child path, wires both buttons to CloseWindow and starts
        /// hidden.
        /// </summary>
        void InitWindow()
        {
            _window = transform.Find("Window");
            _windowCover = _window.Find("WindowCover").GetComponent<RawImage>();
            _windowBg = _window.Find("WindowBg").GetComponent<RectTransform>();
            _txtTitle = _windowBg.Find("TxtTitle").GetComponent<Text>();
            _imgNetwork = _windowBg.Find("Content/ImgNetwork").GetComponent<Image>();
            _txtInfo = _windowBg.Find("Content/TxtInfo").GetComponent<Text>();
            _txtDetailInfo = _windowBg.Find("Content/TxtDetailInfo").GetComponent<Text>();
            _btnConfirm = _windowBg.Find("Btns/BtnConfirm").GetComponent<Button>();
            _txtConfirm = _btnConfirm.GetComponentInChildren<Text>();
            _btnCancel = _windowBg.Find("Btns/BtnCancel").GetComponent<Button>();

            _btnConfirm.onClick.AddListener(() => { CloseWindow(true); });
            _btnCancel.onClick.AddListener(() => { CloseWindow(false); });
            _window.gameObject.SetActive(false);
        }

        /// <summary>
        /// Fills the window and animates it in: the cover fades to 0.7 alpha in 0.35 s while the
        /// panel scales from 0 to 1 in 0.4 s with an overshoot. Input stays blocked until the scale
        /// finishes. The cancel button appears only when close is true.
        /// </summary>
        public void ShowWindow(string title, string info, Action<bool> callback = null, bool close = false, string detailInfo = null, string confirm = "确  定")
        {
            _txtTitle.text = title;
            _imgNetwork.gameObject.SetActive(false);
            _txtInfo.text = info;
            // Without detail text the info area is 400 high; with detail it shrinks to 100 to make
            // room for the detail text.
            if (Externs.IsEmpty(detailInfo))
            {
                _txtInfo.rectTransform.sizeDelta = new Vector2(_txtInfo.rectTransform.sizeDelta.x, 400);
                _txtDetailInfo.gameObject.SetActive(false);
            }
            else
            {
                _txtInfo.rectTransform.sizeDelta = new Vector2(_txtInfo.rectTransform.sizeDelta.x, 100);
                _txtDetailInfo.text = detailInfo;
                _txtDetailInfo.gameObject.SetActive(true);
            }
            _txtConfirm.text = confirm;
            _btnCancel.gameObject.SetActive(close);
            // Replaces any earlier callback, so an older window's result is no longer delivered to
            // it.
            _onWindowResult = callback;
            Clickable = false;
            _window.gameObject.SetActive(true);
            // Killing running tweens first stops a half-finished close, whose completion would
            // otherwise hide this new window and fire the new callback.
            _windowCover.DOKill();
            Externs.SetAlpha(_windowCover, 0);
            _windowCover.DOFade(0.7f, 0.35f);
            _windowBg.DOKill();
            _windowBg.localScale = Vector3.zero;
            _windowBg.DOScale(1, 0.4f).SetEase(Ease.OutBack).onComplete += () => { Clickable = true; };
        }

        /// <summary>
        /// Reuses ShowWindow with a fixed title and message, then undoes two of its settings.
        /// ShowWindow hides the network icon and, with no detail, sets the info height to 400. The
        /// icon is shown and the height set to 100 afterwards, so this order matters.
        /// </summary>
        public void ShowNetworkWindow(Action<bool> callback = null)
		{
            ShowWindow("网络错误", "请检查设备网络是否连接正确", callback);
            _imgNetwork.gameObject.SetActive(true);
            _txtInfo.rectTransform.sizeDelta = new Vector2(_txtInfo.rectTransform.sizeDelta.x, 100);
        }

        /// <summary>
        /// Plays the button sound and animates out with input blocked. The window is hidden and
        /// input restored before the result is passed on, so the callback can open another window.
        /// </summary>
        void CloseWindow(bool confirm)
        {
            SoundManager.Instance.PlayButton();
            Clickable = false;
            _windowCover.DOFade(0, 0.35f);
            _windowBg.DOScale(0, 0.4f).SetEase(Ease.InBack).onComplete += () =>
            {
                _window.gameObject.SetActive(false);
                Clickable = true;
                _onWindowResult?.Invoke(confirm);
            };
        }

        /// <summary>
        /// Closes at once without sound or callback. Killing the tweens also discards a pending
        /// close completion, so its callback never runs; input is unblocked here instead.
        /// </summary>
        public void HideWindow()
        {
            _windowCover.DOKill();
            _windowBg.DOKill();
            _window.gameObject.SetActive(false);
            Clickable = true;
        }
        #endregion

        #region DatePicker.

        /// <summary>
        /// Stores the result handler and asks the platform layer to show a native picker seeded
        /// with the given time, passed as a decimal string of milliseconds.
        /// </summary>
        public void ShowDatePicker(long msSince1970, Action<long> onDateResult)
        {
            _onDatePicked = onDateResult;
            PlatformMethod.Instance.ShowDatePicker(msSince1970.ToString());
        }

        Action<long> _onDatePicked;

        /// <summary>
        /// Receives the picked time as a decimal millisecond string. The handler runs once and is
        /// then cleared, so a second result without a new ShowDatePicker is dropped. Text that is
        /// not a number makes Convert.ToInt64 throw before the handler runs.
        /// </summary>
        public void OnDatePicked(string msSince1970)
        {
            var date = Convert.ToInt64(msSince1970);
            _onDatePicked?.Invoke(date);
            _onDatePicked = null;
        }

        /// <summary>
        /// Turns milliseconds since the Unix epoch into local time. A value of zero or less is
        /// replaced by the current UTC time, and that time's milliseconds are written back through
        /// the ref parameter.
        /// </summary>
        public DateTime CalcBirthday(ref long timeSince1970)
        {
            // The epoch is midnight UTC. For example, 86400000 ms gives 1970-01-02 00:00 UTC.
            var startTime = DateTime.UnixEpoch;
            DateTime birthday;
            if (timeSince1970 > 0)
            {
                var ts = TimeSpan.FromMilliseconds(timeSince1970);
                birthday = startTime + ts;
            }
            else
            {
                birthday = DateTime.UtcNow;
                timeSince1970 = (long)(birthday - startTime).TotalMilliseconds;
            }
            // Both branches produce UTC times, so ToLocalTime shifts them by the device's time
            // zone offset.
            return birthday.ToLocalTime(); 
        }
        #endregion

        #region Wait.

        /// <summary>
        /// Caches the spinner and its label and starts hidden.
        /// </summary>
        void InitWait()
        {
            _wait = transform.Find("Wait");
            _load = _wait.Find("RawLoad");
            _txtLoad = _wait.Find("TxtLoad").GetComponent<Text>();
            _wait.gameObject.SetActive(false);
        }

        /// <summary>
        /// Shows the spinner overlay. The text is always updated, but if the overlay is already
        /// visible the call returns there and the duration is ignored.
        /// </summary>
        public void ShowWait(string info = "网络连接中, 请稍后...", float duration = -1)
        {
            _txtLoad.text = info;
            if (_wait.gameObject.activeInHierarchy) { return; }
            _wait.gameObject.SetActive(true);
            _load.DOKill();
            // One full turn every 2 s at linear speed, looping without end.
            _load.transform.DOLocalRotate(-Vector3.forward * 360, 2f, RotateMode.LocalAxisAdd)
                .SetEase(Ease.Linear).SetLoops(-1, LoopType.Incremental);
            if (duration > 0)
            {
                // A relative move by 0 on X changes nothing and serves only as a timer on _load
                // that hides the overlay after duration seconds. Because it lives on _load, the
                // DOKill in HideWait cancels it too. For example, duration 10 hides the spinner
                // after 10 s unless HideWait ran sooner.
                _load.DOLocalMoveX(0, duration).SetRelative().onComplete = () =>
                {
                    HideWait();
                    Debug.Log("HideWait");
                };
            }
        }

        public void HideWait()
        {
            // Stops both the spin and any auto-hide timer tween on _load.
            _load.DOKill();
            _wait.gameObject.SetActive(false);
        }
        #endregion

        /// <summary>
        /// Plain helper around the agreement panel, not a MonoBehaviour; its countdown coroutine
        /// runs on Public.Instance.
        /// </summary>
        public class UserAgreement 
        {
            private readonly Transform _transform;
            private readonly HyperlinkText _content;
            private readonly Button _btnConfirm;
            private readonly Button _btnCancel;
            private Action<bool> _onClick;
            private Coroutine _countAgreementCoroutine;

            public UserAgreement(Transform transform) 
            {
                _transform = transform;
                _content = _transform.Find("UserAgreementBg/Scroll View/Viewport/Content").GetComponent<HyperlinkText>();
                // Links in the agreement text open in the in-app web view with no extra headers.
                _content.onHrefClick.AddListener(href =>
                {
				    SoundManager.Instance.PlayButton();
                    var headers = new Dictionary<string, string>();
                    WebviewController.Instance.Open(href, headers);
                });
                _btnConfirm = _transform.Find("UserAgreementBg/Btns/BtnConfirm").GetComponent<Button>();
                _btnConfirm.onClick.AddListener(() => 
                {
				    SoundManager.Instance.PlayButton();
                    // Passes the choice on before hiding the panel; confirm sends true and cancel
                    // sends false.
                    _onClick?.Invoke(true);
                    HideUserAgreement();
                });
                _btnCancel = _transform.Find("UserAgreementBg/Btns/BtnCancel").GetComponent<Button>();
                _btnCancel.onClick.AddListener(() => 
                {
				    SoundManager.Instance.PlayButton();
                    _onClick?.Invoke(false);
                    HideUserAgreement();
                });

                _transform.gameObject.SetActive(false);
            }

            /// <summary>
            /// Loads the agreement text from UserPrefs and resets the scroll content to the top.
            /// Confirm is always shown, and cancel only when needCancel is true. With needCount,
            /// confirm is locked for a 5 second countdown. A countdown already running is stopped
            /// first, so two never update the same label.
            /// </summary>
            public void ShowUserAgreement(Action<bool> onClick, bool needCount = false, bool needCancel = true) 
            {
                _onClick = onClick;
                _content.text = UserPrefs.UserAgreementInfo.content;
                _content.rectTransform.anchoredPosition = Vector2.zero;
                if (needCancel)
                {
				    _btnConfirm.gameObject.SetActive(true);
                    _btnCancel.gameObject.SetActive(true);
                }
                else
                {
				    _btnConfirm.gameObject.SetActive(true);
                    _btnCancel.gameObject.SetActive(false);
                }
                if (needCount)
                {
                    if(_countAgreementCoroutine != null)
                    {
                        Instance.StopCoroutine(_countAgreementCoroutine);
                    }
                    _countAgreementCoroutine = Instance.StartCoroutine(CountAgreementSeconds(5,  _btnConfirm.GetComponentInChildren<Text> ()));
                }
                _transform.gameObject.SetActive(true);
            }

            public void HideUserAgreement() 
            {
                _transform.gameObject.SetActive(false);
            }

            /// <summary>
            /// Trace with 5: the label shows 5 and in the same frame 4, then 3, 2, 1 and 0 at
            /// one-second steps. After the fifth wait the loop ends, the button is enabled and the
            /// final label set, about 5 s in all. It runs on Public.Instance, so hiding the panel
            /// does not stop it.
            /// </summary>
            private IEnumerator CountAgreementSeconds(int seconds, Text text)
            {
                _btnConfirm.interactable = false;
                text.text = string.Format("{0}秒", seconds);
                var waitSecond = new WaitForSeconds(1);
                while (seconds-- > 0)
                {
                    text.text = string.Format("{0}秒", seconds);
                    yield return waitSecond;
                }
                _btnConfirm.interactable = true;
                text.text = "已阅读并同意";
                _countAgreementCoroutine = null;
            }
        }

        /// <summary>
        /// Plain helper around the teacher popup; it uses Public.Instance for the input mask.
        /// </summary>
        public class TeacherPop 
        {
            private readonly Transform _transform;
            private readonly RawImage _teacherPopCover;
            private readonly RawImage _teacherPopBg;

            public TeacherPop(Transform transform) {
                _transform = transform;
                _teacherPopCover = _transform.Find("TeacherPopCover").GetComponent<RawImage>();
                _teacherPopBg = _transform.Find("TeacherPopBg").GetComponent<RawImage>();

                // Confirm closes the popup and then calls MainController.OnTeacher; the close
                // button only closes it.
                _teacherPopBg.transform.Find("BtnConfirm").GetComponent<Button>().onClick.AddListener(() => 
                {
                    CloseTeacherPop();
                    MainController.OnTeacher();
                });
                _teacherPopBg.transform.Find("BtnClose").GetComponent<Button>().onClick.AddListener(CloseTeacherPop);

                _transform.gameObject.SetActive(false);
            }

            /// <summary>
            /// Set while an image load is in progress, so RefreshTeacherPop starts no second one;
            /// only the last download callback clears it.
            /// </summary>
            bool _isDownloading = false;

            /// <summary>
            /// Same open animation as the shared window: the cover fades to 0.7 over 0.35 s and the
            /// panel scales with an overshoot over 0.4 s. Input stays blocked until the scale ends.
            /// </summary>
            public void ShowTeacherPop() 
            {
                Public.Instance.Clickable = false;
                _transform.gameObject.SetActive(true);
                _teacherPopCover.DOKill();
                Externs.SetAlpha(_teacherPopCover, 0);
                _teacherPopCover.DOFade(0.7f, 0.35f);
                _teacherPopBg.DOKill();
                _teacherPopBg.rectTransform.localScale = Vector3.zero;
                _teacherPopBg.rectTransform.DOScale(1, 0.4f).SetEase(Ease.OutBack).onComplete = () => { Public.Instance.Clickable = true; };
            }

            public void RefreshTeacherPop()
            {
                if (_isDownloading)
                {
                    return;
                }
                _isDownloading = true;
                string imgUrl = "https://images.example/train_teacher_img/pop_contact_teacher.png";
                // The cached copy lives under DownloadPath, named after the last segment of the
                // image address.
                var path = DownloadManager.DownloadPath + "/" + imgUrl.Split('/').Last();
                // When a cached file exists it is shown first and the remote image is then loaded
                // over it; otherwise only the remote load runs. Each load resizes the panel to the
                // image's native size.
                if (File.Exists(path))
                {
                    DownloadManager.Instance.StartCoroutine(DownloadManager.Instance.DownLoadImage(_teacherPopBg, path, (a) => 
                    {
                        _teacherPopBg.SetNativeSize();
                        Public.Instance.StartCoroutine(DownloadManager.Instance.DownLoadImage(_teacherPopBg, imgUrl, (b) =>
                        {
                            _isDownloading = false;
                            _teacherPopBg.SetNativeSize();
                        }));
                    }));
                }
                else
                {
                    DownloadManager.Instance.StartCoroutine(DownloadManager.Instance.DownLoadImage(_teacherPopBg, imgUrl, (a) =>
                    {
                        _isDownloading = false;
                        _teacherPopBg.SetNativeSize();
                    }));
                }
            }

            /// <summary>
            /// Animates out with input blocked, then hides the popup and lifts the mask in the
            /// completion.
            /// </summary>
            void CloseTeacherPop()
            {
                SoundManager.Instance.PlayButton();
                Public.Instance.Clickable = false;
                _teacherPopCover.DOFade(0, 0.35f);
                _teacherPopBg.rectTransform.DOScale(0, 0.4f).SetEase(Ease.OutSine).onComplete = () =>
                {
                    _transform.gameObject.SetActive(false);
                    Public.Instance.Clickable = true;
                };
            }

            /// <summary>
            /// Hides at once with no sound; killing the tweens also drops a pending close
            /// completion.
            /// </summary>
            public void HideTeacherPop()
            {
                _teacherPopCover.DOKill();
                _teacherPopBg.DOKill();
                _transform.gameObject.SetActive(false);
            }
        }
    }
}
