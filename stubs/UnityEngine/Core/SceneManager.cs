// Stand-in for the Unity engine (UnityEngine.SceneManagement): scenes are what the host registered through
// EngineHost.RegisterScene; loading one destroys the old scene's non-persistent objects and runs the new one's build.
using System;
using System.Collections.Generic;

namespace UnityEngine.SceneManagement
{
    public struct Scene
    {
        internal Scene(string name, int buildIndex) { this.name = name; this.buildIndex = buildIndex; }
        public string name { get; }
        public int buildIndex { get; }
        public bool IsValid() => name != null;
        public override string ToString() => name;
    }

    public static class SceneManager
    {
        static readonly List<(string name, Action build)> _scenes = new List<(string, Action)>();
        static Scene _active;
        static string _pending;
        static readonly List<(AsyncOperation op, string name)> _async = new List<(AsyncOperation, string)>();

        internal static void Register(string name, Action build)
        {
            int i = _scenes.FindIndex(s => s.name == name);
            if (i >= 0) _scenes[i] = (name, build); else _scenes.Add((name, build));
        }

        public static Scene GetActiveScene() => _active;

        static bool Known(string name)
        {
            if (_scenes.FindIndex(s => s.name == name) >= 0) return true;
            Debug.LogError("Scene '" + name + "' couldn't be loaded because it has not been added to the build settings or the AssetBundle has not been loaded.");
            return false;
        }

        // As in the engine, the load completes at the start of the next frame.
        public static void LoadScene(string sceneName)
        {
            if (Known(sceneName)) _pending = sceneName;
        }

        public static AsyncOperation LoadSceneAsync(string sceneName)
        {
            if (!Known(sceneName)) return null;
            var op = new AsyncOperation();
            _async.Add((op, sceneName));
            return op;
        }

        // Called by the player loop at the start of each frame.
        internal static void Tick()
        {
            if (_pending != null)
            {
                var name = _pending;
                _pending = null;
                Load(name);
            }
            foreach (var (op, name) in _async.ToArray())
            {
                // Progress climbs a fixed 0.3 per frame up to 0.9, whatever the scene holds,
                // rather than following real loading as in Unity; at 0.9 it waits for
                // allowSceneActivation, as Unity does.
                if (op.progress < 0.9f) { op.progress = Math.Min(0.9f, op.progress + 0.3f); continue; }
                if (!op.allowSceneActivation) continue;
                _async.Remove((op, name));
                Load(name);
                op.SetDone();
            }
        }

        static void Load(string name)
        {
            int index = _scenes.FindIndex(s => s.name == name);
            PlayerLoop.UnloadScene();
            // The build index is the scene's position in registration order, not an index from
            // build settings as in Unity.
            _active = new Scene(name, index);
            PlayerLoop.Build(_scenes[index].build);
        }

        internal static void ResetState()
        {
            _active = default;
            _pending = null;
            _async.Clear();
        }
    }
}
