// Stands in for JsonFx.Json 1.x JsonWriter: writes objects as JSON through Newtonsoft.Json's JsonTextWriter.
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Reflection;
using Newtonsoft.Json;

namespace JsonFx.Json
{
	public class JsonWriter
	{
		public static string Serialize(object value)
		{
			StringWriter text = new StringWriter(CultureInfo.InvariantCulture);
			using (JsonTextWriter writer = new JsonTextWriter(text))
				Write(writer, value);
			return text.ToString();
		}

		static void Write(JsonTextWriter writer, object value)
		{
			if (value == null || value is DBNull) { writer.WriteNull(); return; }
			if (value is Enum) { writer.WriteValue(value.ToString()); return; }
			if (value is string || value is char || value is bool || value.GetType().IsPrimitive || value is decimal || value is DateTime || value is Guid)
			{
				writer.WriteValue(value);
				return;
			}
			if (value is IDictionary)
			{
				writer.WriteStartObject();
				foreach (DictionaryEntry e in (IDictionary)value)
				{
					writer.WritePropertyName(System.Convert.ToString(e.Key, CultureInfo.InvariantCulture));
					Write(writer, e.Value);
				}
				writer.WriteEndObject();
				return;
			}
			if (value is IEnumerable)
			{
				writer.WriteStartArray();
				foreach (object item in (IEnumerable)value) Write(writer, item);
				writer.WriteEndArray();
				return;
			}
			writer.WriteStartObject();
			// Attributes are ignored, so a member marked JsonIgnore is written as well; JsonFx
			// would leave it out.
			foreach (MemberInfo m in JsonReader.Members(value.GetType()).Values)
			{
				writer.WritePropertyName(m.Name);
				PropertyInfo p = m as PropertyInfo;
				Write(writer, p != null ? p.GetValue(value, BindingFlags.DoNotWrapExceptions, null, null, null) : ((FieldInfo)m).GetValue(value));
			}
			writer.WriteEndObject();
		}
	}
}
