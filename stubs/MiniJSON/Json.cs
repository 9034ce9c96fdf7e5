// Stand-in for MiniJSON (Calvin Rien's MiniJSON.Json, not rebuilt), handing the parsing and writing on
// to System.Text.Json. Deserialize gives what MiniJSON gives: Dictionary<string, object> for objects,
// List<object> for arrays, long for whole numbers, double for the others, bool, string and null; it
// answers null for text that is not JSON. Serialize writes dictionaries, lists, strings, numbers,
// bools and null, and any other value as its ToString text.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;
using System.Text.Encodings.Web;
using System.Text.Json;

namespace MiniJSON
{
	public static class Json
	{
		public static object Deserialize(string json)
		{
			if (json == null)
				return null;
			try
			{
				using (var document = JsonDocument.Parse(json))
					return ToObject(document.RootElement);
			}
			catch (JsonException)
			{
				return null;
			}
		}

		static object ToObject(JsonElement element)
		{
			switch (element.ValueKind)
			{
				case JsonValueKind.Object:
					var table = new Dictionary<string, object>();
					foreach (var property in element.EnumerateObject())
						table[property.Name] = ToObject(property.Value);
					return table;
				case JsonValueKind.Array:
					var array = new List<object>();
					foreach (var item in element.EnumerateArray())
						array.Add(ToObject(item));
					return array;
				case JsonValueKind.String:
					return element.GetString();
				case JsonValueKind.Number:
					long whole;
					var raw = element.GetRawText();
					// A number with an exponent, or one outside the range of long, becomes a
					// double here; MiniJSON reads any number without a '.' as a long and gives 0
					// when it does not parse.
					if (raw.IndexOfAny(new[] { '.', 'e', 'E' }) < 0 && long.TryParse(raw, NumberStyles.Integer, CultureInfo.InvariantCulture, out whole))
						return whole;
					return element.GetDouble();
				case JsonValueKind.True:
					return true;
				case JsonValueKind.False:
					return false;
				default:
					return null;
			}
		}

		public static string Serialize(object obj)
		{
			using (var stream = new MemoryStream())
			{
				var options = new JsonWriterOptions { Encoder = JavaScriptEncoder.UnsafeRelaxedJsonEscaping };
				using (var writer = new Utf8JsonWriter(stream, options))
					Write(writer, obj);
				return Encoding.UTF8.GetString(stream.ToArray());
			}
		}

		static void Write(Utf8JsonWriter writer, object value)
		{
			if (value == null)
			{
				writer.WriteNullValue();
				return;
			}
			var text = value as string;
			if (text != null)
			{
				writer.WriteStringValue(text);
				return;
			}
			var dictionary = value as IDictionary;
			if (dictionary != null)
			{
				writer.WriteStartObject();
				foreach (DictionaryEntry entry in dictionary)
				{
					writer.WritePropertyName(entry.Key.ToString());
					Write(writer, entry.Value);
				}
				writer.WriteEndObject();
				return;
			}
			var list = value as IList;
			if (list != null)
			{
				writer.WriteStartArray();
				foreach (var item in list)
					Write(writer, item);
				writer.WriteEndArray();
				return;
			}
			switch (Type.GetTypeCode(value.GetType()))
			{
				case TypeCode.Boolean: writer.WriteBooleanValue((bool)value); return;
				case TypeCode.Char: writer.WriteStringValue(value.ToString()); return;
				case TypeCode.SByte:
				case TypeCode.Int16:
				case TypeCode.Int32:
				case TypeCode.Int64: writer.WriteNumberValue(Convert.ToInt64(value)); return;
				case TypeCode.Byte:
				case TypeCode.UInt16:
				case TypeCode.UInt32:
				case TypeCode.UInt64: writer.WriteNumberValue(Convert.ToUInt64(value)); return;
				case TypeCode.Single: writer.WriteNumberValue((float)value); return;
				case TypeCode.Double: writer.WriteNumberValue((double)value); return;
				case TypeCode.Decimal: writer.WriteNumberValue((decimal)value); return;
			}
			writer.WriteStringValue(value.ToString());
		}
	}
}
