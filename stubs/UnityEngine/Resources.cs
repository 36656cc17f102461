// Stand-in for the Unity engine (UnityEngine): Resources and prefabs, built from types (and panel files) instead of Unity assets.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Reflection;
using iGUI;

namespace UnityEngine
{
	public class TextAsset : Object
	{
		public string text { get; internal set; }
	}

	public static class Resources
	{
		static Dictionary<string, Object> cache = new Dictionary<string, Object>();
		static HashSet<Type> building = new HashSet<Type>();
		const BindingFlags fieldFlags = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly;

		public static Object Load(string path, Type systemTypeInstance)
		{
			string key = path + "|" + systemTypeInstance.FullName;
			Object asset;
			if (!cache.TryGetValue(key, out asset) || asset == null)
				asset = cache[key] = load(path, systemTypeInstance);
			return asset;
		}

		// A prefab file <path>.txt: its class, then lines `Component`, `field = value` or `childName: Type`; no file: the type itself.
		static Object load(string path, Type type)
		{
			string full = Path.Combine(AppContext.BaseDirectory, "Resources", path), dir = Path.GetDirectoryName(full), name = Path.GetFileName(full);
			string file = Directory.Exists(dir) ? Directory.GetFiles(dir, name + ".*").OrderBy(f => f).FirstOrDefault() : null;
			if (type == typeof(TextAsset))
				return file == null ? null : new TextAsset { name = name, text = File.ReadAllText(file) };
			List<string> lines = file == null ? new List<string>() : File.ReadAllLines(file).Select(l => l.Trim()).Where(l => l != "").ToList();
			Type main = lines.Count > 0 ? findType(lines[0]) : type;
			if (main == null || main.IsAbstract || !type.IsAssignableFrom(main) || !typeof(Component).IsAssignableFrom(main))
				return null;
			GameObject go = build(name, main);
			foreach (string line in lines.Skip(1))
			{
				int eq = line.IndexOf('='), colon = line.IndexOf(':');
				if (eq > 0)
					setField(go, line.Substring(0, eq).Trim(), line.Substring(eq + 1).Trim());
				else if (colon > 0)
					build(line.Substring(0, colon).Trim(), findType(line.Substring(colon + 1).Trim())).transform.parent = go.transform;
				else
					go.AddComponent(findType(line));
			}
			return go.GetComponent(type);
		}

		static Type findType(string name)
		{
			foreach (Assembly a in AppDomain.CurrentDomain.GetAssemblies())
			{
				Type t = a.GetType(name);
				if (t != null)
					return t;
			}
			throw new UnityException("No class named " + name);
		}

		static void setField(GameObject go, string field, string value)
		{
			if (value.Length > 1 && value.StartsWith("\"") && value.EndsWith("\""))
				value = value.Substring(1, value.Length - 2);
			foreach (Component c in go.components)
			{
				FieldInfo f = c.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				if (f != null)
				{
					f.SetValue(c, f.FieldType.IsEnum ? Enum.Parse(f.FieldType, value) : Convert.ChangeType(value, f.FieldType, CultureInfo.InvariantCulture));
					return;
				}
			}
			throw new UnityException("No field " + field + " on " + go.name);
		}

		// A prefab root: a GameObject with the component and an iGUIContainer (unless the type is an element itself).
		static GameObject build(string name, Type type)
		{
			GameObject go = new GameObject(name, false);
			go.AddComponent(type);
			if (!typeof(iGUIElement).IsAssignableFrom(type))
				go.AddComponent(typeof(iGUIContainer));
			return go;
		}

		static bool serialized(FieldInfo f)
		{
			return (f.IsPublic || f.IsDefined(typeof(SerializeField), false)) && !f.IsInitOnly && !f.IsLiteral;
		}

		static IEnumerable<FieldInfo> fields(Type type)
		{
			for (Type t = type; t != null && t != typeof(MonoBehaviour); t = t.BaseType)
				foreach (FieldInfo f in t.GetFields(fieldFlags))
					if (serialized(f))
						yield return f;
		}

		// Fills an app component's empty element fields (an element of exactly that type on the same object, else a
		// child named after the field, under its element) and its other MonoBehaviour fields (prefab references) with
		// prefabs built from their types.
		internal static void BuildFields(Component c)
		{
			Type type = c.GetType();
			if (type.Assembly == typeof(Resources).Assembly || !building.Add(type))
				return;
			try
			{
				foreach (FieldInfo f in fields(type))
				{
					Type ft = f.FieldType;
					if (!typeof(MonoBehaviour).IsAssignableFrom(ft) || ft.IsAbstract || ft.ContainsGenericParameters || f.GetValue(c) != null)
						continue;
					if (typeof(iGUIRoot).IsAssignableFrom(ft))
					{
						f.SetValue(c, c.GetComponent(ft));
						continue;
					}
					if (!typeof(iGUIElement).IsAssignableFrom(ft))
					{
						f.SetValue(c, build(ft.Name, ft).GetComponent(ft));
						continue;
					}
					Transform existing = c.transform.Find(f.Name);
					Component child = c.gameObject.components.Find(x => x.GetType() == ft) ?? (existing == null ? null : existing.GetComponent(ft));
					if (child == null)
					{
						GameObject go = new GameObject(f.Name, false);
						child = go.AddComponent(ft);
						go.transform.parent = c.transform;
						if (c.gameObject.live)
							Engine.activate(go);
					}
					f.SetValue(c, child);
				}
			}
			finally
			{
				building.Remove(type);
			}
		}

		// Instantiate: a fresh build of the same component types with the plain serialized values copied over, and
		// copies of the children that are not built from fields.
		internal static GameObject Clone(GameObject source)
		{
			GameObject go = copyTree(source, source.name + "(Clone)");
			Engine.activate(go);
			return go;
		}

		static GameObject copyTree(GameObject source, string name)
		{
			GameObject go = new GameObject(name, false);
			foreach (Component c in source.components)
				if (!(c is Transform))
					go.AddComponent(c.GetType());
			for (int i = 1; i < source.components.Count; i++)
				if (source.components[i].GetType().Assembly != typeof(Resources).Assembly)
					foreach (FieldInfo f in fields(source.components[i].GetType()))
						if (!typeof(Component).IsAssignableFrom(f.FieldType) && f.FieldType != typeof(GameObject) && !typeof(Delegate).IsAssignableFrom(f.FieldType))
							f.SetValue(go.components[i], copy(f.GetValue(source.components[i])));
			foreach (Transform child in source.transform.children)
				if (!go.transform.children.Exists(t => t.name == child.name))
					copyTree(child.gameObject, child.name).transform.parent = go.transform;
			return go;
		}

		static object copy(object value)
		{
			if (value is Array)
				return ((Array)value).Clone();
			if (value is IList && value.GetType().IsGenericType)
			{
				IList list = (IList)Activator.CreateInstance(value.GetType());
				foreach (object item in (IList)value)
					list.Add(item);
				return list;
			}
			return value;
		}

		internal static void reset()
		{
			cache.Clear();
			building.Clear();
		}
	}
}
