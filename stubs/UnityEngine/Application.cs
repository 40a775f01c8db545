// Stand-in for UnityEngine (engine core): Application, Time, Debug, PlayerPrefs, SystemInfo, Screen, Input, QualitySettings.
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
	/// <summary>
	/// Engine core statics with fixed device facts: time moves with the frame loop, settings
	/// persist to a JSON file in the data folder, and all log output goes to the console.
	/// </summary>
	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13, LinuxEditor = 16 }
	public enum SystemLanguage { English = 10, French = 14, German = 15, Italian = 21, Portuguese = 28, Spanish = 34, Unknown = 42 }
	public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }
	public enum KeyCode { None = 0, Escape = 27 }

	public static class Application
	{
		internal static string s_PersistentDataPath;
		internal static string s_TemporaryCachePath;

		static string DefaultFolder()
		{
			string p = Path.Combine(Path.GetTempPath(), "engine-standin-data");
			Engine.SetDataFolder(p);
			return p;
		}

		public static string persistentDataPath { get { if (s_PersistentDataPath == null) DefaultFolder(); return s_PersistentDataPath; } }
		public static string temporaryCachePath { get { if (s_TemporaryCachePath == null) DefaultFolder(); return s_TemporaryCachePath; } }
		public static string version { get { return "1.0"; } }
		public static string bundleIdentifier { get { return "com.local.game"; } }
		/// <summary>
		/// Fixed values: Unity reports the real play state, platform and language, while this stub
		/// always reports playing, a Linux player and English.
		/// </summary>
		public static bool isPlaying { get { return true; } }
		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
		public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
		public static int targetFrameRate { get; set; } = -1;
		public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.BelowNormal;

		/// <summary>Records and prints the url (nothing is opened).</summary>
		public static void OpenURL(string url)
		{
			Engine.OpenedUrls.Add(url);
			Console.WriteLine("[OpenURL] " + url);
		}

		public static void Quit() { Engine.Quit(); }
	}

	public static class Time
	{
		static float s_Time, s_Unscaled, s_Delta, s_UnscaledDelta;
		static int s_Frame;

		public static float time { get { return s_Time; } }
		public static float deltaTime { get { return s_Delta; } }
		public static float realtimeSinceStartup { get { return s_Unscaled; } }
		public static int frameCount { get { return s_Frame; } }
		public static float timeScale { get; set; } = 1f;

		/// <summary>
		/// Unlike Unity's clock, each frame adds Engine.FrameTime, so realtimeSinceStartup is
		/// summed frame time, not wall time; with timeScale 0.5 and a FrameTime of 0.02, time gains
		/// 0.01 a frame while realtimeSinceStartup gains 0.02.
		/// </summary>
		internal static void Advance()
		{
			s_Frame++;
			s_UnscaledDelta = Engine.FrameTime;
			s_Delta = Engine.FrameTime * timeScale;
			s_Unscaled += s_UnscaledDelta;
			s_Time += s_Delta;
		}
	}

	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine(message); }
		public static void LogFormat(string format, params object[] args) { Console.WriteLine(format, args); }
		public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
		public static void LogWarningFormat(string format, params object[] args) { LogWarning(string.Format(format, args)); }
		public static void LogError(object message) { Console.WriteLine("Error: " + message); }
		public static void LogException(Exception exception) { Console.WriteLine("Exception: " + exception); }
	}

	/// <summary>Key/value settings kept in a file (playerprefs.json) in the data folder; written on Save and on quit.</summary>
	public static class PlayerPrefs
	{
		sealed class Store
		{
			public Dictionary<string, int> ints = new Dictionary<string, int>();
			public Dictionary<string, string> strings = new Dictionary<string, string>();
		}
		static Store s_Store;

		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "playerprefs.json"); } }
		static Store Data
		{
			get
			{
				if (s_Store == null)
				{
					string p = FilePath;
					s_Store = File.Exists(p) ? JsonConvert.DeserializeObject<Store>(File.ReadAllText(p)) ?? new Store() : new Store();
				}
				return s_Store;
			}
		}
		internal static void Unload() { s_Store = null; }

		public static int GetInt(string key) { return GetInt(key, 0); }
		public static int GetInt(string key, int defaultValue) { int v; return Data.ints.TryGetValue(key, out v) ? v : defaultValue; }
		public static void SetInt(string key, int value) { Remove(key); Data.ints[key] = value; }
		public static string GetString(string key) { return GetString(key, ""); }
		public static string GetString(string key, string defaultValue) { string v; return Data.strings.TryGetValue(key, out v) ? v : defaultValue; }
		public static void SetString(string key, string value) { Remove(key); Data.strings[key] = value; }
		public static void DeleteKey(string key) { Remove(key); }
		static void Remove(string key) { Data.ints.Remove(key); Data.strings.Remove(key); }
		public static void Save()
		{
			if (s_Store == null) return;
			File.WriteAllText(FilePath, JsonConvert.SerializeObject(s_Store, Formatting.Indented));
		}
	}

	public static class SystemInfo
	{
		public static string deviceUniqueIdentifier
		{
			get
			{
				using (System.Security.Cryptography.SHA1 sha = System.Security.Cryptography.SHA1.Create())
				{
					byte[] h = sha.ComputeHash(System.Text.Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
					return BitConverter.ToString(h).Replace("-", "").ToLowerInvariant();
				}
			}
		}
		public static string graphicsDeviceName { get { return "Stand-in Graphics"; } }
		public static int graphicsDeviceID { get { return 0; } }
		public static Rendering.GraphicsDeviceType graphicsDeviceType { get { return Rendering.GraphicsDeviceType.Null; } }
		public static string graphicsDeviceVendor { get { return "Stand-in"; } }
		public static int graphicsDeviceVendorID { get { return 0; } }
		public static string graphicsDeviceVersion { get { return "Stand-in 1.0"; } }
		public static string operatingSystem { get { return System.Runtime.InteropServices.RuntimeInformation.OSDescription; } }
	}

	public static class SleepTimeout
	{
		public const int SystemSetting = -2;
	}

	public static class Screen
	{
		/// <summary>
		/// A fixed 1080 by 1920 portrait size, where Unity reports the actual screen.
		/// </summary>
		public static int width { get { return 1080; } }
		public static int height { get { return 1920; } }
		public static bool fullScreen { get; set; } = true;
		public static int sleepTimeout { get; set; } = SleepTimeout.SystemSetting;
	}

	public static class Input
	{
		internal static KeyCode s_Down;
		public static bool GetKeyDown(KeyCode key) { return key != KeyCode.None && key == s_Down; }
	}

	public static class QualitySettings
	{
		public static int level { get; private set; }
		public static void SetQualityLevel(int index, bool applyExpensiveChanges) { level = index; }
	}
}
