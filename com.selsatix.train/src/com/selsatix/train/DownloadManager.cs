/*
 * Downloads, caches and unpacks content for the app and drives wait and retry dialogs around it.
 * Images are fetched into a RawImage and saved under DownloadPath, so later requests load them
 * from disk. Textures created on the way are kept in a list so ClearTexture or OnDestroy can
 * destroy them. Shared resources, lessons and the client package go through the static Download
 * coroutine into TempPath. Zips then go through UnZip into LessonPath, and version records are
 * written only after extraction succeeds. Awake must run first, since it sets the static paths the
 * rest reads.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using com.selsatix.starter;
using UnityEngine;
using UnityEngine.Networking;
using UnityEngine.UI;

namespace com.selsatix.train
{
    /// <summary>
    /// Singleton that survives scene loads; a second instance destroys its own GameObject in Awake.
    /// </summary>
    public class DownloadManager : MonoBehaviour
    {
        /// <summary>
        /// Every texture loaded by DownLoadImage, held so its memory can be released with
        /// DestroyImmediate.
        /// </summary>
        private List<Texture2D> _textures = new List<Texture2D>();
        public static DownloadManager Instance { get; private set; }
        public static string DownloadPath;
        public static string TempPath;
        public static string LessonPath;

        #region 生命周期

        private void Awake()
        {
            // Only the first instance sets Instance and the paths; later ones are removed at once.
            if (Instance != null)
            {
                DestroyImmediate(gameObject);
                return;
            }

            DontDestroyOnLoad(gameObject);
            Instance = this;
            DownloadPath = Application.persistentDataPath + "/download";
            TempPath = Application.temporaryCachePath;
            LessonPath = Application.persistentDataPath + "/lessons";

            // A plain file at the directory path would make CreateDirectory fail, so it is deleted
            // first; the same is done for LessonPath below.
            if (File.Exists(DownloadPath))
            {
                File.Delete(DownloadPath);
            }

            if (!Directory.Exists(DownloadPath))
            {
                Directory.CreateDirectory(DownloadPath);
            }

            if (File.Exists(LessonPath))
            {
                File.Delete(LessonPath);
            }

            if (!Directory.Exists(LessonPath))
            {
                Directory.CreateDirectory(LessonPath);
            }
        }

        /// <summary>
        /// Destroys all tracked textures, so any RawImage still showing one loses its image; the
        /// list is emptied so they are not destroyed twice.
        /// </summary>
        public void ClearTexture()
        {
            foreach (var texture2D in _textures)
            {
                DestroyImmediate(texture2D);
            }

            _textures.Clear();
        }

        private void OnDestroy()
        {
            if (Instance == this)
            {
                Instance = null;
            }
            ClearTexture();
            _textures = null;
        }

        #endregion

        #region 下载图片

        /// <summary>
        /// Shows an image by URL, preferring the cached copy. The cache name is the last '/'
        /// segment, so an address ending in /img/cat.png maps to DownloadPath/cat.png. An empty URL
        /// reports false at once. A cached file with a texture already on the RawImage reports true
        /// without loading, unless isForce is set.
        /// </summary>
        public void ShowRawImage(RawImage rawImage, string imgUrl, Action<bool> callBack = null, bool isForce = false, bool updateSize = false)
        {
            if (imgUrl.IsEmpty())
            {
                callBack?.Invoke(false);
                return;
            }

            //名字
            var fileName = imgUrl.Split('/').Last();

            //是否下载过了
            var isDownloaded = File.Exists(DownloadPath + "/" + fileName);

            if (isDownloaded && rawImage.texture && !isForce)
            {
                callBack?.Invoke(true);
                return;
            }

            StartCoroutine(DownLoadImage(rawImage, isDownloaded ? "file://" + DownloadPath + "/" + fileName : imgUrl, callBack, updateSize));
        }



        /// <summary>
        /// Loads a texture with a ten-second timeout, assigns it and optionally resizes the
        /// RawImage to the texture's native size. For http addresses it then encodes the texture
        /// and writes it to DownloadPath. The callback gets false on network, HTTP or other request
        /// errors, or when no texture came back.
        /// </summary>
        public IEnumerator DownLoadImage(RawImage rawImage, string imgUrl, Action<bool> callBack, bool updateSize = false)
        {
            var req = UnityWebRequestTexture.GetTexture(imgUrl);
            req.timeout = 10;
            yield return req.SendWebRequest();

            if (req.isNetworkError || req.isHttpError)
            {
                callBack?.Invoke(false);
            }
            else if (!req.error.IsEmpty())
            {
                callBack?.Invoke(false);
            }
            else if (req.downloadHandler is DownloadHandlerTexture texture && texture.texture)
            {
                var fileName = imgUrl.Split('/').Last();
                _textures.Add(texture.texture);

                if (rawImage)
                {
                    rawImage.texture = texture.texture;
                    if (updateSize) rawImage.SetNativeSize();
                }

                if (imgUrl.StartsWith("http"))
                {
                    byte[] bytes;

                    // The extension check is case-insensitive; anything not ending in jpg, jpeg
                    // included, is stored as PNG bytes.
                    if (imgUrl.ToLower().EndsWith("png"))
                    {
                        bytes = texture.texture.EncodeToPNG();
                    }
                    else if (imgUrl.ToLower().EndsWith("jpg"))
                    {
                        bytes = texture.texture.EncodeToJPG();
                    }
                    else
                    {
                        bytes = texture.texture.EncodeToPNG();
                    }

                    // The write is handed to ThreadUtil.WaitForJob and the callback runs only
                    // after this wait; the job's error result is ignored.
                    yield return ThreadUtil.WaitForJob(() => { File.WriteAllBytes(DownloadPath + "/" + fileName, bytes); }, _ => { });
                }

                callBack?.Invoke(true);
            }
            else
            {
                callBack?.Invoke(false);
            }

            req.Dispose();
        }

        #endregion

        #region 下载公共资源

        /// <summary>
        /// Downloads the shared resource zip to TempPath/common.zip, showing percent progress, then
        /// hands off to UnzipCommon. On failure the wait is hidden and a retry dialog calls
        /// DownloadCommon again from the start.
        /// </summary>
        public Coroutine DownloadCommon(AppClassInfoResponse.Common info)
        {
            Public.Instance.ShowWait("正在下载公共资源，请稍后...");
            var filePath = TempPath + "/common.zip";
            return StartCoroutine(Download(info.resUrl, filePath, (err, _) =>
            {
                if (err != null)
                {
                    Public.Instance.HideWait();
                    Public.Instance.ShowWindow("公共资源", "下载公共资源失败，请重试。", success =>
                    {
                        if (success) DownloadCommon(info);
                    }, true, null, "重  试");
                }
                else UnzipCommon(filePath, info);
            }, operation => { StartCoroutine(UpdateCommonProgress(operation)); }));
        }

        /// <summary>
        /// Extracts into LessonPath/common, the zip name without its extension. Because UnZip
        /// deletes the zip either way, a retry after failed extraction starts with a new download.
        /// </summary>
        private Coroutine UnzipCommon(string filePath, AppClassInfoResponse.Common info)
        {
            Public.Instance.ShowWait("正在解压公共资源，请稍后...");
            var fileName = Path.GetFileNameWithoutExtension(filePath);
            var dst = LessonPath + "/" + fileName;
            return StartCoroutine(UnZip(filePath, dst, err =>
            {
                Public.Instance.HideWait();
                if (err != null)
                {
                    Public.Instance.ShowWindow("公共资源", "解压公共资源失败，请重试。", success =>
                    {
                        if (success) DownloadCommon(info);
                    }, true, null, "重  试");
                }
                else
                {
                    // On success the version is stored under the key common and
                    // CommonInfo.isUpdate is cleared; CommonInfo is read, changed and assigned
                    // back so its setter receives the change.
                    LessonPrefs.SetVersion("common", info.pkgName, info.classVersion);
                    var commonInfo = LessonPrefs.CommonInfo;
                    commonInfo.isUpdate = 0;
                    LessonPrefs.CommonInfo = commonInfo;
                }
            }));
        }

        /// <summary>
        /// Polls the request each frame until it is done; progress 0.456 shows as 46% through the
        /// F0 format.
        /// </summary>
        private static IEnumerator UpdateCommonProgress(AsyncOperation operation)
        {
            while (!operation.isDone)
            {
                Public.Instance.ShowWait($"正在下载公共资源 {operation.progress * 100:F0}%，请稍后...");
                yield return null;
            }
        }

        #endregion

        #region 下载课程

        /// <summary>
        /// Lesson zips are named after the lower-cased clzId, and that name is also the extraction
        /// folder and the version key. onSuccess runs only after extraction and the version record.
        /// </summary>
        public Coroutine DownloadLesson(AppClassInfoResponse.Day info, Action onSuccess)
        {
            Public.Instance.ShowWait("正在下载课程，请稍后...");
            var filePath = TempPath + "/" + info.clzId.ToLower() + ".zip";
            // If the zip path resolves outside TempPath, for example because clzId contains ..,
            // the URL becomes null. Download then fails with its bad-address message, which leads
            // to the retry dialog.
            var url = IsInsideFolder(filePath, TempPath) ? info.resUrl : null;
            return StartCoroutine(Download(url, filePath, (err, _) =>
            {
                if (err != null)
                {
                    Public.Instance.HideWait();
                    Public.Instance.ShowWindow("课程", "下载课程失败，请重试。", success =>
                    {
                        if (success) DownloadLesson(info, onSuccess);
                    }, true, null, "重  试");
                }
                else UnzipLesson(filePath, info, onSuccess);
            }, operation => { StartCoroutine(UpdateLessonProgress(operation)); }));
        }
        
        private Coroutine UnzipLesson(string filePath, AppClassInfoResponse.Day info, Action onSuccess)
        {
            Public.Instance.ShowWait("正在解压课程，请稍后...");
            var fileName = Path.GetFileNameWithoutExtension(filePath);
            var dst = LessonPath + "/" + fileName;
            return StartCoroutine(UnZip(filePath, dst, err =>
            {
                Public.Instance.HideWait();
                if (err != null)
                {
                    Public.Instance.ShowWindow("课程", "解压课程失败，请重试。", success =>
                    {
                        if (success) DownloadLesson(info, onSuccess);
                    }, true, null, "重  试");
                }
                else
                {
                    LessonPrefs.SetVersion(info.clzId.ToLower(), info.pkgName, info.classVersion);
                    onSuccess?.Invoke();
                }
            }));
        }

        private static IEnumerator UpdateLessonProgress(AsyncOperation operation)
        {
            while (!operation.isDone)
            {
                Public.Instance.ShowWait($"正在下载课程 {operation.progress * 100:F0}%，请稍后...");
                yield return null;
            }
        }

        /// <summary>
        /// Removes a lesson folder recursively; Directory.Delete throws if it does not exist.
        /// DownloadLesson creates these folders from the lower-cased clzId.
        /// </summary>
        public void DeleteLesson(string classId)
        {
            Directory.Delete(LessonPath + "/" + classId, true);
        }

        #endregion

        #region 下载客户端

        /// <summary>
        /// Downloads the client package to TempPath plus the server-given downloadUrl and passes
        /// that local path to onSuccess. The same inside-TempPath check as for lessons turns an
        /// escaping path into a failed download.
        /// </summary>
        public Coroutine DownloadApk(CheckVersionResponse.Info info, Action<string> onSuccess)
        {
            Public.Instance.ShowWait("正在下载客户端，请稍后...");
            var path = TempPath + "/" + info.downloadUrl;
            var url = IsInsideFolder(path, TempPath) ? info.fullUrl : null;
            return StartCoroutine(Download(url, path, (err, _) =>
            {
                if (err != null)
                {
                    Public.Instance.HideWait();
                    Public.Instance.ShowWindow("客户端", "下载客户端失败，请重试。", success =>
                    {
                        if (success) DownloadApk(info, onSuccess);
                    }, true, null, "重  试");
                }
                else onSuccess?.Invoke(path);
            }, operation => { StartCoroutine(UpdateApkProgress(operation)); }));
        }

        private static IEnumerator UpdateApkProgress(AsyncOperation operation)
        {
            while (!operation.isDone)
            {
                Public.Instance.ShowWait($"正在下载客户端 {operation.progress * 100:F0}%，请稍后...");
                yield return null;
            }
        }

        #endregion

        #region 静态方法

        /// <summary>
        /// Compares full paths after giving the folder exactly one trailing separator, so a sibling
        /// like TempPath plus Other is not taken as inside. The comparison is ordinal and therefore
        /// case-sensitive.
        /// </summary>
        private static bool IsInsideFolder(string path, string folder)
        {
            var root = Path.GetFullPath(folder).TrimEnd(Path.DirectorySeparatorChar, Path.AltDirectorySeparatorChar) + Path.DirectorySeparatorChar;
            return Path.GetFullPath(path).StartsWith(root, StringComparison.Ordinal);
        }

        /// <summary>
        /// Asks for confirmation only on a mobile data connection; on Wi-Fi or with no network the
        /// callback gets true immediately.
        /// </summary>
        public static void CheckNet(Action<bool> onConfirm, string title = "下载")
        {
            if (Application.internetReachability == NetworkReachability.ReachableViaCarrierDataNetwork)
            {
                Public.Instance.ShowWindow(title, "当前WI-FI未连接，继续下载将使用数据流量。\r\n\r\n是否继续？", confirm =>  onConfirm?.Invoke(confirm), true, null,"继  续");
            }
            else
            {
                onConfirm?.Invoke(true);
            }
        }

        /// <summary>
        /// Streams a GET response straight to filePath and calls back with an error text or null,
        /// plus filePath. An empty URL fails without sending a request.
        /// </summary>
        public static IEnumerator Download(string url, string filePath, Action<string, string> callback,
            Action<UnityWebRequestAsyncOperation> onDownload)
        {
            if (url.IsEmpty())
            {
                callback?.Invoke("下载地址有误！", filePath);
                yield break;
            }

            // Any earlier file is removed first; removeFileOnAbort also drops a partial file if
            // the request is aborted.
            if (File.Exists(filePath))
            {
                File.Delete(filePath);
            }

            var downloadHandlerFile = new DownloadHandlerFile(filePath) {removeFileOnAbort = true};

            var req = new UnityWebRequest(url, UnityWebRequest.kHttpVerbGET, downloadHandlerFile, null);
            var operation = req.SendWebRequest();
            // The operation is handed out before waiting so progress coroutines can poll it while
            // the download runs.
            onDownload?.Invoke(operation);
            yield return operation;
            // The error text depends on reachability at completion: no network gives the
            // not-connected message, anything else the weak-signal one.
            var err = Application.internetReachability == NetworkReachability.NotReachable
                ? "网络还没有连接哦~ 请在设置里打开网络"
                : "网络信号太弱了~";

            callback?.Invoke(req.isHttpError || req.isNetworkError ? err : null, filePath);

            req.Dispose();
        }

        /// <summary>
        /// Replaces dstPath with the zip's contents. A missing zip fails at once, and an existing
        /// folder is deleted and recreated. Extraction is then awaited through
        /// ThreadUtil.WaitForJob, and the error it reports, or null, goes to the callback.
        /// </summary>
        public static IEnumerator UnZip(string filePath, string dstPath, Action<string> callback)
        {
            if (!File.Exists(filePath))
            {
                callback?.Invoke("文件不存在");
                yield break;
            }

            if (Directory.Exists(dstPath))
            {
                Directory.Delete(dstPath, true);
            }

            Directory.CreateDirectory(dstPath);

            string error = null;
            yield return ThreadUtil.WaitForJob(() => { FileTools.UnzipFile(filePath, dstPath, null); }, err => { error = err; });

            // The zip is deleted whether or not extraction reported an error.
            File.Delete(filePath);

            callback?.Invoke(error);
        }

        #endregion
    }
}
