// Stand-in for UnityEngine.Application, RuntimePlatform and PlayerPrefs.
//
// persistentDataPath: the setting LUCKYTOWER_DATA if set, else ~/.luckytower (created on demand).
// streamingAssetsPath: <persistentDataPath>/StreamingAssets. The game writes its save files there (FilePaths), so it
// must be writable and follow LUCKYTOWER_DATA. dataPath: the running program's directory. Settings are read on each call.
// PlayerPrefs live in <persistentDataPath>/PlayerPrefs.json, loaded on first use (again if the path changes),
// written by Save, at the end of a frame after a change, and on quit.
using System;
using System.Collections.Generic;
using System.IO;
using System.Text.Json;

namespace UnityEngine
{
    public enum RuntimePlatform
    {
        OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11,
        LinuxPlayer = 13, LinuxEditor = 16, WebGLPlayer = 17, PS4 = 25, XboxOne = 27, Switch = 32, PS5 = 38
    }

    public static partial class Application
    {
        /// <summary>
        /// Always true here, while in the Unity Editor it is false outside Play mode.
        /// </summary>
        public static bool isPlaying => true;
        /// <summary>
        /// Fixed to LinuxPlayer whatever the machine, while Unity reports the platform the player
        /// actually runs on.
        /// </summary>
        public static RuntimePlatform platform => RuntimePlatform.LinuxPlayer;
        public static int targetFrameRate { get; set; } = -1;

        public static string persistentDataPath
        {
            get
            {
                string p = Environment.GetEnvironmentVariable("LUCKYTOWER_DATA");
                if (string.IsNullOrEmpty(p)) p = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.UserProfile), ".luckytower");
                try { Directory.CreateDirectory(p); } catch (Exception e) { Console.WriteLine("Error: cannot create " + p + ": " + e.Message); }
                return p;
            }
        }
        public static string streamingAssetsPath
        {
            get
            {
                return Path.Combine(persistentDataPath, "StreamingAssets");
            }
        }

        /// <summary>Ends the game: OnApplicationQuit at the end of the frame, then EngineLoop.QuitRequested.</summary>
        public static void Quit() { EngineLoop.RequestQuit(); }
        /// <summary>
        /// Only logs the address, while Unity's OpenURL hands it to the system to open, for example
        /// in a browser.
        /// </summary>
        public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }

        public delegate void LogCallback(string condition, string stackTrace, LogType type);
        /// <summary>Every Debug message (tests use it to see errors and exceptions).</summary>
        public static event LogCallback logMessageReceived;
        internal static void RaiseLog(string condition, string stackTrace, LogType type)
        {
            LogCallback cb = logMessageReceived;
            if (cb == null) return;
            try { cb(condition, stackTrace, type); } catch (Exception e) { Console.WriteLine("Error in logMessageReceived: " + e.Message); }
        }
    }

    public static partial class PlayerPrefs
    {
        sealed class Entry { public string t { get; set; } public string v { get; set; } }
        static Dictionary<string, Entry> s_entries;
        static string s_file;
        static bool s_dirty;

        static Dictionary<string, Entry> Entries
        {
            get
            {
                string file = Path.Combine(Application.persistentDataPath, "PlayerPrefs.json");
                if (s_entries != null && file == s_file) return s_entries;
                if (s_entries != null && s_dirty) Write();
                s_file = file;
                s_entries = new Dictionary<string, Entry>();
                s_dirty = false;
                try
                {
                    if (File.Exists(file)) s_entries = JsonSerializer.Deserialize<Dictionary<string, Entry>>(File.ReadAllText(file)) ?? s_entries;
                }
                catch (Exception e) { Debug.LogWarning("PlayerPrefs: could not read " + file + ": " + e.Message); }
                return s_entries;
            }
        }
        static void Set(string key, string type, string value) { Entries[key] = new Entry { t = type, v = value }; s_dirty = true; }
        static string Get(string key, string type) { return Entries.TryGetValue(key, out Entry e) && e.t == type ? e.v : null; }

        public static void SetInt(string key, int value) { Set(key, "int", value.ToString(System.Globalization.CultureInfo.InvariantCulture)); }
        public static void SetFloat(string key, float value) { Set(key, "float", value.ToString("R", System.Globalization.CultureInfo.InvariantCulture)); }
        public static void SetString(string key, string value) { Set(key, "string", value ?? ""); }
        public static int GetInt(string key) { return GetInt(key, 0); }
        public static int GetInt(string key, int defaultValue) { string v = Get(key, "int"); return v == null ? defaultValue : int.Parse(v, System.Globalization.CultureInfo.InvariantCulture); }
        public static float GetFloat(string key) { return GetFloat(key, 0f); }
        public static float GetFloat(string key, float defaultValue) { string v = Get(key, "float"); return v == null ? defaultValue : float.Parse(v, System.Globalization.CultureInfo.InvariantCulture); }
        public static string GetString(string key) { return GetString(key, ""); }
        public static string GetString(string key, string defaultValue) { return Get(key, "string") ?? defaultValue; }
        public static bool HasKey(string key) { return key != null && Entries.ContainsKey(key); }
        public static void DeleteKey(string key) { if (Entries.Remove(key)) s_dirty = true; }
        public static void Save() { if (s_entries != null) Write(); }

        internal static void Flush() { if (s_dirty) Write(); }
        static void Write()
        {
            try
            {
                Directory.CreateDirectory(Path.GetDirectoryName(s_file));
                File.WriteAllText(s_file, JsonSerializer.Serialize(s_entries, new JsonSerializerOptions { WriteIndented = true }));
                s_dirty = false;
            }
            catch (Exception e) { Debug.LogWarning("PlayerPrefs: could not write " + s_file + ": " + e.Message); }
        }
    }
}
