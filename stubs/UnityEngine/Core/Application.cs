// Stand-in for the engine's Time, Debug, Application and PlayerPrefs: loop time, console log, folders, saved prefs.
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using Newtonsoft.Json;

namespace UnityEngine
{
	/// <summary>Times of the player loop; they advance with Engine.Frame.</summary>
	public sealed class Time
	{
		static float s_deltaTime;
		internal static bool s_inFixed;

		public static int frameCount { get; private set; }
		public static float time { get; private set; }
		public static float realtimeSinceStartup { get; private set; }
		public static float unscaledDeltaTime { get; private set; }
		public static float deltaTime { get { return s_inFixed ? fixedDeltaTime : s_deltaTime; } }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float timeScale { get; set; } = 1f;

		internal static void Advance(float dt)
		{
			frameCount++;
			unscaledDeltaTime = dt;
			realtimeSinceStartup += dt;
			s_deltaTime = dt * timeScale;
			time += s_deltaTime;
		}

		internal static void Reset()
		{
			frameCount = 0;
			time = realtimeSinceStartup = unscaledDeltaTime = s_deltaTime = 0f;
			fixedDeltaTime = 0.02f;
			timeScale = 1f;
		}
	}

	public sealed class Debug
	{
		public static bool isDebugBuild { get { return false; } }

		public static void Log(object message) { Console.WriteLine(message); }

		public static void LogFormat(string format, params object[] args) { Console.WriteLine(format, args); }

		public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }

		public static void LogError(object message) { Console.WriteLine("Error: " + message); }

		internal static void LogException(Exception e) { Console.WriteLine("Exception: " + e); }
	}

	public sealed class Application
	{
		public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.BelowNormal;

		public static RuntimePlatform platform
		{
			get
			{
				return RuntimeInformation.IsOSPlatform(OSPlatform.Windows) ? RuntimePlatform.WindowsPlayer
					: RuntimeInformation.IsOSPlatform(OSPlatform.OSX) ? RuntimePlatform.OSXPlayer : RuntimePlatform.LinuxPlayer;
			}
		}

		/// <summary>The build's version (the Game assembly's).</summary>
		public static string version { get { return typeof(Application).Assembly.GetName().Version.ToString(3); } }

		public static string dataPath { get { return Folder(Path.Combine(AppContext.BaseDirectory, "Data")); } }

		/// <summary>GAME_DATA_PATH if set, else a folder under the system temp folder.</summary>
		public static string persistentDataPath
		{
			get
			{
				var env = Environment.GetEnvironmentVariable("GAME_DATA_PATH");
				return Folder(string.IsNullOrEmpty(env) ? Path.Combine(Path.GetTempPath(), "game-data") : env);
			}
		}

		public static string temporaryCachePath { get { return Folder(Path.Combine(Path.GetTempPath(), "game-cache")); } }

		static string Folder(string path) { Directory.CreateDirectory(path); return path; }

		public static void OpenURL(string url) { Debug.Log("OpenURL: " + url); }

		/// <summary>Sends OnApplicationQuit and ends the loop (at the end of the current frame).</summary>
		public static void Quit() { Engine.Quit(); }
	}

	/// <summary>Key/value settings kept in a JSON file under persistentDataPath.</summary>
	public sealed class PlayerPrefs
	{
		static Dictionary<string, string> s_values;

		static string file { get { return Path.Combine(Application.persistentDataPath, "playerprefs.json"); } }

		static Dictionary<string, string> values
		{
			get
			{
				if (s_values == null)
					s_values = File.Exists(file) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(file)) : new Dictionary<string, string>();
				return s_values;
			}
		}

		public static string GetString(string key) { string v; return values.TryGetValue(key, out v) ? v : ""; }

		public static void SetString(string key, string value) { values[key] = value; }

		public static void Save() { File.WriteAllText(file, JsonConvert.SerializeObject(values)); }
	}
}
