/*
 * Edits the current user's nickname, sex, birthday and head image, then saves them to the server
 * and to UserPrefs. Awake picks the mode: when a LoginController exists, the window has no back
 * control and a successful save loads the Main scene; otherwise it refreshes MainController and
 * slides away. Each showing reloads the fields from UserPrefs and drops any leftover photo file.
 * Confirm runs in order: UploadHeadThumb passes its URL to UpdateUserInfo, and a failure at either
 * stage shows a message and stops the chain.
 */
using System;
using System.Collections;
using System.IO;
using UnityEngine;
using UnityEngine.UI;

namespace com.selsatix.train
{
    public class UserDataWindow : WindowController
    {
        public GameObject cameraWindowPrefab;

        private Button _btnHead;
        private Image _imgCamera;
        private RawImage _rawHead;
        private InputField _ifNick;
        private Toggle _tggInfoMale;
        private Toggle _tggInfoFemale;
        private Button _btnBirth;
        private Text _txtBirth;

        /// <summary>
        /// The birthday being edited, in the same form as UserInfo.birthday; it reaches the profile
        /// only through a successful confirm.
        /// </summary>
        private long _tempBirth;
        /// <summary>
        /// True only while the shown head came from the camera, which is what makes confirm upload
        /// the temporary photo.
        /// </summary>
        private bool _needUploadHead;

        public static UserDataWindow Instance { get; private set; }

        public static string HeadPngPath
        {
            // The temporary photo file that UploadHeadThumb sends; ShowAction and a successful
            // save delete it.
            get { return DownloadManager.TempPath + "/tempHead.png"; }
        }

        private void Awake()
        {
            Instance = this;
            // Checked once here, so the window keeps the mode it was created in.
            var isFromLogin = LoginController.Instance != null;

            InitWindow(!isFromLogin);
            var imgBlank = transform.Find("Scroll View/Viewport/Content/ImgBlank");
            _btnHead = imgBlank.Find("BtnHead").GetComponent<Button>();
            _imgCamera = _btnHead.transform.Find("MaskHead/ImgCamera").GetComponent<Image>();
            _rawHead = _btnHead.transform.Find("MaskHead/RawHead").GetComponent<RawImage>();
            _btnHead.onClick.AddListener(() => StartCoroutine(OnHead()));
            _ifNick = imgBlank.Find("IfNick").GetComponent<InputField>();
            _ifNick.LimitEmoji();
            _ifNick.LimitSymbol();
            _tggInfoMale = imgBlank.Find("ToggleGroup/ToggleMale").GetComponent<Toggle>();
            _tggInfoMale.onValueChanged.AddListener(OnSexChanged);
            _tggInfoFemale = imgBlank.Find("ToggleGroup/ToggleFemale").GetComponent<Toggle>();
            _tggInfoFemale.onValueChanged.AddListener(OnSexChanged);
            _btnBirth = imgBlank.Find("BtnBirth").GetComponent<Button>();
            _btnBirth.onClick.AddListener(OnBirth);
            _txtBirth = _btnBirth.transform.Find("TxtBirth").GetComponent<Text>();

            // 确认修改
            var btnConfirm = RectTransform.Find("Scroll View/Viewport/Content/BtnConfirm").GetComponent<Button>();
            btnConfirm.onClick.AddListener(() =>
            {
                SoundManager.Instance.PlayButton();
                // The callbacks run only on success, so an upload or update failure leaves the
                // window open with the edits intact.
                UploadHeadThumb((headThumb) =>
                {
                    UpdateUserInfo(headThumb, () =>
                    {
                        if (isFromLogin)
                        {
                            LoadingController.LoadAsync(SceneType.Main);
                        }
                        else
                        {
                            MainController.Instance.RefreshUser();
                            ShowOrHide(false);
                        }
                    });
                });
            });

            // On iPhone the sex and birthday controls are hidden, but their loaded values are
            // still sent on confirm.
            if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                imgBlank.Find("TxtSex").gameObject.SetActive(false);
                imgBlank.Find("ToggleGroup").gameObject.SetActive(false);
                imgBlank.Find("TxtBirth").gameObject.SetActive(false);
                imgBlank.Find("BtnBirth").gameObject.SetActive(false);
            }
        }

        protected override void ShowAction()
        {
            base.ShowAction();

            var userInfo = UserPrefs.UserInfo;
            _ifNick.text = userInfo.alias;
            // Any nonzero sex selects the male toggle and 0 selects female; on save, male is
            // stored as 1, so a stored 2 is saved back as 1.
            _tggInfoMale.isOn = userInfo.sex != 0;
            _tggInfoFemale.isOn = userInfo.sex == 0;
            _tempBirth = userInfo.birthday;
            // _tempBirth is passed by ref, so it holds whatever value CalcBirthday leaves in it.
            var date = Public.Instance.CalcBirthday(ref _tempBirth);
            _txtBirth.text = string.Format("{0}年  {1}月  {2}日", date.Year, date.Month, date.Day);

            // A photo left from an earlier unsaved showing is removed, and RefreshHead(null) below
            // clears the upload flag. Confirm therefore keeps the stored head unless a new photo
            // is taken.
            if (File.Exists(HeadPngPath))
            {
                File.Delete(HeadPngPath);
            }
            RefreshHead(null);
        }

        public void RefreshHead(Texture cameraTexture)
        {
            // Cleared first so the previous texture is not left in place when the stored thumbnail
            // is loaded.
            _rawHead.texture = null;

            if (cameraTexture == null)
            {
                _needUploadHead = false;
                // With no stored thumbnail, the camera icon is shown instead of an image.
                if (UserPrefs.UserInfo.headThumb.IsEmpty())
                {
                    _imgCamera.gameObject.SetActive(true);
                    _rawHead.gameObject.SetActive(false);
                }
                else
                {
                    _imgCamera.gameObject.SetActive(false);
                    _rawHead.gameObject.SetActive(true);
                    DownloadManager.Instance.ShowRawImage(_rawHead, UserPrefs.UserInfo.headThumb, null, false);
                }
            }
            else
            {
                _needUploadHead = true;
                _imgCamera.gameObject.SetActive(false);
                _rawHead.gameObject.SetActive(true);
                _rawHead.texture = cameraTexture;
            }
        }

        private IEnumerator OnHead()
        {
            SoundManager.Instance.PlayButton();

            // Outside Android and iPhone, the tap only plays the sound.
            if (Application.platform != RuntimePlatform.Android && Application.platform != RuntimePlatform.IPhonePlayer)
            {
                yield break;
            }

            if (CameraWindow.Instance == null)
            {
                Instantiate(cameraWindowPrefab, GameObject.Find("Canvas").transform);
            }

            CameraWindow.Instance.ShowOrHide(true);
        }

        private void OnBirth()
        {
            SoundManager.Instance.PlayButton();
            Public.Instance.ShowDatePicker(_tempBirth, OnBirthResult);
        }

        private void OnBirthResult(long timeSince1970)
        {
            // -1 leaves the current value and label unchanged.
            if (timeSince1970 == -1) { return; }
            _tempBirth = timeSince1970;
            var date = Public.Instance.CalcBirthday(ref _tempBirth);
            _txtBirth.text = string.Format("{0}年  {1}月  {2}日", date.Year, date.Month, date.Day);
        }

        private void OnSexChanged(bool isOn)
        {
            // Only the toggle that turned on counts. The sound plays when the choice differs from
            // the saved sex; for example, saved 1 and picking female gives 0 ≠ 1.
            if (!isOn) { return; }

            if ((_tggInfoMale.isOn ? 1 : 0) != UserPrefs.UserInfo.sex)
            {
                SoundManager.Instance.PlayButton();
            }
        }

        private void UploadHeadThumb(Action<string> onFinish)
        {
            // Uploads only when a camera photo was set and its file exists; otherwise the stored
            // thumbnail URL is passed on unchanged.
            if (_needUploadHead && File.Exists(HeadPngPath))
            {
                HttpUtils.UploadFile(this, HeadPngPath, (err, response) =>
                {
                    // A null response is treated as a network failure, and onFinish is not called.
                    if (response == null)
                    {
                        Public.Instance.ShowNetworkWindow(null);
                        return;
                    }

                    if (!err.IsEmpty())
                    {
                        Public.Instance.ShowWindow("宝宝资料", "无法上传头像：" + err, null, false, null, "确  定");
                        return;
                    }
                    onFinish?.Invoke(response.url);
                }, true, "上传头像中, 请稍后...");
            }
            else
            {
                onFinish?.Invoke(UserPrefs.UserInfo.headThumb);
            }
        }

        private void UpdateUserInfo(string headThumb, Action onFinish)
        {
            var nick = _ifNick.text;
            // An empty nickname is sent and saved as a fixed default.
            nick = nick.IsEmpty() ? "麦麦" : nick;
            var birth = _tempBirth;
            // Values are read from the controls at confirm time, not from UserPrefs.
            var sex = _tggInfoMale.isOn ? 1 : 0;
            HttpUtils.UpdateUserData(this, nick, birth, sex, headThumb, (err, response) =>
            {
                if (response == null)
                {
                    Public.Instance.ShowNetworkWindow(null);
                    return;
                }

                if (!err.IsEmpty())
                {
                    Public.Instance.ShowWindow("宝宝资料", "修改宝宝资料失败：" + err, null, false, null, "确  定");
                    return;
                }
                // The local profile changes only after the server accepts the update, and is then
                // assigned back to UserPrefs.UserInfo as a whole.
                var userInfo = UserPrefs.UserInfo;
                userInfo.alias = nick;
                userInfo.birthday = birth;
                userInfo.sex = sex;
                userInfo.headThumb = headThumb;
                UserPrefs.UserInfo = userInfo;
                // The photo is deleted only once the profile naming it is saved, so after a failed
                // update the next confirm uploads it again.
                File.Delete(HeadPngPath);
                onFinish?.Invoke();
            });
        }

        private void OnDestroy()
        {
            Instance = null;
        }
    }
}
