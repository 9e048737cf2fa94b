/*
 * Start-up screen logic. Awake fixes frame pacing and keyboard input, sets the HTTP mode from the
 * native side, reads DBUtil.Instance and fits the splash image to the platform. Start runs
 * LoadAsync, which launches up to three network requests at once, extracts bundled lesson archives
 * when the build changed, starts loading the Main or Login scene with activation held, and
 * activates it only after the requests, the extraction and a one-second pause are done.
 */
using System;
using System.Collections;
using System.IO;
using com.selsatix.phonics.DataBase;
using com.selsatix.starter;
using UnityEngine;
using UnityEngine.SceneManagement;
using UnityEngine.UI;


namespace com.selsatix.train
{
    public class AppEntry : MonoBehaviour
    {
        private const string FirstLesson = "l00ne001";

        void Awake()
        {
            UnityEngine.Analytics.PerformanceReporting.enabled = false;
            QualitySettings.vSyncCount = 1;
            Application.targetFrameRate = 60;
            TouchScreenKeyboard.hideInput = true;

            HttpUtils.SetModeByNative();
            var dbUtil = DBUtil.Instance;

            // GameObject.Find returns null when Canvas/ImgSplash is missing, and GetComponent then
            // throws; platforms other than Android and iPhone keep the scene's aspect mode.
            var imgSplash = GameObject.Find("Canvas/ImgSplash").GetComponent<AspectRatioFitter>();
            if (Application.platform == RuntimePlatform.Android)
            {
                imgSplash.aspectMode = AspectRatioFitter.AspectMode.EnvelopeParent;
                GameUtils.ChangeScreenOrientation(true);
            }
            else if (Application.platform == RuntimePlatform.IPhonePlayer)
            {
                imgSplash.aspectMode = AspectRatioFitter.AspectMode.FitInParent;
            }
        }

        void Start()
        {
            StartCoroutine(LoadAsync());
        }

        private IEnumerator LoadAsync()
        {
            // The first launch with this flag unset clears any stored user and sets the flag, so
            // later launches keep their login.
            if (!UserPrefs.HasForceLogin)
            {
                UserPrefs.DeleteUser();
                UserPrefs.HasForceLogin = true;
            }
            // Each request starts when its method is called and is only awaited further down, so
            // they overlap with each other and with the extraction; a null Coroutine marks a
            // skipped step, and yielding null only waits one frame.
            Coroutine addDeviceCode = null;
            if (Application.platform == RuntimePlatform.IPhonePlayer || Application.platform == RuntimePlatform.Android)
            {
                // The flag is set only on a response without error, so a failed call is tried
                // again on the next launch.
                if (!UserPrefs.HasAddDeviceCode) addDeviceCode = HttpUtils.AddDeviceCode(this, (err, response) =>
                {
                    if (response == null || !Externs.IsEmpty(err)) return;
                    UserPrefs.HasAddDeviceCode = true;
                });
            }

            Coroutine showStatus = null;
            if (Application.platform != RuntimePlatform.Android)
            {
                // Visitors and the one fixed phone number skip the server check and count as
                // verified, while Android is always unverified.
                if (UserPrefs.IsVisitor || (UserPrefs.HasUser() && UserPrefs.Phone.Equals("13000000000")))
                {
                    UserPrefs.IsAppVerify = true;
                }
                else
                {
                    showStatus = HttpUtils.CheckModelForApp(this, (err, response) =>
                    {
                        // On a missing response or an error IsAppVerify is left as it was.
                        if (response == null)
                        {
                            Debug.LogError("网络异常:" + err);
                            return;
                        }
                        if (!Externs.IsEmpty(err))
                        {
                            Debug.LogError(err);
                            return;
                        }
                        UserPrefs.IsAppVerify = response.info.status;
                    });
                }
            }
            else
            {
                UserPrefs.IsAppVerify = false;
            }

            Coroutine getDictionaryById = null;
            // Only fetched when no user is stored; a dicValue that does not parse as an integer
            // leaves CheckType unchanged.
            if (!UserPrefs.HasUser())
                getDictionaryById = HttpUtils.GetDictionaryById(this, 130002, (err, response) =>
                {
                    if (response == null)
                    {
                        Debug.LogError("网络异常:" + err);
                        return;
                    }
                    if (!Externs.IsEmpty(err))
                    {
                        Debug.LogError(err);
                        return;
                    }

                    int check;
                    if (int.TryParse(response.info.dicValue, out check)) UserPrefs.CheckType = check;
                });

            // Created here but yielded last, so the one-second pause starts only after all three
            // requests are done.
            WaitForSeconds splashInterval = new WaitForSeconds(1f);
            // Extraction finishes before the scene load is even started.
            yield return UnZip();
            // A stored user or a visitor goes to Main, anyone else to Login; HasUser is read after
            // the forced logout above.
            var scene = SceneManager.LoadSceneAsync((UserPrefs.HasUser()
                ? SceneType.Main
                : UserPrefs.IsVisitor
                    ? SceneType.Main
                    : SceneType.Login).ToString());
            // The scene loads in the background but stays inactive until every wait below has
            // passed.
            scene.allowSceneActivation = false;
            yield return addDeviceCode;
            yield return showStatus;
            yield return getDictionaryById;
            yield return splashInterval;
            scene.allowSceneActivation = true;
            yield return scene;
        }

        /// <summary>
        /// Skips everything when the saved build GUID equals Application.buildGUID, so bundled
        /// archives are extracted once per build; BuildGuid is saved only when every archive
        /// succeeded, so any failure repeats the whole pass on the next launch.
        /// </summary>
        private static IEnumerator UnZip()
        {
            var buildGuid = UserPrefs.BuildGuid;
            var currentGuid = Application.buildGUID;

            if (!Externs.IsEmpty(buildGuid) && buildGuid == currentGuid) yield break;

            var zipDir = Application.streamingAssetsPath + "/lessons";
            // Without a lessons folder the method ends before saving BuildGuid, so this check runs
            // again next launch.
            if (!Directory.Exists(zipDir)) yield break;

            var files = Directory.GetFiles(zipDir);
            var unzipped = true;
            foreach (var file in files)
            {
                // Only common_v and first-lesson archives are handled; other zip files are
                // ignored.
                if (file.EndsWith(".zip"))
                {
                    var fileName = Path.GetFileNameWithoutExtension(file);
                    if (fileName.StartsWith("common_v"))
                    {
                        // common_v is 8 characters, so common_v12 gives version 12; a suffix that
                        // is not an integer makes int.Parse throw.
                        var commonVersion = int.Parse(fileName.Remove(0, 8));
                        yield return UnzipFile(file, Application.persistentDataPath + "/lessons/common",
                            err =>
                            {
                                if (err != null)
                                {
                                    Debug.LogError(err);
                                    unzipped = false;
                                    return;
                                }
                                // The version is stored only after that archive extracted without
                                // error.
                                LessonPrefs.SetVersion("common", "", commonVersion);
                            });
                    }
                    else if (fileName.StartsWith(FirstLesson + "_v"))
                    {
                        // FirstLesson plus _v is 10 characters, so l00ne001_v5 gives version 5.
                        var lessonVersion = int.Parse(fileName.Remove(0, 10));
                        yield return UnzipFile(file, Application.persistentDataPath + "/lessons/" + FirstLesson,
                            err =>
                            {
                                if (err != null)
                                {
                                    Debug.LogError(err);
                                    unzipped = false;
                                    return;
                                }
                                LessonPrefs.SetVersion(FirstLesson, "", lessonVersion);
                            });
                    }
                }
            }

            if (unzipped) UserPrefs.BuildGuid = currentGuid;
        }

        private static IEnumerator UnzipFile(string srcFile, string dstDir, Action<string> callback)
        {
            if (HttpUtils.Mode != 0)
                Debug.Log("解压：" + srcFile);

            // The destination is deleted and recreated first, so files of an older version cannot
            // remain beside the new ones.
            if (Directory.Exists(dstDir))
                Directory.Delete(dstDir, true);
            Directory.CreateDirectory(dstDir);

            string err = null;
            // The extraction is handed to ThreadUtil.WaitForJob and the coroutine waits for it;
            // err stays null unless the error callback sets it.
            yield return ThreadUtil.WaitForJob(() => { FileTools.UnzipFile(srcFile, dstDir, null); },
                error => { err = error; });
            // The callback is optional.
            callback?.Invoke(err);
        }
    }
}
