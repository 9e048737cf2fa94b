/*
 * Loads compiled script assemblies, with optional debug symbols, into one ILRuntime AppDomain held
 * by a lazily created singleton. LoadDllAsync is a coroutine that fetches the bytes through
 * UnityWebRequest and falls back to loading without symbols when the pdb fetch fails. LoadDllSync
 * reads the files directly and throws if the dll is missing. Every load adds to the same
 * appdomain, which MainMono later reads to instantiate types. Dispose only drops the static
 * reference, so the next Instance access builds a fresh, empty appdomain.
 */
using System.Collections;
using System.IO;
using Mono.Cecil.Pdb;
using UnityEngine;
using UnityEngine.Networking;

namespace com.selsatix.starter {
    //加载dll脚本
    public class DllLoader {
        private static DllLoader _instance;

        /// <summary>
        /// Created on first access; after Dispose, the next access creates a new loader with a new
        /// appdomain.
        /// </summary>
        public static DllLoader Instance => _instance ?? (_instance = new DllLoader());
        
        public readonly ILRuntime.Runtime.Enviorment.AppDomain appdomain;

        private DllLoader() {
            appdomain = new ILRuntime.Runtime.Enviorment.AppDomain();
        }

        public IEnumerator LoadDllAsync(string dllUrl, string pdbUrl) {
            if (!dllUrl.Contains("file://")) dllUrl = "file://" + dllUrl;
            var req = UnityWebRequest.Get(dllUrl);
            yield return req.SendWebRequest();
            if (req.isHttpError || req.isNetworkError) {
                Debug.LogError(req.error + ":" + dllUrl);
                req.Dispose();
                yield break;
            }
            // The bytes are taken before Dispose releases the request together with its download
            // handler.
            byte[] dllData = req.downloadHandler.data;
            req.Dispose();

            // Without a pdb URL the assembly is loaded with no debug symbols, and no second
            // request is made.
            if (string.IsNullOrEmpty(pdbUrl)) {
                var dllStream = new MemoryStream(dllData);
                appdomain.LoadAssembly(dllStream);
                dllStream.Dispose();
                yield break;
            }

            if (!pdbUrl.Contains("file://")) pdbUrl = "file://" + pdbUrl;
            
            req = UnityWebRequest.Get(pdbUrl);
            yield return req.SendWebRequest();
            // A failed symbol fetch is only a warning; the assembly is still loaded, just without
            // debug info.
            if (req.isHttpError || req.isNetworkError) {
                Debug.LogWarning(req.error + ":" + pdbUrl);
                req.Dispose();
                var dllStream = new MemoryStream(dllData);
                appdomain.LoadAssembly(dllStream);
                dllStream.Dispose();
            } else {
                byte[] pdbData = req.downloadHandler.data;
                req.Dispose();
                var dllStream = new MemoryStream(dllData);
                var pdbStream = new MemoryStream(pdbData);
                appdomain.LoadAssembly(dllStream, pdbStream, new PdbReaderProvider());
                dllStream.Dispose();
                pdbStream.Dispose();
            }
        }
        /// <summary>
        /// Blocking variant, which MainMono runs as a ThreadUtil.WaitForJob job. A missing dll
        /// throws FileNotFoundException, while an empty pdb path or a missing pdb file quietly
        /// falls back to a load without symbols.
        /// </summary>
        public void LoadDllSync(string dllPath, string pdbPath) {
            var dllFile = new FileInfo(dllPath);
            if (!dllFile.Exists)
                throw new FileNotFoundException("Assembly File not find!: " + dllPath);

            if (string.IsNullOrEmpty(pdbPath) || !File.Exists(pdbPath)) {
                using (var dllStream = new FileStream(dllFile.FullName, FileMode.Open, FileAccess.Read)) {
                    appdomain.LoadAssembly(dllStream);
                }
            } else {
                var pdbFile = new FileInfo(pdbPath);
                using (var dllStream = new FileStream(dllFile.FullName, FileMode.Open, FileAccess.Read))
                using (var pdbStream = new FileStream(pdbFile.FullName, FileMode.Open)) {
                    appdomain.LoadAssembly(dllStream, pdbStream, new PdbReaderProvider());
                }
            }
        }

        /// <summary>
        /// Only clears the singleton reference; the appdomain is not unloaded here, and the next
        /// Instance call creates a new, empty one.
        /// </summary>
        public void Dispose() {
            _instance = null;
        }
    }
}
