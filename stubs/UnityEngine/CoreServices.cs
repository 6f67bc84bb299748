// Stand-in for the Unity engine's services: Debug (console), PlayerPrefs (in memory), Application, Resources (output folder).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Runtime.InteropServices;
using UnityEngine.StandIn;

namespace UnityEngine
{
    public static class Debug
    {
        public static void Log(object message) => Console.Out.WriteLine("[Log] " + message);
        public static void LogWarning(object message) => Console.Out.WriteLine("[Warning] " + message);
        public static void LogError(object message) => Error("[Error] " + message);
        public static void LogException(Exception exception) => Error("[Exception] " + exception);

        private static void Error(string line)
        {
            lock (Runner.Errors) Runner.Errors.Add(line);
            Console.Error.WriteLine(line);
        }
    }

    public static class PlayerPrefs
    {
        private static readonly Dictionary<string, object> s_Values = new Dictionary<string, object>();

        public static bool HasKey(string key) { lock (s_Values) return s_Values.ContainsKey(key); }
        public static int GetInt(string key, int defaultValue = 0) => Get(key, defaultValue);
        public static string GetString(string key, string defaultValue = "") => Get(key, defaultValue);
        public static void SetInt(string key, int value) { lock (s_Values) s_Values[key] = value; }
        public static void SetString(string key, string value) { lock (s_Values) s_Values[key] = value ?? ""; }
        public static void DeleteKey(string key) { lock (s_Values) s_Values.Remove(key); }
        /// <summary>
        /// Saving does nothing here, and the values are lost when the process ends; Unity's Save
        /// writes the preferences to disk.
        /// </summary>
        public static void Save() { }
        internal static void Clear() { lock (s_Values) s_Values.Clear(); }

        private static T Get<T>(string key, T defaultValue)
        {
            lock (s_Values) return s_Values.TryGetValue(key, out object v) && v is T t ? t : defaultValue;
        }
    }

    public enum RuntimePlatform
    {
        OSXPlayer = 1,
        WindowsPlayer = 2,
        WindowsEditor = 7,
        Android = 11,
        LinuxPlayer = 13
    }

    public static class Application
    {
        public static int targetFrameRate { get; set; } = -1;
        /// <summary>
        /// A fixed value here; Unity returns the version set in the project's player settings.
        /// </summary>
        public static string version => "1.0";

        // The desktop player of the machine this runs on.
        public static RuntimePlatform platform =>
            RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? RuntimePlatform.WindowsPlayer
            : RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;

        public static void Quit()
        {
            // This only logs and raises a flag for the runner; Unity's Quit ends the running
            // player.
            Debug.Log("Application.Quit");
            Runner.QuitRequested = true;
        }
    }

    // Text assets come from Assets/Resources/ in the output folder; other assets (and prefabs) are blank placeholders.
    public static class Resources
    {
        private static readonly Dictionary<string, Object> s_Cache = new Dictionary<string, Object>();

        public static T Load<T>(string path) where T : Object
        {
            string key = typeof(T).FullName + ":" + path;
            if (!s_Cache.TryGetValue(key, out Object asset))
            {
                asset = Create(typeof(T), path);
                if (asset == null) return null;
                s_Cache[key] = asset;
            }
            return asset as T;
        }

        // No sprite sheets or folders of assets exist here.
        // The art is not here: a sprite sheet is its slice names, one a line in <path>.meta, each a blank sprite.
        public static T[] LoadAll<T>(string path) where T : Object
        {
            string meta = Path.Combine(AppContext.BaseDirectory, "Assets", "Resources", path + ".meta");
            if (typeof(T) != typeof(Sprite) || !File.Exists(meta)) return new T[0];
            var names = File.ReadAllLines(meta).Where(l => l.Length > 0).ToArray();
            return names.Select(n => (T)(Object)new Sprite { name = n }).ToArray();
        }

        internal static void ClearCache() => s_Cache.Clear();

        private static Object Create(Type type, string path)
        {
            string name = Path.GetFileName(path);
            if (type == typeof(TextAsset))
            {
                string basePath = Path.Combine(AppContext.BaseDirectory, "Assets", "Resources", path);
                foreach (string ext in new[] { ".txt", ".xml", ".json", ".bytes" })
                    if (File.Exists(basePath + ext)) return new TextAsset(File.ReadAllText(basePath + ext)) { name = name };
                return null;
            }
            if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
            {
                var go = new GameObject(name) { m_IsAsset = true, m_Blank = true, m_Loaded = true };
                return type == typeof(GameObject) ? go : (Object)go.AddComponent(type);
            }
            try { var o = (Object)Activator.CreateInstance(type, true); o.name = name; return o; }
            catch (Exception) { return null; }
        }
    }
}
