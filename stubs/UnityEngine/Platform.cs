// Stand-in for the Unity engine (UnityEngine): the phone and its services (application, screen, time, input, keyboard, prefs, log, Android calls).
using System;
using System.Collections.Generic;
using System.IO;
using Newtonsoft.Json;

namespace UnityEngine
{
	public enum RuntimePlatform { IPhonePlayer, Android, BB10Player, WP8Player }

	public static class Application
	{
		/// <summary>
		/// Always Android in this stub, whatever the host; Unity reports the device the game runs
		/// on.
		/// </summary>
		public static RuntimePlatform platform { get { return RuntimePlatform.Android; } }

		public static string persistentDataPath
		{
			get
			{
				// Read from the APP_DATA variable, else AppData beside the program; Unity picks a
				// per-app folder itself.
				string path = Environment.GetEnvironmentVariable("APP_DATA");
				if (string.IsNullOrEmpty(path))
					path = Path.Combine(AppContext.BaseDirectory, "AppData");
				Directory.CreateDirectory(path);
				return path;
			}
		}

		/// <summary>
		/// Only prints the address to Engine.Output; Unity opens it in the device's browser.
		/// </summary>
		public static void OpenURL(string url)
		{
			Engine.Output.WriteLine("open URL " + url);
		}

		public static void LoadLevel(string name)
		{
			Debug.LogWarning("LoadLevel(" + name + "): there are no other scenes");
		}
	}

	public static class Handheld
	{
		public static void Vibrate()
		{
			Engine.Output.WriteLine("vibrate");
		}
	}

	public static class Screen
	{
		/// <summary>
		/// Fixed at 640 by 1136 here; Unity reports the real display size.
		/// </summary>
		public static int width { get { return 640; } }
		public static int height { get { return 1136; } }
	}

	public static class Time
	{
		/// <summary>
		/// A constant sixtieth of a second; Unity measures the last frame.
		/// </summary>
		public static float deltaTime { get { return 1f / 60; } }
		public static float time { get; internal set; }
	}

	public enum TouchPhase { Moved, Ended, Canceled }

	public struct Touch
	{
		public TouchPhase phase { get; set; }
	}

	public static class Input
	{
		static List<string> keys = new List<string>(), nextKeys = new List<string>();
		static Touch[] nextTouches = new Touch[0];

		public static Touch[] touches { get; private set; } = new Touch[0];
		public static int touchCount { get { return touches.Length; } }

		public static bool GetKeyDown(string name)
		{
			return keys.Contains(name);
		}

		public static void SimulateKeyDown(string key)
		{
			nextKeys.Add(key);
		}

		public static void SimulateTouches(params Touch[] touches)
		{
			nextTouches = touches;
		}

		internal static void beginFrame()
		{
			keys = nextKeys;
			nextKeys = new List<string>();
			touches = nextTouches;
			nextTouches = new Touch[0];
		}

		internal static void endFrame()
		{
			keys.Clear();
			touches = new Touch[0];
		}

		internal static void reset()
		{
			beginFrame();
			endFrame();
		}
	}

	public enum TouchScreenKeyboardType { Default, URL, NumberPad, PhonePad, EmailAddress }

	public class TouchScreenKeyboard
	{
		public static bool hideInput;
		public static TouchScreenKeyboard Current;

		public string text;
		public bool active;
		public bool done { get; private set; }
		public bool wasCanceled { get { return false; } }

		public static TouchScreenKeyboard Open(string text, TouchScreenKeyboardType keyboardType, bool autocorrection, bool multiline, bool secure, bool alert, string textPlaceholder)
		{
			Current = new TouchScreenKeyboard { text = text ?? "", active = true };
			return Current;
		}

		public void Done()
		{
			done = true;
			active = false;
		}
	}

	public static class PlayerPrefs
	{
		internal static Dictionary<string, string> cache;

		static string file { get { return Path.Combine(Application.persistentDataPath, "prefs.json"); } }

		static Dictionary<string, string> prefs
		{
			get
			{
				if (cache == null)
					cache = File.Exists(file) ? JsonConvert.DeserializeObject<Dictionary<string, string>>(File.ReadAllText(file)) : new Dictionary<string, string>();
				return cache;
			}
		}

		public static string GetString(string key, string defaultValue)
		{
			string value;
			return prefs.TryGetValue(key, out value) ? value : defaultValue;
		}

		public static void SetString(string key, string value)
		{
			prefs[key] = value;
			// Each change is written to prefs.json at once; Unity writes to disk on Save or on
			// quit.
			File.WriteAllText(file, JsonConvert.SerializeObject(prefs));
		}

		public static void DeleteKey(string key)
		{
			if (prefs.Remove(key))
				File.WriteAllText(file, JsonConvert.SerializeObject(prefs));
		}
	}

	public static class Debug
	{
		static void write(string level, object message)
		{
			string line = "[" + Time.time.ToString("0.000") + "] " + level + (message == null ? "Null" : message.ToString());
			if (Engine.Verbose)
				Console.Error.WriteLine(line);
			else
				File.AppendAllText(Path.Combine(Application.persistentDataPath, "log.txt"), line + Environment.NewLine);
		}

		public static void Log(object message)
		{
			write("", message);
		}

		public static void LogWarning(object message)
		{
			write("Warning: ", message);
		}

		public static void LogError(object message)
		{
			write("Error: ", message);
		}

		public static void LogException(Exception exception)
		{
			write("Exception: ", exception);
		}
	}

	public static class AndroidJNI
	{
		public static int AttachCurrentThread()
		{
			return 0;
		}
	}

	// The phone's Java side: only the contact list answers; the loading indicator calls do nothing.
	public class AndroidJavaClass : IDisposable
	{
		public AndroidJavaClass(string className)
		{
		}

		public T CallStatic<T>(string methodName, params object[] args)
		{
			if (methodName != "getContactList")
				return default(T);
			string file = Environment.GetEnvironmentVariable("PHONE_CONTACTS");
			return (T)(object)(string.IsNullOrEmpty(file) ? "[]" : File.ReadAllText(file));
		}

		public void Dispose()
		{
		}
	}
}
