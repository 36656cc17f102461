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

		// A prefab file <path>.txt: its class, then lines `Component`, `field = value`, `childName: Type` (added to that child if
		// one is built already, e.g. from a field) or `parent > child child...` (nesting as the designer placed them); no file:
		// the type itself.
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
				int eq = line.IndexOf('='), colon = line.IndexOf(':'), into = line.IndexOf('>');
				if (into > 0)
					foreach (string child in line.Substring(into + 1).Split(' ', StringSplitOptions.RemoveEmptyEntries))
						descendant(go.transform, child).parent = descendant(go.transform, line.Substring(0, into).Trim());
				else if (eq > 0)
					setField(go, line.Substring(0, eq).Trim(), line.Substring(eq + 1).Trim());
				else if (colon > 0 && go.transform.Find(line.Substring(0, colon).Trim()) != null)
					go.transform.Find(line.Substring(0, colon).Trim()).gameObject.AddComponent(findType(line.Substring(colon + 1).Trim()));
				else if (colon > 0)
					build(line.Substring(0, colon).Trim(), findType(line.Substring(colon + 1).Trim())).transform.parent = go.transform;
				else
					go.AddComponent(findType(line));
			}
			return go.GetComponent(type);
		}

		// The child of that name, else the nearest deeper one.
		static Transform descendant(Transform t, string name)
		{
			List<Transform> level = new List<Transform> { t };
			while (level.Count > 0)
			{
				level = level.SelectMany(x => x.children).ToList();
				Transform found = level.Find(x => x.name == name);
				if (found != null)
					return found;
			}
			return null;
		}

		// Inspector values a component type has in every prefab unless the prefab sets others: Resources/Inspector/<Type>.txt,
		// lines `field = value` (e.g. the tile height that Unity's tile prefabs carry).
		internal static void Defaults(Component c)
		{
			string file = Path.Combine(AppContext.BaseDirectory, "Resources", "Inspector", c.GetType().Name + ".txt");
			if (c.GetType().Assembly != typeof(Resources).Assembly && File.Exists(file))
				foreach (string line in File.ReadAllLines(file).Where(l => l.IndexOf('=') > 0))
					setField(c.gameObject, line.Substring(0, line.IndexOf('=')).Trim(), line.Substring(line.IndexOf('=') + 1).Trim());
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
			// `child/field = value` sets a field of a child element; a drop-down's options are listed as `a,b,c`.
			if (field.Contains('/'))
			{
				go = descendant(go.transform, field.Substring(0, field.LastIndexOf('/'))).gameObject;
				field = field.Substring(field.LastIndexOf('/') + 1);
			}
			foreach (Component c in go.components)
			{
				FieldInfo f = c.GetType().GetField(field, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
				if (f != null)
				{
					float[] n = f.FieldType == typeof(Rect) ? value.Split(',').Select(t => float.Parse(t, CultureInfo.InvariantCulture)).ToArray() : null;
					f.SetValue(c, n != null ? new Rect(n[0], n[1], n[2], n[3]) : f.FieldType == typeof(List<GUIContent>) ? value.Split(',').Select(t => new GUIContent(t.Trim())).ToList()
						: Convert.ChangeType(value, f.FieldType, CultureInfo.InvariantCulture));
					return;
				}
				PropertyInfo p = c.GetType().GetProperty(field);
				if (p != null && p.CanWrite)
				{
					p.SetValue(c, Convert.ChangeType(value, p.PropertyType, CultureInfo.InvariantCulture));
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
						// A child named after the field (a `childName: Type` line) holds a part of the prefab; else a prefab reference
						// (its own file Resources/Prefabs/<Type>.txt if there is one).
						Transform part = descendant(c.transform, f.Name);
						f.SetValue(c, part != null && part.GetComponent(ft) != null ? part.GetComponent(ft) : load("Prefabs/" + ft.Name, ft));
						continue;
					}
					Transform existing = descendant(c.transform, f.Name);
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

		// Instantiate: copies of the children (which the fields then find), a fresh build of the same component types
		// with the plain serialized values copied over (of the stand-ins' own components only drop-down options).
		internal static GameObject Clone(GameObject source)
		{
			GameObject go = copyTree(source, source.name + "(Clone)");
			Engine.activate(go);
			return go;
		}

		static GameObject copyTree(GameObject source, string name)
		{
			GameObject go = new GameObject(name, false);
			foreach (Transform child in source.transform.children)
				copyTree(child.gameObject, child.name).transform.parent = go.transform;
			foreach (Component c in source.components)
				if (!(c is Transform))
					go.AddComponent(c.GetType());
			for (int i = 1; i < source.components.Count; i++)
			{
				if (source.components[i] is MonoBehaviour)
					((MonoBehaviour)go.components[i]).enabled = ((MonoBehaviour)source.components[i]).enabled;
				foreach (FieldInfo f in fields(source.components[i].GetType()))
					if (source.components[i].GetType().Assembly != typeof(Resources).Assembly ? !typeof(Component).IsAssignableFrom(f.FieldType) && f.FieldType != typeof(GameObject) && !typeof(Delegate).IsAssignableFrom(f.FieldType) : f.FieldType == typeof(List<GUIContent>))
						f.SetValue(go.components[i], copy(f.GetValue(source.components[i])));
			}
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
