// Replacement for IP.Json (the IP library's MiniJSON): same contract, the work handed on to System.Text.Json.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace IP
{
	public static class Json
	{
		// Dictionary<string, object>, List<object>, long, double, bool, string or null; null for invalid JSON
		public static object Deserialize(string json)
		{
			if (json == null)
				return null;
			try
			{
				using (JsonDocument doc = JsonDocument.Parse(json))
				{
					return read(doc.RootElement);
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
				write(writer, obj);
			}
			return System.Text.Encoding.UTF8.GetString(stream.ToArray());
		}

		static object read(JsonElement e)
		{
			switch (e.ValueKind)
			{
			case JsonValueKind.Object:
				Dictionary<string, object> table = new Dictionary<string, object>();
				foreach (JsonProperty p in e.EnumerateObject())
					table[p.Name] = read(p.Value);
				return table;
			case JsonValueKind.Array:
				List<object> array = new List<object>();
				foreach (JsonElement item in e.EnumerateArray())
					array.Add(read(item));
				return array;
			case JsonValueKind.String:
				return e.GetString();
			// A number with an exponent but no point, such as 1e2, comes back here as the double
			// 100; MiniJSON tries to read it as a long, fails and gives 0.
			case JsonValueKind.Number:
				long l;
				if (e.TryGetInt64(out l))
					return l;
				return e.GetDouble();
			case JsonValueKind.True:
				return true;
			case JsonValueKind.False:
				return false;
			default:
				return null;
			}
		}

		/// <summary>
		/// Enums are written here as their numbers; MiniJSON writes any type it does not list,
		/// enums among them, as the string of its ToString.
		/// </summary>
		static void write(Utf8JsonWriter writer, object value)
		{
			if (value == null)
				writer.WriteNullValue();
			else if (value is string || value is char)
				writer.WriteStringValue(value.ToString());
			else if (value is bool)
				writer.WriteBooleanValue((bool)value);
			else if (value is IDictionary)
			{
				writer.WriteStartObject();
				foreach (DictionaryEntry entry in (IDictionary)value)
				{
					writer.WritePropertyName(entry.Key.ToString());
					write(writer, entry.Value);
				}
				writer.WriteEndObject();
			}
			else if (value is IList)
			{
				writer.WriteStartArray();
				foreach (object item in (IList)value)
					write(writer, item);
				writer.WriteEndArray();
			}
			else if (value is Enum || value is int || value is long || value is short || value is sbyte || value is byte || value is ushort || value is uint)
				writer.WriteNumberValue(Convert.ToInt64(value));
			else if (value is ulong)
				writer.WriteNumberValue((ulong)value);
			else if (value is float)
				writer.WriteNumberValue((float)value);
			else if (value is double || value is decimal)
				writer.WriteNumberValue(Convert.ToDouble(value));
			else
				writer.WriteStringValue(value.ToString());
		}
	}
}
