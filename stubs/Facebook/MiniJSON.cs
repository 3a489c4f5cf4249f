// Stand-in for the Facebook SDK's Facebook.MiniJSON (the SDK is absent): a real JSON reader and writer that hands on
// to System.Text.Json. Objects read as Dictionary<string, object>, arrays as List<object>, numbers as long (or double),
// and true/false, strings and null as themselves.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace Facebook.MiniJSON
{
	public static class Json
	{
		// Returns null when the text is not JSON.
		public static object Deserialize(string json)
		{
			if (string.IsNullOrEmpty(json))
			{
				return null;
			}
			try
			{
				using (JsonDocument doc = JsonDocument.Parse(json))
				{
					return Read(doc.RootElement);
				}
			}
			catch (JsonException)
			{
				return null;
			}
		}

		public static string Serialize(object obj)
		{
			MemoryStream stream = new MemoryStream();
			using (Utf8JsonWriter writer = new Utf8JsonWriter(stream, new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping }))
			{
				Write(writer, obj);
			}
			return Encoding.UTF8.GetString(stream.ToArray());
		}

		private static object Read(JsonElement e)
		{
			switch (e.ValueKind)
			{
				case JsonValueKind.Object:
					Dictionary<string, object> dict = new Dictionary<string, object>();
					foreach (JsonProperty p in e.EnumerateObject())
					{
						dict[p.Name] = Read(p.Value);
					}
					return dict;
				case JsonValueKind.Array:
					List<object> list = new List<object>();
					foreach (JsonElement item in e.EnumerateArray())
					{
						list.Add(Read(item));
					}
					return list;
				case JsonValueKind.String:
					return e.GetString();
				case JsonValueKind.Number:
					long l;
					if (e.TryGetInt64(out l))
					{
						return l;
					}
					return e.GetDouble();
				case JsonValueKind.True:
					return true;
				case JsonValueKind.False:
					return false;
				default:
					return null;
			}
		}

		private static void Write(Utf8JsonWriter w, object value)
		{
			if (value == null)
			{
				w.WriteNullValue();
			}
			else if (value is string || value is char || value is Enum)
			{
				w.WriteStringValue(value.ToString());
			}
			else if (value is bool)
			{
				w.WriteBooleanValue((bool)value);
			}
			else if (value is IDictionary)
			{
				w.WriteStartObject();
				foreach (DictionaryEntry entry in (IDictionary)value)
				{
					w.WritePropertyName(entry.Key.ToString());
					Write(w, entry.Value);
				}
				w.WriteEndObject();
			}
			else if (value is IEnumerable)
			{
				w.WriteStartArray();
				foreach (object item in (IEnumerable)value)
				{
					Write(w, item);
				}
				w.WriteEndArray();
			}
			else if (value is float || value is double || value is decimal)
			{
				double d = Convert.ToDouble(value);
				if (double.IsNaN(d) || double.IsInfinity(d))
				{
					w.WriteNullValue();
				}
				else if (value is float)
				{
					w.WriteNumberValue((float)value);
				}
				else
				{
					w.WriteNumberValue(d);
				}
			}
			else if (value is ulong)
			{
				w.WriteNumberValue((ulong)value);
			}
			else if (Type.GetTypeCode(value.GetType()) >= TypeCode.SByte && Type.GetTypeCode(value.GetType()) <= TypeCode.Int64)
			{
				w.WriteNumberValue(Convert.ToInt64(value));
			}
			else
			{
				w.WriteStringValue(value.ToString());
			}
		}
	}
}
