// Stand-in for the Unity engine (UnityEngine): Application, Time, Input, Screen, PlayerPrefs, Resources, Debug, Random.
using System;
using System.Collections.Generic;
using System.IO;

namespace UnityEngine
{
	public enum RuntimePlatform
	{
		OSXEditor = 0,
		Android = 11
	}

	public static class Application
	{
		internal static string s_LoadedLevelName = "";

		public static bool genuineCheckAvailable { get { return true; } }
		/// <summary>
		/// Fixed values: genuine is always false, where a Unity build reports true unless altered;
		/// the platform is always Android.
		/// </summary>
		public static bool genuine { get { return false; } }
		public static bool isEditor { get { return false; } }
		public static bool isPlaying { get { return true; } }
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }
		public static string loadedLevelName { get { return s_LoadedLevelName; } }

		public static void LoadLevel(string name) { Engine.s_PendingLoad = name; }
		/// <summary>
		/// Only logs the link, where Unity opens it.
		/// </summary>
		public static void OpenURL(string url) { Debug.Log("Application.OpenURL: " + url); }
		public static void Quit() { EnginePlayer.QuitRequested = true; }
	}

	public static class Time
	{
		internal const float Step = 1f / 30f;
		internal static float s_Time, s_UnscaledTime, s_DeltaTime = Step, s_UnscaledDeltaTime = Step, s_TimeScale = 1f;

		public static float time { get { return s_Time; } }
		public static float deltaTime { get { return s_DeltaTime; } }
		public static float unscaledTime { get { return s_UnscaledTime; } }
		public static float unscaledDeltaTime { get { return s_UnscaledDeltaTime; } }
		public static float timeScale { get { return s_TimeScale; } set { s_TimeScale = Math.Max(0f, value); } }

		/// <summary>
		/// Every frame lasts exactly 1/30 s, unlike Unity's measured frame time; at timeScale 0.5,
		/// deltaTime is 1/60 and time grows by that.
		/// </summary>
		internal static void Advance()
		{
			s_UnscaledDeltaTime = Step;
			s_DeltaTime = Step * s_TimeScale;
			s_UnscaledTime += s_UnscaledDeltaTime;
			s_Time += s_DeltaTime;
		}

		internal static void Reset()
		{
			s_Time = s_UnscaledTime = 0f;
			s_DeltaTime = s_UnscaledDeltaTime = Step;
			s_TimeScale = 1f;
		}
	}

	public enum KeyCode
	{
		Escape = 27
	}

	public static class Input
	{
		internal static HashSet<KeyCode> s_Pressed = new HashSet<KeyCode>();
		internal static HashSet<KeyCode> s_Down = new HashSet<KeyCode>();

		public static bool GetKeyDown(KeyCode key) { return s_Down.Contains(key); }
	}

	public enum ScreenOrientation
	{
		Portrait = 1,
		LandscapeLeft = 3
	}

	public static class Screen
	{
		static ScreenOrientation s_Orientation = ScreenOrientation.Portrait;

		public static ScreenOrientation orientation { get { return s_Orientation; } set { s_Orientation = value; } }
		/// <summary>
		/// A fixed 640 by 1136 portrait size, swapped in landscape; Unity reports the real display.
		/// </summary>
		public static int width { get { return s_Orientation == ScreenOrientation.Portrait ? 640 : 1136; } }
		public static int height { get { return s_Orientation == ScreenOrientation.Portrait ? 1136 : 640; } }
	}

	// Kept in PlayerPrefs.txt in the data folder, one "key=value" a line; written on every change.
	public static class PlayerPrefs
	{
		static Dictionary<string, string> s_Values;

		static string FilePath { get { return Path.Combine(EnginePlayer.DataFolder, "PlayerPrefs.txt"); } }

		static Dictionary<string, string> Values
		{
			get
			{
				if (s_Values != null) return s_Values;
				s_Values = new Dictionary<string, string>();
				string path = FilePath;
				if (File.Exists(path))
					foreach (var line in File.ReadAllLines(path))
					{
						int eq = line.IndexOf('=');
						if (eq > 0) s_Values[line.Substring(0, eq)] = line.Substring(eq + 1);
					}
				return s_Values;
			}
		}

		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static int GetInt(string key) { return GetInt(key, 0); }

		public static int GetInt(string key, int defaultValue)
		{
			string text;
			int value;
			return Values.TryGetValue(key, out text) && int.TryParse(text, out value) ? value : defaultValue;
		}

		public static string GetString(string key, string defaultValue)
		{
			string value;
			return Values.TryGetValue(key, out value) ? value : defaultValue;
		}

		public static void SetInt(string key, int value) { SetString(key, value.ToString()); }
		public static void SetString(string key, string value) { Values[key] = value; Save(); }
		public static void DeleteKey(string key) { if (Values.Remove(key)) Save(); }

		public static void Save()
		{
			var lines = new List<string>();
			foreach (var kv in Values) lines.Add(kv.Key + "=" + kv.Value);
			File.WriteAllLines(FilePath, lines);
		}

		internal static void Unload() { s_Values = null; }
	}

	// No asset files exist: a load gives a blank asset of the asked type, named by its path, the same one each time.
	// A GameObject is given as a prefab would be: not in any scene.
	public static class Resources
	{
		static readonly Dictionary<string, Object> s_Loaded = new Dictionary<string, Object>();

		public static Object Load(string path) { return Load(path, typeof(GameObject)); }
		public static T Load<T>(string path) where T : Object { return Load(path, typeof(T)) as T; }

		static Object Load(string path, Type type)
		{
			Object asset;
			string key = type.FullName + ":" + path;
			if (s_Loaded.TryGetValue(key, out asset) && asset != null) return asset;
			if (type == typeof(GameObject) || typeof(Component).IsAssignableFrom(type))
			{
				var go = new GameObject(path);
				go.m_Asset = true;
				asset = type == typeof(GameObject) ? (Object)go : (type == typeof(Transform) || type == typeof(RectTransform) ? go.transform : go.AddComponent(type));
			}
			else
			{
				asset = (Object)Activator.CreateInstance(type, true);
				asset.name = path;
			}
			s_Loaded[key] = asset;
			return asset;
		}

		internal static void Unload() { s_Loaded.Clear(); }
	}

	public static class Debug
	{
		public static void Log(object message) { Console.WriteLine(message); }
		public static void LogWarning(object message) { Console.WriteLine("Warning: " + message); }
		public static void LogError(object message) { Console.WriteLine("Error: " + message); }
	}

	public static class Random
	{
		internal static System.Random s_Rng = new System.Random();

		public static float value { get { return (float)s_Rng.NextDouble(); } }

		public static int Range(int min, int max) { return max <= min ? min : s_Rng.Next(min, max); }
		public static float Range(float min, float max) { return min + (float)s_Rng.NextDouble() * (max - min); }

		public static Vector3 onUnitSphere
		{
			get
			{
				while (true)
				{
					var v = new Vector3(Range(-1f, 1f), Range(-1f, 1f), Range(-1f, 1f));
					float len = Vector3.Distance(v, Vector3.zero);
					if (len > 0.0001f && len <= 1f) return v / len;
				}
			}
		}
	}

	public static class RectTransformUtility
	{
		/// <summary>
		/// Ignores cam and the rect's size, rotation and scale, and always returns true: the local
		/// point is the screen point minus the rect's position.
		/// </summary>
		public static bool ScreenPointToLocalPointInRectangle(RectTransform rect, Vector2 screenPoint, Camera cam, out Vector2 localPoint)
		{
			localPoint = screenPoint - (Vector2)rect.position;
			return true;
		}
	}
}
