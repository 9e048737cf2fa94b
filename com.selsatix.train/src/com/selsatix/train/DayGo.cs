/*
 * Builds one lesson-list item from a prefab and keeps its cover, lock, badge and tap behaviour in
 * step with one day record. RefreshDay stores the record, fills the texts and icon, and for
 * logged-in GT lessons works out the progress state from the local schedule database. It then
 * calls RefreshState, which combines payment, local version and lock state into a LessonState.
 * SetClassState shows the matching overlay and stores that state, and the tap handler branches on
 * it: it enters the lesson, starts a download, or shows a prompt. A long press deletes the
 * downloaded files and runs RefreshDay again so the item falls back to its download state.
 */
using System;
using System.IO;
using UnityEngine;
using UnityEngine.UI;
using com.selsatix.starter;
using DG.Tweening;
using Random = UnityEngine.Random;
using com.selsatix.phonics.DataBase;
using System.Collections.Generic;

namespace com.selsatix.train {
    /// <summary>
    /// 课程Go
    /// </summary>
    public class DayGo {

        public GameObject GameObject { get; }

        #region 组件们

        private readonly Text _txtNum;
        private readonly Text _txtName;
        private readonly RawImage _rawIcon;
        private readonly Image _imgCover;
        private readonly Image _imgLock;
        private readonly Image _imgToday;
        private readonly Image _imgState;

        #endregion

        #region 数据们

        /// <summary>
        /// Last record passed to RefreshDay; its state field is changed here (GT progress, unpaid
        /// reset), and the same object is later handed to the downloader and serialized into the
        /// lesson start config.
        /// </summary>
        private AppClassInfoResponse.Day _dayInfo;

        private string _classId;
        /// <summary>
        /// Written only by SetClassState and read by OnPointerClick to pick what a tap does.
        /// </summary>
        private LessonState _lessonState;
        /// <summary>
        /// Static, so it is shared by every item: a new unpaid or locked voice prompt starts only
        /// when no prompt started from any item is still playing.
        /// </summary>
        private static AudioSource _audioTemp;

        #endregion

        /// <summary>
        /// Each child path must exist in the prefab; Transform.Find returns null for a missing path
        /// and the following GetComponent call then throws. A tap is routed to OnPointerClick and a
        /// long press to Delete.
        /// </summary>
        private DayGo(GameObject prefab, Transform parent) {
            GameObject = UnityEngine.Object.Instantiate(prefab, parent);
            var dayRect = GameObject.transform.GetComponent<RectTransform>();
            _txtNum = dayRect.Find("TxtNum").GetComponent<Text>();
            _txtName = dayRect.Find("TxtName").GetComponent<Text>();
            _rawIcon = dayRect.Find("Icon/MaskIcon/RawIcon").GetComponent<RawImage>();
            _imgCover = dayRect.Find("Icon/ImgCover").GetComponent<Image>();
            _imgLock = dayRect.Find("Icon/ImgCover/ImgLock").GetComponent<Image>();
            _imgToday = dayRect.Find("Icon/ImgToday").GetComponent<Image>();
            _imgState = dayRect.Find("ImgState").GetComponent<Image>();
            var eventTrigger = GameObject.AddComponent<LongPressEventTrigger>();
            eventTrigger.onPointClick.AddListener(OnPointerClick);
            eventTrigger.onLongPress.AddListener(Delete);
        }

        /// <summary>
        /// Every item is cloned from the dayPrefab held by the MainController singleton.
        /// </summary>
        public static DayGo CreateDay(Transform parent) => new DayGo(MainController.Instance.dayPrefab, parent);

        public void RefreshDay(AppClassInfoResponse.Day dayInfo) {
            // A null record is ignored, so the item keeps showing whatever it showed before.
            if (dayInfo == null) {
                return;
            }
            _dayInfo = dayInfo;
            // The lower-cased id is the key for LessonPrefs versions and for the lesson folder
            // under LessonPath.
            _classId = _dayInfo.clzId.ToLower();
            // sortNo is preferred when positive; for example sortNo 0 and num 7 give "第7节".
            _txtNum.text = _dayInfo.sortNo > 0 ? $"第{_dayInfo.sortNo}节" : $"第{_dayInfo.num}节";
            // In any non-zero HttpUtils mode the upper-cased class id is appended after a tab.
            if (HttpUtils.Mode != 0) {
                _txtNum.text += "\t" + _classId.ToUpper();
            }
            _txtName.text = $"{_dayInfo.className} — <color=#1AA0FD>{_dayInfo.description}</color>";
            // Only covers whose value starts with "http" are fetched; for any other value the icon
            // object is hidden.
            if (_dayInfo.classCover.StartsWith("http")) {
                _rawIcon.gameObject.SetActive(true);
                DownloadManager.Instance.ShowRawImage(_rawIcon, _dayInfo.classCover);
            } else {
                _rawIcon.gameObject.SetActive(false);
            }
            _imgToday.gameObject.SetActive(_dayInfo.currentDay);

            // 游客版进行本地处理
            if (!UserPrefs.IsVisitor && _dayInfo.classType == "GT") {
                // DBUtil is a shared singleton whose ClassId is switched before each query; after
                // this block it is left set to the previous lesson's id until something sets it
                // again, as EnterLesson does.
                var dbUtil = DBUtil.Instance;
                dbUtil.ClassId = _classId;
                var userId = UserPrefs.UserId;
                bool dayComplete = dbUtil.getScheduleClassBean(userId).clsIsComp != 0;
                //上一课是否完成
                string tempclassid = "l00gt" + (_dayInfo.lessions - 1).ToString().PadLeft(3, '0');
                // The previous lesson id is built by zero-padding lessions minus one to three
                // digits; for example lessions 12 gives "l00gt011".
                dbUtil.ClassId = tempclassid;
                // The first lesson has no predecessor, so it counts as unlocked and the second
                // query is skipped.
                bool preDayComplete = _dayInfo.lessions == 1 || dbUtil.getScheduleClassBean(userId).clsIsComp != 0;
                // The resulting state is 0 when locked, 1 when the previous lesson is done, 2 when
                // this one is done and exerciseStatus is 0, and 3 when it is done with any other
                // exerciseStatus.
                if (dayComplete) {
                    if (_dayInfo.exerciseStatus == 0) {
                        _dayInfo.state = 2;
                    } else {
                        _dayInfo.state = 3;
                    }
                } else if (preDayComplete) {
                    _dayInfo.state = 1;
                } else {
                    _dayInfo.state = 0;
                }
            }
            // This has to run before the badge sprite is chosen, because RefreshState resets state
            // to 0 for unpaid GT lessons.
            RefreshState();
            // The state is used as an index into lessonStates, so a state past the end of the
            // array leaves the current sprite unchanged.
            if (MainController.Instance != null && MainController.Instance.lessonStates != null &&
                _dayInfo.state < MainController.Instance.lessonStates.Length) {
                _imgState.sprite = MainController.Instance.lessonStates[_dayInfo.state];
            }
        }

        /// <summary>
        /// Turns the stored record into a LessonState, with the lock check taking priority over
        /// download and update states. A null record gives none.
        /// </summary>
        private void RefreshState() {
            if (_dayInfo == null) {
                SetClassState(LessonState.none);
                return;
            }
            // 没购买
            if (_dayInfo.isPay != 1 && (_dayInfo.classType == "GT" || !_dayInfo.free)) {
                // 国体，游客版标记未购买
                if (_dayInfo.classType == "GT") {
                    // Unpaid GT lessons are forced to state 0, which also selects the first badge
                    // sprite in RefreshDay.
                    _dayInfo.state = 0;
                    SetClassState(LessonState.unpay);
                    return;
                }
                //核心版非试听课程显示未购买
                if (!_dayInfo.free) {
                    SetClassState(LessonState.unpay);
                    return;
                }
            } else { // 已购买课程，判断锁定、下载、更新
                // 本地已有课程版本
                var currentVer = LessonPrefs.GetVersion(_classId);
                // LessonPrefs.GetVersion returns -1 when no version has been saved for this id.
                LessonState dlState = LessonState.none;
                // 1. 强制更新
                if (_dayInfo.isUpdate == 1 && currentVer < _dayInfo.classVersion) {
                    // An update is reported only when the server flags it and the local version is
                    // lower; for example local 3 against classVersion 4 with isUpdate 1.
                    dlState = LessonState.update;
                } // 2. 需要下载
                else if (currentVer < 0 ||
                         !Directory.Exists(DownloadManager.LessonPath + "/" + _classId)) {
                    // The lesson needs downloading when no version has been recorded or its folder
                    // is missing, even if a version is still stored.
                    dlState = LessonState.download;
                }
                // A state-0 lesson shows as locked even when it still needs downloading.
                if (_dayInfo.state == 0) {
                    SetClassState(LessonState.locked);
                }
                else {
                    SetClassState(dlState == LessonState.none ? LessonState.normal : dlState);
                }
            }
        }

        /// <summary>
        /// normal hides the cover; none, locked, unpay and any unlisted value show the cover with
        /// the lock icon; download and update show the cover without it.
        /// </summary>
        private void SetClassState(LessonState state) {
            _lessonState = state;
            switch (state) {
                case LessonState.normal:
                    _imgCover.gameObject.SetActive(false);
                    break;
                case LessonState.none:
                case LessonState.locked:
                case LessonState.unpay:
                    _imgCover.gameObject.SetActive(true);
                    _imgLock.gameObject.SetActive(true);
                    break;
                case LessonState.download:
                case LessonState.update:
                    _imgCover.gameObject.SetActive(true);
                    _imgLock.gameObject.SetActive(false);
                    break;
                default:
                    _imgCover.gameObject.SetActive(true);
                    _imgLock.gameObject.SetActive(true);
                    break;
            }
        }

        #region 点击事件

        /// <summary>
        /// 点击课程
        /// </summary>
        private void OnPointerClick() {
            SoundManager.Instance.PlayButton();
            switch (_lessonState) {
                case LessonState.none:
                    if (GameUtils.VerifyLogin()) {
                        Public.Instance.ShowWindow("课程", "课程暂未开放，敬请期待！");
                    }
                    break;
                case LessonState.normal:
                    // Clicks are blocked only while EnterLesson runs synchronously and are enabled
                    // again right after it returns.
                    Public.Instance.Clickable = false;
                    EnterLesson(_dayInfo, _dayInfo.clzId.ToLower());
                    Public.Instance.Clickable = true;
                    break;
                case LessonState.unpay:
                    if (GameUtils.VerifyLogin()) {
                        if (UserPrefs.IsAppVerify) {
                            Public.Instance.ShowWindow("课程", "课程暂未开放，敬请期待！");
                        }
                        else if (_dayInfo.classType == "GT") {
                            // A new clip plays only if nothing is stored or the stored source has
                            // stopped, so repeated taps do not stack the voice prompt.
                            if (!_audioTemp || !_audioTemp.isPlaying) {
                                _audioTemp = SoundManager.Instance.PlaySound(SoundManager.Instance.unPayClipGt);
                            }
                            Public.Instance.TeacherPopInstance.ShowTeacherPop();
                        }
                        else {
                            if (!_audioTemp || !_audioTemp.isPlaying) {
                                _audioTemp = SoundManager.Instance.PlaySound(SoundManager.Instance.unPayClipZh);
                            }
                            // The purchase page opens only when the dialog is confirmed.
                            Public.Instance.ShowWindow("课程", $"课程还未购买哦！", confirm => {
                                if (!confirm) return;
                                var dic = new Dictionary<string, string>(10);
                                WebviewController.Instance.Open("myhtml/bigComplexWeb/app/buyCourse.html", dic);
                            }, true, null, "购  买");
                        }
                    }
                    break;
                case LessonState.locked:
                    if (GameUtils.VerifyLogin()) {
                        if (_dayInfo.classType == "GT") {
                            if (!_audioTemp || !_audioTemp.isPlaying) {
                                _audioTemp = SoundManager.Instance.PlaySound(SoundManager.Instance.lockedClipGt);
                            }
                            Public.Instance.ShowWindow("课程", $"前面的课程都学好才可以解锁哦！");
                        }
                        else {
                            if (!_audioTemp || !_audioTemp.isPlaying) {
                                _audioTemp = SoundManager.Instance.PlaySound(SoundManager.Instance.lockedClipZh);
                            }
                            Public.Instance.ShowWindow("课程", $"每天只解锁一节课哦！");
                        }
                    }
                    break;
                case LessonState.download:
                case LessonState.update:
                    // The download starts only after the network check reports success.
                    DownloadManager.CheckNet(success => {
                        if (success) {
                            DownLoad();
                        }
                    }, "课程");
                    break;
                default:
                    // Any value outside the handled LessonState members throws.
                    throw new ArgumentOutOfRangeException();
            }
        }

        /// <summary>
        /// 下载课程
        /// </summary>
        private void DownLoad() {
            // RefreshState is passed as the callback, so the item can re-evaluate its state
            // against the newly saved version.
            DownloadManager.Instance.DownloadLesson(_dayInfo, RefreshState);
        }

        /// <summary>
        /// 删除课程资源
        /// </summary>
        private void Delete() {
            // Nothing happens on a long press unless the lesson folder exists.
            if (Directory.Exists(DownloadManager.LessonPath + "/" + _classId)) {
                Public.Instance.ShowWindow("课程", $"请确认是否删除课程！", confirm => {
                    if (!confirm) return;
                    LessonPrefs.DeleteVersion(_classId);
                    DownloadManager.Instance.DeleteLesson(_classId);
                    // Once the version is removed, GetVersion returns -1, so refreshing the item
                    // puts it back in the download state.
                    RefreshDay(_dayInfo);
                }, true, null, "删  除");
            }
        }

        #endregion

        /// <summary>
        /// Built once and reused by every later EnterLesson call; only the fields assigned after
        /// its creation change from call to call.
        /// </summary>
        private static StartConfig _startConfig;

        private static void EnterLesson(AppClassInfoResponse.Day dayInfo, string classId, string chId = null,
            bool needCommon = true) {
            // EnterLesson returns without doing anything when CheckCommon reports true.
            if (MainController.Instance.CheckCommon()) {
                return;
            }

            SoundManager.Instance.StopBgm();
            SoundManager.Instance.StopAllSound();
            // The shared database singleton is pointed at the lesson being opened before it
            // starts.
            DBUtil.Instance.ClassId = classId;
            if (_startConfig == null) {
                _startConfig = new StartConfig {
                    isDebug = HttpUtils.Mode != 0,
                    isMX20 = false,
                    isFromU3d = true,
                    pathRoot = DownloadManager.LessonPath,
                    onReturn = () => { LoadingController.LoadAsync(SceneType.Main); },
                };
            }
            // The same others dictionary is reused, so every key is overwritten on each call.
            _startConfig.needCommon = needCommon;
            _startConfig.classId = classId;
            _startConfig.userId = UserPrefs.UserId;
            _startConfig.others["isEnglishMode"] = UserPrefs.IsEnglish ? "true" : "false";
            // The chapter id's text after its first two characters is parsed as an integer and
            // reduced by one; for example "ch03" gives "2". With no chapter id the value is empty.
            _startConfig.others["pyLevel"] = chId == null ? "" : (Convert.ToInt32(chId.Substring(2)) - 1).ToString();
            _startConfig.others["phone"] = UserPrefs.Phone;
            _startConfig.others["promptTime"] = UserPrefs.PromptTime + "";
            _startConfig.others["classInfo"] = LitJson.JsonMapper.ToJson(dayInfo);
            Starter.Start(_startConfig);
            // The screen orientation is changed only after Starter.Start has been called.
            Public.ChangeScreenOrientation(false);
        }
    }
}
