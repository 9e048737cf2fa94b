/*
 * Lets the user pick a learning level: a built-in free level, plus one button for each entry in
 * UserPrefs.LevelInfos with a downloaded image. The list comes from a bundled JSON resource when
 * UserPrefs.IsAppVerify is set or no user exists, and from the server otherwise. RefreshLevel
 * rebuilds the buttons and reuses the ones from the last build. A click only records the choice in
 * _lessonType and _level and hides the window. HideAction then calls
 * MainController.CheckAppClassInfo if a logged-in user's choice differs from UserPrefs.
 */
using DG.Tweening;
using LitJson;
using System.Collections;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;

namespace com.selsatix.train
{
    public class LevelWindow : WindowController
    {
        private RectTransform _content, _imgSelect;
        /// <summary>
        /// Between refreshes _tempBtnLevels holds the buttons of the last build and _btnLevels is
        /// empty; during a build _btnLevels collects the buttons in use. Both are keyed by level.
        /// </summary>
        private Dictionary<string, GameObject> _tempBtnLevels;
        private Dictionary<string, GameObject> _btnLevels;

        private LessonType _lessonType;
        private string _level;
        private long _lastTimeStamp;

        public static LevelWindow Instance { get; private set; }

        private void Awake()
        {
            Instance = this;
            InitWindow(true);

            _content = transform.Find("Scroll View/Viewport/Content").GetComponent<RectTransform>();
            _imgSelect = _content.transform.Find("ImgSelect").GetComponent<RectTransform>();
            _btnLevels = new Dictionary<string, GameObject>(12);
            _tempBtnLevels = new Dictionary<string, GameObject>(12);

            _lessonType = UserPrefs.LessonType;
            _level = UserPrefs.Level;

            // 安装包中为Free阶段
            var btnLevelFree = _content.Find("BtnLevel_Free").GetComponent<Button>();
            btnLevelFree.onClick.AddListener(() =>
            {
                StartCoroutine(OnClickBtnLevel(btnLevelFree.transform, LessonType.Nt, "Lv.1"));
            });
            SelectButton(btnLevelFree.transform);

            RefreshLevel();
        }

        protected override void ShowAction()
        {
            base.ShowAction();

            _lessonType = UserPrefs.LessonType;
            _level = UserPrefs.Level;

            if (UserPrefs.IsAppVerify || !UserPrefs.HasUser())
            {
                // The resource name ends in android on Android and in ios on every other platform.
                // If the resource is missing or empty, nothing is loaded and no request is made.
                var textAsset = Resources.Load("Json/LevelInfoResponse_" + (Application.platform == RuntimePlatform.Android ? "android" : "ios")) as TextAsset;
                if (textAsset != null && !textAsset.text.IsEmpty())
                {
                    UserPrefs.LevelInfos = JsonMapper.ToObject<LevelInfoResponse.Info[]>(textAsset.text);
                    RefreshLevel();
                    return;
                }
            }
            else
            {
                // Skipped when HttpUtils.HttpInterval returns false for the last server time and
                // 60. A null response or an error string shows a message and keeps the old list.
                if (!HttpUtils.HttpInterval(_lastTimeStamp, 60)) return;

                HttpUtils.GetLevelInfo(this, (int)LessonType.Zh, (err, response) =>
                 {
                     if (response == null)
                     {
                         Public.Instance.ShowNetworkWindow();
                         return;
                     }

                     if (!err.IsEmpty())
                     {
                         Public.Instance.ShowWindow("阶段选择", "无法获取阶段：" + err, null, false, null, "确  定");
                         return;
                     }

                     _lastTimeStamp = response.systemTime;
                     UserPrefs.LevelInfos = response.info;

                     RefreshLevel();
                 });
            }
        }

        protected override void HideAction()
        {
            base.HideAction();

            if (UserPrefs.HasUser())
            {
                // Only a logged-in user's changed type or level is passed on; picking the current
                // one again does nothing.
                if (!_lessonType.Equals(UserPrefs.LessonType) || !_level.Equals(UserPrefs.Level))
                {
                    MainController.Instance.CheckAppClassInfo(_lessonType, _level);
                }
            }
        }

        private void RefreshLevel()
        {
            foreach (var levelInfo in UserPrefs.LevelInfos)
            {
                var btn = CreateButton(levelInfo.level, levelInfo.imgUrl);
                // The marker moves to the stored Zh level after a 1/60 s DOTween delay, not within
                // this call.
                if (_lessonType == LessonType.Zh && levelInfo.level.Equals(_level))
                {
                    DOTween.Sequence().AppendInterval(1f / 60f).AppendCallback(() => { SelectButton(btn.transform); });
                }
            }

            // Buttons still left in _tempBtnLevels belong to levels missing from the new list and
            // are destroyed. The swap then leaves this build's buttons in _tempBtnLevels for the
            // next refresh. For old {Lv.1, Lv.2} and a new list {Lv.2, Lv.3}, Lv.2 is reused, Lv.3
            // is created and Lv.1 is destroyed.
            foreach (var btnLevel in _tempBtnLevels.Values)
            {
                DestroyImmediate(btnLevel);
            }

            _tempBtnLevels.Clear();

            var tmp = _tempBtnLevels;
            _tempBtnLevels = _btnLevels;
            _btnLevels = tmp;
        }

        private GameObject CreateButton(string level, string imgUrl)
        {
            GameObject btnLevel;
            RawImage rawImageLevel;
            Button button;
            // A button from the last build is reused by its level key; otherwise a new one is made
            // under _content at scale 1 with keyboard navigation off.
            if (_tempBtnLevels.ContainsKey(level))
            {
                btnLevel = _tempBtnLevels[level];
                rawImageLevel = btnLevel.GetComponent<RawImage>();
                button = btnLevel.GetComponent<Button>();
            }
            else
            {
                btnLevel = new GameObject("BtnLevel_" + level);
                btnLevel.transform.SetParent(_content);
                btnLevel.transform.localScale = Vector3.one;
                _tempBtnLevels[level] = btnLevel;

                rawImageLevel = btnLevel.AddComponent<RawImage>();
                button = btnLevel.AddComponent<Button>();
                button.navigation = new Navigation { mode = Navigation.Mode.None };
            }

            _btnLevels[level] = _tempBtnLevels[level];
            _tempBtnLevels.Remove(level);

            // Old listeners are removed so a reused button runs just one click handler, bound to
            // this level.
            button.onClick.RemoveAllListeners();
            button.onClick.AddListener(() =>
            {
                StartCoroutine(OnClickBtnLevel(button.transform, LessonType.Zh, level));
            });

            DownloadManager.Instance.ShowRawImage(rawImageLevel, imgUrl, updateSize: true);

            return btnLevel;
        }

        private IEnumerator OnClickBtnLevel(Transform btnLevel, LessonType lessonType, string level)
        {
            Public.Instance.Clickable = false;
            SoundManager.Instance.PlayButton();

            // Zh levels need a login; if GameUtils.VerifyLogin fails, the coroutine ends without
            // changing the choice.
            if (lessonType == LessonType.Zh && !GameUtils.VerifyLogin()) yield break;

            SelectButton(btnLevel);

            _lessonType = lessonType;
            _level = level;

            yield return new WaitForSeconds(0.1f);
            ShowOrHide(false, true);
        }

        private void SelectButton(Transform btnLevel)
        {
            _imgSelect.gameObject.SetActive(true);
            // The marker is parented to the button only to anchor it 5 units inside the button's
            // top-right corner, then moved back under _content at that position.
            _imgSelect.SetParent(btnLevel);
            _imgSelect.SetAnchoredPos(SpriteAlignment.TopRight, new Vector2(-5f, -5f));
            _imgSelect.transform.SetParent(_content);
        }

        private void OnDestroy()
        {
            Instance = null;
        }
    }
}
