// Stands in for JsonFx.Json 1.x JsonReader: parses with Newtonsoft.Json and builds the value shapes JsonFx gives.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Numerics;
using System.Reflection;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace JsonFx.Json
{
	public class JsonReader
	{
		static readonly Dictionary<Type, Dictionary<string, MemberInfo>> members = new Dictionary<Type, Dictionary<string, MemberInfo>>();

		public static T Deserialize<T>(string value)
		{
			if (value == null) return default(T);
			JsonTextReader reader = new JsonTextReader(new StringReader(value));
			reader.DateParseHandling = DateParseHandling.None;
			reader.FloatParseHandling = FloatParseHandling.Double;
			if (!reader.Read()) return default(T);
			object result = Convert(JToken.ReadFrom(reader), typeof(T));
			return result == null ? default(T) : (T)result;
		}

		static object Convert(JToken token, Type type)
		{
			if (token.Type == JTokenType.Null || token.Type == JTokenType.Undefined) return null;
			if (type == typeof(object)) return Untyped(token);
			Type nullable = Nullable.GetUnderlyingType(type);
			if (nullable != null) type = nullable;

			if (token is JValue)
			{
				object v = ((JValue)token).Value;
				if (type.IsEnum)
					return v is string ? Enum.Parse(type, (string)v, true) : Enum.ToObject(type, v);
				if (type.IsInstanceOfType(v)) return v;
				return System.Convert.ChangeType(v is BigInteger ? (object)(decimal)(BigInteger)v : v, type, CultureInfo.InvariantCulture);
			}
			if (token is JArray)
			{
				JArray array = (JArray)token;
				Type item = type.IsArray ? type.GetElementType()
					: type.IsGenericType ? type.GetGenericArguments()[0] : typeof(object);
				Array items = Array.CreateInstance(item, array.Count);
				for (int i = 0; i < array.Count; i++)
					items.SetValue(Convert(array[i], item), i);
				if (type.IsAssignableFrom(items.GetType())) return items;
				IList list = (IList)Activator.CreateInstance(type);
				foreach (object o in items) list.Add(o);
				return list;
			}

			JObject obj = (JObject)token;
			if (typeof(IDictionary).IsAssignableFrom(type))
			{
				Type[] args = type.IsGenericType ? type.GetGenericArguments() : new Type[] { typeof(string), typeof(object) };
				IDictionary dict = (IDictionary)Activator.CreateInstance(type);
				foreach (JProperty p in obj.Properties())
					dict[System.Convert.ChangeType(p.Name, args[0], CultureInfo.InvariantCulture)] = Convert(p.Value, args[1]);
				return dict;
			}

			object target = Activator.CreateInstance(type, true);
			Dictionary<string, MemberInfo> map = Members(type);
			foreach (JProperty p in obj.Properties())
			{
				MemberInfo m;
				if (!map.TryGetValue(p.Name, out m)) continue;
				PropertyInfo prop = m as PropertyInfo;
				Type memberType = prop != null ? prop.PropertyType : ((FieldInfo)m).FieldType;
				// Dictionary<Type,string> (BaseEntity.dependentTables) keeps what the constructor set.
				if (memberType.IsGenericType && memberType.GetGenericArguments()[0] == typeof(Type)) continue;
				object value = Convert(p.Value, memberType);
				if (value == null && memberType.IsValueType && Nullable.GetUnderlyingType(memberType) == null) continue;
				if (prop != null) prop.SetValue(target, value, BindingFlags.DoNotWrapExceptions, null, null, null);
				else ((FieldInfo)m).SetValue(target, value);
			}
			return target;
		}

		static object Untyped(JToken token)
		{
			switch (token.Type)
			{
				case JTokenType.Object:
					Dictionary<string, object> dict = new Dictionary<string, object>();
					foreach (JProperty p in ((JObject)token).Properties())
						dict[p.Name] = Untyped(p.Value);
					return dict;
				case JTokenType.Array:
					JArray array = (JArray)token;
					object[] items = new object[array.Count];
					Type common = null;
					for (int i = 0; i < items.Length; i++)
					{
						items[i] = Untyped(array[i]);
						Type t = items[i] == null ? typeof(object) : items[i].GetType();
						common = (common == null || common == t) ? t : typeof(object);
					}
					if (common == null || common == typeof(object)) return items;
					Array typed = Array.CreateInstance(common, items.Length);
					Array.Copy(items, typed, items.Length);
					return typed;
				case JTokenType.Integer:
					object v = ((JValue)token).Value;
					if (v is BigInteger) return (decimal)(BigInteger)v;
					long l = System.Convert.ToInt64(v);
					return (l >= int.MinValue && l <= int.MaxValue) ? (object)(int)l : l;
				case JTokenType.Null:
				case JTokenType.Undefined:
					return null;
				default:
					return ((JValue)token).Value;
			}
		}

		// Public instance properties with a public getter and setter, and public fields, by exact name.
		internal static Dictionary<string, MemberInfo> Members(Type type)
		{
			Dictionary<string, MemberInfo> map;
			lock (members)
			{
				if (members.TryGetValue(type, out map)) return map;
				map = new Dictionary<string, MemberInfo>();
				// No attribute is read here, so a member marked with JsonFx's JsonIgnore or
				// JsonName is still read and written under its own name, whereas JsonFx skips or
				// renames it.
				foreach (PropertyInfo p in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
				{
					if (p.GetIndexParameters().Length > 0 || p.GetGetMethod() == null || p.GetSetMethod() == null) continue;
					MemberInfo old;
					if (!map.TryGetValue(p.Name, out old) || p.DeclaringType.IsSubclassOf(old.DeclaringType)) map[p.Name] = p;
				}
				foreach (FieldInfo f in type.GetFields(BindingFlags.Public | BindingFlags.Instance))
					if (!f.IsInitOnly && !map.ContainsKey(f.Name)) map[f.Name] = f;
				members[type] = map;
			}
			return map;
		}
	}
}
