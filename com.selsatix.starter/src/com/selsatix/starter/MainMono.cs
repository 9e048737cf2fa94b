/*
 * MonoBehaviour that boots the hot-loaded script layer and relays Unity lifecycle calls into it.
 * Start launches a coroutine that can copy and unzip the bundled lesson archives. It then loads
 * common.dll and the lesson dll into the shared ILRuntime appdomain as worker jobs, instantiates
 * the script Entry type and calls its Init. The Entry method handles are looked up once after
 * loading, and until then appdomain is null, so the per-frame forwards do nothing. OnDestroy calls
 * the script's OnDestroy and resets both the platform and loader singletons.
 */
using System.Collections;
using System.IO;
using ILRuntime.CLR.Method;
using ILRuntime.Runtime.Enviorment;
using ILRuntime.Runtime.Intepreter;
using UnityEngine;
using UnityEngine.Networking;

namespace com.selsatix.starter {
    //运行时脚本由MainMono管理
    public class MainMono : MonoBehaviour {
        /// <summary>
        /// Argument arrays reused for every invocation so nothing is allocated per frame; oneParams
        /// is shared by OnApplicationPause and OnMsg.
        /// </summary>
        private readonly object[] emptyParams = new object[0];
        private readonly object[] oneParams = new object[1];

        private ILTypeInstance entry; //运行时脚本实例
        
        private IMethod update;
        private IMethod lateUpdate;
        private IMethod fixedUpdate;
        private IMethod onAppPause;
        private IMethod onMsg;

        /// <summary>
        /// Stays null until OnLoadFinish, which keeps Update and the other forwards as no-ops while
        /// loading runs.
        /// </summary>
        private AppDomain appdomain; //类型库
        //工程目录
        private string pathRoot;

        private StartConfig cfg;

        void Start() {
            cfg = Starter.config;
            pathRoot = cfg.pathRoot;
            if (cfg.isMX20) {
                Screen.orientation = ScreenOrientation.LandscapeLeft;
            }

            Debug.Log("启动：" + cfg.classId);
            Debug.Log("资源路径：" + pathRoot);
            StartCoroutine(LoadDll());
        }

        /// <summary>
        /// Order matters: common.dll loads before the lesson dll, and both load before OnLoadFinish
        /// instantiates types from them. Pdb paths are passed only when cfg.isDebug is set;
        /// otherwise null makes LoadDllSync skip symbols. For example, pathRoot "/p" and classId
        /// "c1" give "/p/c1/c1.dll".
        /// </summary>
        IEnumerator LoadDll() {
            if (cfg.needCopy) {
                yield return CopyAndUnzip();
            }
            
            if (cfg.needCommon) {
                Debug.Log("加载common.dll");
                var commonDll = pathRoot + "/common/common.dll";
                var commonPdb = cfg.isDebug ? pathRoot + "/common/common.pdb" : null;
                yield return ThreadUtil.WaitForJob(() => DllLoader.Instance.LoadDllSync(commonDll, commonPdb));
            }

            Debug.Log("加载" + cfg.classId + ".dll");
            var lessonDll = pathRoot + "/" + cfg.classId + "/" + cfg.classId + ".dll";
            var lessonPdb = cfg.isDebug ? pathRoot + "/" + cfg.classId + "/" + cfg.classId + ".pdb" : null;
            yield return ThreadUtil.WaitForJob(() => DllLoader.Instance.LoadDllSync(lessonDll, lessonPdb));

            OnLoadFinish();
            
            // Sent only after Init has run on the script entry.
            IPlatform.Instance.SendMessage("internal/hide_splash");
        }

        /// <summary>
        /// Copies the zipped lessons out of StreamingAssets into pathRoot and extracts them. All of
        /// this is skipped when the build GUID stored for this classId matches the current build
        /// and the lesson dll already exists. A download failure ends the coroutine before the
        /// build id is saved, so the next launch tries again.
        /// </summary>
        IEnumerator CopyAndUnzip() {
            var buildId = PlayerPrefs.GetString(cfg.classId + "_buildId", "");
            if (buildId == Application.buildGUID && File.Exists(pathRoot + "/" + cfg.classId + "/" + cfg.classId + ".dll")) {
                yield break;
            }

            if (!Directory.Exists(pathRoot)) {
                Directory.CreateDirectory(pathRoot);
            }

            if (cfg.needCommon) {
                var commonZipUrl = Application.streamingAssetsPath + "/lessons/common.zip";
                var commonZipPath = this.pathRoot + "/common.zip";
                // DownloadHandlerFile writes the archive straight to disk, and common.zip is then
                // extracted into pathRoot/common.
                var dh = new DownloadHandlerFile(commonZipPath);
                var req = new UnityWebRequest(GetUrl(commonZipUrl), "GET", dh, null);
                yield return req.SendWebRequest();
                if (req.isHttpError || req.isNetworkError) {
                    Debug.LogError(req.error + ":" + commonZipUrl + " => " + commonZipPath);
                    req.Dispose();
                    yield break;
                }
                req.Dispose();

                yield return ThreadUtil.WaitForJob(() => {
                    FileTools.UnzipFile(commonZipPath, pathRoot + "/common", null);
                });
            }

            var classZipUrl = Application.streamingAssetsPath + "/lessons/" + cfg.classId + ".zip";
            var classZipPath = this.pathRoot + "/" + cfg.classId + ".zip";
            var handler = new DownloadHandlerFile(classZipPath);
            var reqClass = new UnityWebRequest(GetUrl(classZipUrl), "GET", handler, null);
            yield return reqClass.SendWebRequest();
            if (reqClass.isHttpError || reqClass.isNetworkError) {
                Debug.LogError(reqClass.error + ":" + classZipUrl + " => " + classZipPath);
                reqClass.Dispose();
                yield break;
            }
            reqClass.Dispose();

            yield return ThreadUtil.WaitForJob(() => {
                FileTools.UnzipFile(classZipPath, pathRoot + "/" + cfg.classId, null);
            });

            // Saved only after both archives have been extracted, which marks this classId as up
            // to date for the current build.
            PlayerPrefs.SetString(cfg.classId + "_buildId", Application.buildGUID);
            PlayerPrefs.Save();
        }

        private static string GetUrl(string path) {
            if (path.StartsWith("file://") || path.StartsWith("jar:file://") || path.StartsWith("http://")) {
                return path;
            }
            return "file://" + path;
        }
        
        /// <summary>
        /// The Hotfix bindings are registered before any script instance is created. The entry type
        /// is the common Entry when needCommon is set, and otherwise the lesson's own Entry, e.g.
        /// classId "c1" gives "com.selsatix.c1.Entry". Its constructor receives this MonoBehaviour.
        /// Methods are looked up by name and parameter count, and Init receives classId and
        /// pathRoot.
        /// </summary>
        private void OnLoadFinish() {
            appdomain = DllLoader.Instance.appdomain;
            Hotfix.Bindings.Bind(appdomain);
            entry = appdomain.Instantiate(cfg.needCommon ? "com.selsatix.common.Entry" : "com.selsatix." + cfg.classId + ".Entry", new object[] {this});

            update = entry.Type.GetMethod("Update", 0);
            lateUpdate = entry.Type.GetMethod("LateUpdate", 0);
            fixedUpdate = entry.Type.GetMethod("FixedUpdate", 0);
            onAppPause = entry.Type.GetMethod("OnAppPause", 1);
            onMsg = entry.Type.GetMethod("OnMsg", 1);
            var init = entry.Type.GetMethod("Init", 2);
            appdomain.Invoke(init, entry, cfg.classId, pathRoot);
        }

        // Update is called once per frame
        void Update() {
            // The null-conditional skips forwarding until loading has finished.
            appdomain?.Invoke(update, entry, emptyParams);
        }

        void LateUpdate() {
            appdomain?.Invoke(lateUpdate, entry, emptyParams);
        }

        void FixedUpdate() {
            appdomain?.Invoke(fixedUpdate, entry, emptyParams);
        }

        private void OnApplicationPause(bool pauseStatus) {
            oneParams[0] = pauseStatus;
            appdomain?.Invoke(onAppPause, entry, oneParams);
        }

        public void OnMsg(string message) {
            oneParams[0] = message;
            appdomain?.Invoke(onMsg, entry, oneParams);
        }

        public void OnDestroy() {
            // entry is null when loading never completed, and in that case the script's OnDestroy
            // is skipped.
            if (entry != null) {
                var onDestroy = entry.Type.GetMethod("OnDestroy", 0);
                appdomain.Invoke(onDestroy, entry);
            }
            // Resets both singletons, so a later launch gets a new platform instance and a fresh
            // appdomain.
            IPlatform.Instance.Dispose();
            DllLoader.Instance.Dispose();
        }
    }
}
