/*
 * Lets the user capture a region of a live camera feed and save it as the head image. Showing the
 * window runs OpenCamera. It asks for camera permission on Android and iOS, picks a front or back
 * device and a resolution no larger than 1920x1080, and plays that device into one reused
 * WebCamTexture. Update then rotates, flips and scales the RawCamera image every frame to match
 * the feed. OnChange reruns OpenCamera with the side toggled. OnSave freezes the feed, reads the
 * screen pixels under RawRegion, stores a 256x256 copy and hides the window, which also destroys
 * it.
 */
using System.Collections;
using System.IO;
using System.Text;
using DG.Tweening;
using UnityEngine;
using UnityEngine.UI;

namespace com.selsatix.train
{
    public class CameraWindow : WindowController
    {
        /// <summary>
        /// Created once by OpenCamera and reused for every device switch; it is destroyed only in
        /// OnDestroy.
        /// </summary>
        private WebCamTexture _webCamTexture;
        private RawImage _rawCamera, _rawRegion;
        private Button _btnSave, _btnChange;
        private static int _deviceIndex;
        private WebCamDevice _backCamDevice, _frontCamDevice;
        /// <summary>
        /// _isInitDevice makes the device scan run once, and _hasBack and _hasFront say which
        /// cached devices are valid. _isBack picks the side and starts false, so the front camera
        /// is tried first.
        /// </summary>
        private bool _isInitDevice, _hasBack, _hasFront, _isBack;

        public static CameraWindow Instance { get; private set; }

        private void Awake()
        {
            Instance = this;
            InitWindow(true);

            _rawCamera = transform.Find("Bottom/RawCamera").GetComponent<RawImage>();
            // Starts black; OpenCamera fades it to white only after permission is granted.
            _rawCamera.color = Color.black;
            _rawRegion = transform.Find("Bottom/RawRegion").GetComponent<RawImage>();

            var btnSave = transform.Find("Bottom/BtnSave").GetComponent<Button>();
            btnSave.onClick.AddListener(() => { StartCoroutine(OnSave()); });

            var btnChange = transform.Find("Bottom/BtnChange").GetComponent<Button>();
            btnChange.onClick.AddListener(() => { StartCoroutine(OnChange()); });
        }

        protected override void ShowAction()
        {
            base.ShowAction();
            StartCoroutine(OpenCamera());
        }

        protected override void HideAction()
        {
            base.HideAction();

            // Coroutines are stopped before the camera so a running OpenCamera cannot start
            // playback again after StopCamera. Destroying the window then runs OnDestroy.
            StopAllCoroutines();
            StopCamera();

            DestroyImmediate(gameObject);
        }

        private void RefreshDevice()
        {
            // Returns early on later calls. When no device exists the flag stays unset, so the
            // scan is retried on the next OpenCamera.
            if (_isInitDevice) return;

            var devices = WebCamTexture.devices;
            if (devices == null || devices.Length == 0) return;

            foreach (var device in devices)
            {
                var builder = new StringBuilder(string.Format("{0}\t{1}\t{2}\t{3}\t{4}",
                    device.name,
                    device.kind.ToString(),
                    device.depthCameraName,
                    device.isFrontFacing,
                    device.isAutoFocusPointSupported));

                foreach (var resolution in device.availableResolutions)
                {
                    builder.Append("\t" + resolution);
                }

                Debug.Log(builder.ToString());

                // The first front-facing device is kept. The first back camera is kept too, but
                // any later WideAngle back camera replaces it: with back devices [telephoto A,
                // wide B, wide C] the result is C.
                if (device.isFrontFacing)
                {
                    if (!_hasFront)
                    {
                        _frontCamDevice = device;
                        _hasFront = true;
                    }
                }
                else
                {
                    if (_hasBack)
                    {
                        if (device.kind == WebCamKind.WideAngle)
                        {
                            _backCamDevice = device;
                        }
                    }
                    else
                    {
                        _backCamDevice = device;
                        _hasBack = true;
                    }
                }
            }

            _isInitDevice = true;
        }

        private WebCamDevice GetDevice()
        {
            // If the wanted side has no camera, the other side is used and _isBack is flipped to
            // match, so Update's flip and the next toggle follow the device actually opened. With
            // no camera at all it returns the default device, which OpenCamera skips by its name
            // check.
            if (_isBack)
            {
                if (_hasBack)
                {
                    return _backCamDevice;
                }
                else if (_hasFront)
                {
                    _isBack = false;
                    return _frontCamDevice;
                }

                return default(WebCamDevice);
            }
            else
            {
                if (_hasFront)
                {
                    return _frontCamDevice;
                }
                else if (_hasBack)
                {
                    _isBack = true;
                    return _backCamDevice;
                }

                return default(WebCamDevice);
            }
        }

        private Resolution RightResolution(WebCamDevice device)
        {
            var resolutions = device.availableResolutions;
            // 由大到小
            System.Array.Sort(resolutions, delegate(Resolution a, Resolution b)
            {
                if (a.width > b.width)
                    return -1;
                if (a.width < b.width)
                    return 1;
                if (a.height > b.height)
                    return -1;
                if (a.height < b.height)
                    return 1;
                return 0;
            });

            // Takes the first entry that fits within 1920x1080, which is the largest such entry
            // after the sort: for [3840x2160, 1920x1080, 1280x720] it returns 1920x1080. If none
            // fits, or the list is empty, a 0x0 size is returned and used as the requested size.
            foreach (var resolution in resolutions)
            {
                if (resolution.width <= 1920 && resolution.height <= 1080)
                {
                    return resolution;
                }
            }

            return new Resolution { width = 0, height = 0 };
        }

        private IEnumerator OpenCamera(bool isChange = false)
        {
            // Input is blocked for the whole switch and restored at the end on every path; the
            // coroutine waits for the fade to black before going on.
            Public.Instance.Clickable = false;

            yield return _rawCamera.DOColor(Color.black, 0.1f).WaitForCompletion();

            // Only Android and iOS open a camera; on other platforms the method just restores
            // input.
            if (Application.platform == RuntimePlatform.Android ||
                Application.platform == RuntimePlatform.IPhonePlayer)
            {
                yield return Application.RequestUserAuthorization(UserAuthorization.WebCam);
                if (Application.HasUserAuthorization(UserAuthorization.WebCam))
                {
                    _rawCamera.DOColor(Color.white, 0.1f);

                    RefreshDevice();

                    // The current feed is stopped before the side toggles and the texture gets a
                    // new device name and requested size; Play then restarts it.
                    StopCamera();

                    if (isChange)
                    {
                        _isBack = !_isBack;
                    }

                    var device = GetDevice();

                    if (!device.name.IsEmpty())
                    {
                        var resolution = RightResolution(device);

                        Debug.Log("RightResolution:" + resolution);

                        // The texture is built with the first device found; later calls only
                        // retarget it, so _rawCamera keeps the same texture.
                        if (_webCamTexture == null)
                        {
                            _webCamTexture = new WebCamTexture(device.name, resolution.width, resolution.height);
                            _rawCamera.texture = _webCamTexture;
                        }
                        else
                        {
                            _webCamTexture.deviceName = device.name;
                            _webCamTexture.requestedWidth = resolution.width;
                            _webCamTexture.requestedHeight = resolution.height;
                        }

                        _webCamTexture.Play();
                    }
                }
                else
                {
                    Public.Instance.ShowWindow("头像", "请开启摄像机权限！", null, false, null, "确  定");
                }
            }

            Public.Instance.Clickable = true;
        }

        private void StopCamera()
        {
            if (_webCamTexture != null)
            {
                _webCamTexture.Stop();
            }
        }

        private IEnumerator OnSave()
        {
            Public.Instance.Clickable = false;
            SoundManager.Instance.PlayButton();

            // The feed is paused so the saved frame matches what is on screen. The read waits for
            // end of frame because ReadPixels copies from the rendered frame.
            if (_webCamTexture != null)
            {
                _webCamTexture.Pause();
            }

            yield return new WaitForEndOfFrame();

            Rect rect = _rawRegion.rectTransform.rect;
            // The region's local size is multiplied by its own scale and that of every ancestor,
            // canvas included, to get a size in screen pixels: a 400x400 region under a canvas
            // scaled 2 reads 800x800 pixels. Its world position is then used as the center of the
            // read.
            for (Transform f = _rawRegion.transform; f != null; f = f.parent)
            {
                rect.size *= f.localScale;
            }

            rect.center = _rawRegion.rectTransform.position;
            var tex = new Texture2D((int)rect.width, (int)rect.height, TextureFormat.RGB24, false);
            tex.ReadPixels(rect, 0, 0);
            tex.Apply();

            // The capture is resized to 256x256 and the full-size texture is destroyed at once.
            // The scaled texture is passed to UserDataWindow and written as PNG to
            // UserDataWindow.HeadPngPath before the window hides.
            var texture2D = GameUtils.ScaleTexture(tex, 256, 256);
            DestroyImmediate(tex);

            // 刷新头像
            UserDataWindow.Instance.RefreshHead(texture2D);

            // 保存为本地图片
            var pngBytes = texture2D.EncodeToPNG();
            File.WriteAllBytes(UserDataWindow.HeadPngPath, pngBytes);

            Public.Instance.Clickable = true;

            ShowOrHide(false, true);
        }

        private IEnumerator OnChange()
        {
            SoundManager.Instance.PlayButton();
            yield return OpenCamera(true);
        }

        private void Update()
        {
            if (_webCamTexture == null || !_webCamTexture.isPlaying) return;

            // The image is turned back by the reported angle, plus 180 degrees when the feed is
            // vertically mirrored: angle 90 gives -90 unmirrored and 90 mirrored.
            int rotationAngle = -_webCamTexture.videoRotationAngle;
            bool verticallyMirrored = _webCamTexture.videoVerticallyMirrored;
            if (verticallyMirrored)
            {
                rotationAngle += 180;
            }

            _rawCamera.rectTransform.localEulerAngles = new Vector3(0.0f, 0.0f, rotationAngle);
            _rawCamera.rectTransform.sizeDelta = new Vector2(_webCamTexture.width, _webCamTexture.height);
            // uvRect flips the image horizontally when mirrored (x 1, width -1) and vertically for
            // the front camera (y 1, height -1).
            _rawCamera.uvRect = new Rect((verticallyMirrored ? 1 : 0), (_isBack ? 0 : 1), (verticallyMirrored ? -1 : 1), (_isBack ? 1 : -1));

            Rect parentRect = _rawRegion.rectTransform.ParentRect().rect;
            // The image keeps the feed's pixel size and is scaled evenly to fit inside RawRegion's
            // parent, with width and height swapped when the angle is not a multiple of 180. For a
            // 1080x1080 parent, a 1920x1080 feed and angle -90: scaleX 1080/1080 = 1, scaleY
            // 1080/1920 = 0.5625, so the scale is 0.5625.
            float scaleX = parentRect.width / ((rotationAngle % 180 == 0) ? _webCamTexture.width : _webCamTexture.height);
            float scaleY = parentRect.height / ((rotationAngle % 180 == 0) ? _webCamTexture.height : _webCamTexture.width);
            _rawCamera.rectTransform.localScale = Vector3.one * Mathf.Min(scaleX, scaleY);
        }

        private void OnDestroy()
        {
            // Releases the camera texture and clears the singleton so Instance never points at a
            // destroyed window.
            Destroy(_webCamTexture);
            _webCamTexture = null;
            Instance = null;
        }
    }
}
