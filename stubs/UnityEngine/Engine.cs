// Stand-in for the Unity engine (UnityEngine): the host side that runs frames, lifecycle messages and coroutines.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Reflection;

namespace UnityEngine
{
	public static class Engine
	{
		internal static List<GameObject> objects = new List<GameObject>();
		static List<MonoBehaviour> behaviours = new List<MonoBehaviour>();
		static List<Coroutine> coroutines = new List<Coroutine>();
		static Dictionary<string, MethodInfo> messages = new Dictionary<string, MethodInfo>();
		static long stamp;
		static int frame;

		public static TextWriter Output = Console.Out;
		public static bool Verbose;

		static bool idle()
		{
			coroutines.RemoveAll(c => c.done || c.owner.destroyed);
			return WWW.inFlight.Count == 0 && coroutines.Count == 0 && !behaviours.Exists(b => !b.started && runs(b));
		}

		internal static void activate(Component c)
		{
			if (c is MonoBehaviour)
			{
				behaviours.Add((MonoBehaviour)c);
				send((MonoBehaviour)c, "Awake");
			}
		}

		internal static void activate(GameObject go)
		{
			go.live = true;
			objects.Add(go);
			foreach (Component c in go.components)
				activate(c);
			foreach (Transform child in go.transform.children)
				activate(child.gameObject);
		}

		static MethodInfo find(Type type, string message, Type[] args)
		{
			string key = type.FullName + "." + message;
			MethodInfo m;
			if (messages.TryGetValue(key, out m))
				return m;
			for (Type t = type; m == null && t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				m = t.GetMethod(message, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly, null, args, null);
			return messages[key] = m;
		}

		static void send(MonoBehaviour b, string message, params object[] args)
		{
			MethodInfo m = find(b.GetType(), message, args.Length == 0 ? Type.EmptyTypes : new Type[] { typeof(bool) });
			if (m == null)
				return;
			try
			{
				m.Invoke(b, args);
			}
			catch (TargetInvocationException e)
			{
				Debug.LogException(e.InnerException);
			}
		}

		static bool runs(MonoBehaviour b)
		{
			return !b.destroyed && b.enabled;
		}

		internal static Coroutine startCoroutine(MonoBehaviour owner, IEnumerator routine)
		{
			Coroutine co = new Coroutine { owner = owner, routine = routine };
			coroutines.Add(co);
			step(co);
			return co;
		}

		static void step(Coroutine co)
		{
			try
			{
				if (!co.routine.MoveNext())
				{
					co.done = true;
					return;
				}
				co.wait = co.routine.Current;
			}
			catch (Exception e)
			{
				co.done = true;
				Debug.LogException(e);
				return;
			}
			co.stamp = ++stamp;
			co.frame = frame;
			if (co.wait is IEnumerator)
				co.wait = startCoroutine(co.owner, (IEnumerator)co.wait);
		}

		static void resume(bool endOfFrame)
		{
			long pass = ++stamp;
			foreach (Coroutine co in coroutines.ToArray())
			{
				if (co.done || co.owner.destroyed || co.stamp >= pass || (co.wait is WaitForEndOfFrame) != endOfFrame)
					continue;
				WWW www = co.wait as WWW;
				Coroutine inner = co.wait as Coroutine;
				// Any other yielded value only waits for the next frame, whereas Unity holds a
				// coroutine for waits such as WaitForSeconds until their time has passed.
				if ((www != null && !www.ended) || (inner != null && !inner.done && !inner.owner.destroyed) || (www == null && inner == null && !endOfFrame && co.frame == frame))
					continue;
				step(co);
			}
			coroutines.RemoveAll(c => c.done || c.owner.destroyed);
		}

		public static void Frame()
		{
			frame++;
			WWW.poll();
			Input.beginFrame();
			// Time.time moves on by a set Time.deltaTime each frame rather than by the real time
			// the frame took, as it does in Unity.
			Time.time += Time.deltaTime;
			for (int i = 0; i < behaviours.Count; i++)
			{
				MonoBehaviour b = behaviours[i];
				if (!b.started && runs(b))
				{
					b.started = true;
					send(b, "Start");
				}
			}
			behaviours.RemoveAll(b => b.destroyed);
			foreach (MonoBehaviour b in behaviours.ToArray())
				if (b.started && runs(b))
					send(b, "Update");
			resume(false);
			foreach (MonoBehaviour b in behaviours.ToArray())
				if (b.started && runs(b))
					send(b, "LateUpdate");
			resume(true);
			Input.endFrame();
		}

		public static int RunUntilIdle(int maxFrames = 20000)
		{
			int frames = 0;
			do
			{
				Frame();
				frames++;
			} while (!idle() && frames < maxFrames);
			return frames;
		}

		public static void Pause(bool paused)
		{
			foreach (MonoBehaviour b in behaviours.ToArray())
				if (b.started && !b.destroyed)
					send(b, "OnApplicationPause", paused);
		}

		public static void Reset()
		{
			foreach (GameObject go in objects.ToArray())
				go.destroy();
			objects.Clear();
			behaviours.Clear();
			coroutines.Clear();
			WWW.reset();
			Resources.reset();
			Input.reset();
			PlayerPrefs.cache = null;
			TouchScreenKeyboard.Current = null;
			TouchScreenKeyboard.hideInput = false;
			Time.time = 0;
			frame = 0;
		}
	}
}
