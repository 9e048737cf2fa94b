// Stand-in for the Unity engine (UnityEngine): Debug logging to the console, the serialization attribute,
// Resources.Load of text assets from the resources folder, and PlayerPrefs kept in a JSON file under persistentDataPath.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Json;

namespace UnityEngine
{
    public static class Debug
    {
        /// <summary>
        /// This is plain console output, unlike Unity, which writes to the Console window and the
        /// player log with a stack trace.
        /// </summary>
        public static void Log(object message) => Console.WriteLine(Text(message));
        public static void LogWarning(object message) => Console.WriteLine("Warning: " + Text(message));
        public static void LogError(object message) => Console.WriteLine("Error: " + Text(message));
        public static void LogException(Exception exception) => Console.WriteLine("Exception: " + exception);
        static string Text(object m) => m == null ? "Null" : m.ToString();
    }

    [AttributeUsage(AttributeTargets.Field)]
    public sealed class SerializeField : Attribute { }

    public class TextAsset : Object
    {
        readonly byte[] _bytes;
        internal TextAsset(byte[] bytes, string name) { _bytes = bytes; this.name = name; }
        public byte[] bytes => (byte[])_bytes.Clone();
        public string text
        {
            get
            {
                var s = Encoding.UTF8.GetString(_bytes);
                return s.Length > 0 && s[0] == '\uFEFF' ? s.Substring(1) : s;
            }
        }
        public override string ToString() => text;
    }

    public static class Resources
    {
        static string Root => Application.Setting("UNITY_RESOURCES_PATH", Path.Combine(AppContext.BaseDirectory, "Resources"));

        // Text assets only: <resources>/<path>.json|.txt|.bytes|(no extension), else null.
        public static Object Load(string path)
        {
            foreach (var ext in new[] { ".json", ".txt", ".bytes", "" })
            {
                var file = Path.Combine(Root, path + ext);
                if (File.Exists(file)) return new TextAsset(File.ReadAllBytes(file), Path.GetFileNameWithoutExtension(path));
            }
            return null;
        }
        public static T Load<T>(string path) where T : Object => Load(path) as T;
    }

    public static class PlayerPrefs
    {
        static readonly object _lock = new object();
        static Dictionary<string, JsonElement> _values;
        static string FilePath => Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");

        static Dictionary<string, JsonElement> Values
        {
            get
            {
                if (_values != null) return _values;
                _values = new Dictionary<string, JsonElement>();
                if (File.Exists(FilePath))
                {
                    try { _values = JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath)) ?? _values; }
                    catch (JsonException e) { Debug.LogError("PlayerPrefs file unreadable, starting empty: " + e.Message); }
                }
                return _values;
            }
        }
        static void Put(string key, object value)
        {
            // Every set rewrites the whole file at once, unlike Unity, which keeps changes in
            // memory until Save or a normal quit writes them to disk.
            lock (_lock) { Values[key] = JsonSerializer.SerializeToElement(value); Write(); }
        }
        static void Write() => File.WriteAllText(FilePath, JsonSerializer.Serialize(Values));
        static bool TryGet(string key, JsonValueKind kind, out JsonElement e)
        {
            lock (_lock) return Values.TryGetValue(key, out e) && e.ValueKind == kind;
        }

        // Stored as JSON: int as a number, string as a string, float as {"float": x}; a key read as another type gives the default.
        public static void SetInt(string key, int value) => Put(key, value);
        public static void SetFloat(string key, float value) => Put(key, new Dictionary<string, double> { ["float"] = value });
        public static void SetString(string key, string value) => Put(key, value ?? "");
        public static int GetInt(string key, int defaultValue = 0) =>
            TryGet(key, JsonValueKind.Number, out var e) && e.TryGetInt32(out var i) ? i : defaultValue;
        public static float GetFloat(string key, float defaultValue = 0f) =>
            TryGet(key, JsonValueKind.Object, out var e) && e.TryGetProperty("float", out var f) ? (float)f.GetDouble() : defaultValue;
        public static string GetString(string key, string defaultValue = "") =>
            TryGet(key, JsonValueKind.String, out var e) ? e.GetString() : defaultValue;
        public static bool HasKey(string key) { lock (_lock) return Values.ContainsKey(key); }
        public static void DeleteKey(string key) { lock (_lock) { if (Values.Remove(key)) Write(); } }
        public static void DeleteAll() { lock (_lock) { Values.Clear(); Write(); } }
        public static void Save() { lock (_lock) Write(); }
        // A new process (EngineHost.Reset) reads the file again, from the persistentDataPath of then.
        internal static void Reload() { lock (_lock) _values = null; }
    }
}
