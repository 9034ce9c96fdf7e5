using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text.Json;

/// <summary>
/// Reads values out of parsed JSON (Dictionary&lt;string, object&gt;, List&lt;object&gt;, long, double,
/// string, bool) as the game data, the save and the server answers are read; also parses and writes JSON.
/// A value is converted to the type asked for: a number to int or float, a number or a text to a
/// TimeSpan (seconds) or a DateTime (unix seconds or a date text).
/// </summary>
public static class JsonUtils
{
	/// <summary>Typed reads from one JSON object, into fields, lists and tables of the data classes.</summary>
	public class GetValues
	{
		readonly string _context;
		readonly Dictionary<string, object> _hash;

		public GetValues(string context, Dictionary<string, object> hash)
		{
			_context = context;
			_hash = hash;
		}

		/// <summary>The value of key as T, defaultValue when it is missing or null.</summary>
		public void Get<T>(out T value, string key, T defaultValue)
		{
			object v;
			value = _hash.TryGetValue(key, out v) && v != null ? ConvertTo<T>(v, key, _context) : defaultValue;
		}

		public void Get<T>(out T value, string key)
		{
			Get(out value, key, default(T));
		}

		/// <summary>Fills list with the ids of a JSON array.</summary>
		public void Get(List<int> list, string key)
		{
			var items = JsonTryGet<List<object>>(key, _hash, null);
			if (items == null) return;
			foreach (var item in items) list.Add(ConvertTo<int>(item, key, _context));
		}

		/// <summary>Fills table from a JSON object of id: count.</summary>
		public void Get(Dictionary<int, int> table, string key)
		{
			var items = JsonTryGet<Dictionary<string, object>>(key, _hash, null);
			if (items == null) return;
			foreach (var kvp in items) table[ConvertTo<int>(kvp.Key, key, _context)] = ConvertTo<int>(kvp.Value, key, _context);
		}

		/// <summary>Fills list with the objects of a JSON array (or of a JSON object's values), each made by create.</summary>
		public void Get<T>(List<T> list, string key, FuncD<Dictionary<string, object>, T> create)
		{
			object v;
			if (!_hash.TryGetValue(key, out v) || v == null) return;
			var items = v is Dictionary<string, object> ? ((Dictionary<string, object>)v).Values : (IEnumerable)v;
			foreach (Dictionary<string, object> item in items) list.Add(create(item));
		}

		public int GetInt(string key, int defaultValue = 0)
		{
			return JsonGetInt(key, _hash, defaultValue);
		}

		/// <summary>The items of a JSON array that pass filter, each made by create; empty when missing.</summary>
		public T[] GetArray<T, TJson>(string key, Predicate<TJson> filter, FuncD<TJson, T> create)
		{
			var res = new List<T>();
			var items = JsonTryGet<List<object>>(key, _hash, null);
			if (items != null)
				foreach (TJson item in items)
					if (filter == null || filter(item)) res.Add(create(item));
			return res.ToArray();
		}

		public T[] GetArray<T>(string key, Predicate<Dictionary<string, object>> filter, FuncD<Dictionary<string, object>, T> create)
		{
			return GetArray<T, Dictionary<string, object>>(key, filter, create);
		}
	}

	#region Reads

	public static T JsonGet<T>(string key, Dictionary<string, object> json)
	{
		object v;
		if (json == null || !json.TryGetValue(key, out v)) throw new KeyNotFoundException("JSON has no '" + key + "'");
		return ConvertTo<T>(v, key, null);
	}

	/// <summary>The value of key as T, defaultValue when missing or null.</summary>
	public static T JsonGet<T>(string key, Dictionary<string, object> json, T defaultValue)
	{
		object v;
		if (json == null || !json.TryGetValue(key, out v) || v == null) return defaultValue;
		return ConvertTo<T>(v, key, null);
	}

	/// <summary>As JsonGet, defaultValue also when the value is not a T.</summary>
	public static T JsonTryGet<T>(string key, Dictionary<string, object> json, T defaultValue)
	{
		try
		{
			return JsonGet(key, json, defaultValue);
		}
		catch (Exception)
		{
			return defaultValue;
		}
	}

	public static T JsonTryGet<T>(string key, Dictionary<string, object> json)
	{
		return JsonTryGet(key, json, default(T));
	}

	public static int JsonGetInt(string key, Dictionary<string, object> json)
	{
		return JsonGet<int>(key, json);
	}

	public static int JsonGetInt(string key, Dictionary<string, object> json, int defaultValue)
	{
		return JsonGet(key, json, defaultValue);
	}

	public static bool JsonGetBool(string key, Dictionary<string, object> json)
	{
		return JsonGet<bool>(key, json);
	}

	public static bool JsonGetBool(string key, Dictionary<string, object> json, bool defaultValue)
	{
		return JsonGet(key, json, defaultValue);
	}

	public static string JsonGetString(string key, Dictionary<string, object> json)
	{
		return JsonGet<string>(key, json);
	}

	public static string JsonGetString(string key, Dictionary<string, object> json, string defaultValue)
	{
		return JsonGet(key, json, defaultValue);
	}

	public static float JsonGetFloat(string key, Dictionary<string, object> json)
	{
		return JsonGet<float>(key, json);
	}

	public static float JsonGetFloat(string key, Dictionary<string, object> json, float defaultValue)
	{
		return JsonGet(key, json, defaultValue);
	}

	public static double JsonGetDouble(string key, Dictionary<string, object> json, double defaultValue)
	{
		return JsonGet(key, json, defaultValue);
	}

	/// <summary>A date written by JsonSaver.AddDate.</summary>
	public static DateTime JsonGetDate(string key, Dictionary<string, object> json, DateTime defaultValue)
	{
		return JsonTryGet(key, json, defaultValue);
	}

	/// <summary>The object at key; throws when missing.</summary>
	public static Dictionary<string, object> JsonGetHashtable(string key, Dictionary<string, object> json)
	{
		return JsonGet<Dictionary<string, object>>(key, json);
	}

	/// <summary>The object at key, null when json or the key is missing.</summary>
	public static Dictionary<string, object> JsonGetHashtableNT(string key, Dictionary<string, object> json)
	{
		return JsonTryGet<Dictionary<string, object>>(key, json, null);
	}

	/// <summary>The array at key, null when json or the key is missing.</summary>
	public static List<object> GetList(this Dictionary<string, object> json, string key)
	{
		return JsonTryGet<List<object>>(key, json, null);
	}

	/// <summary>The text at key, null when json or the key is missing (the arguments of an outside answer).</summary>
	public static string GetStr(this Dictionary<string, object> json, string key)
	{
		return JsonGet(key, json, (string)null);
	}

	/// <summary>The objects of the array at key, empty when json or the key is missing.</summary>
	public static List<Dictionary<string, object>> GetArr(this Dictionary<string, object> json, string key)
	{
		var res = new List<Dictionary<string, object>>();
		var items = GetList(json, key);
		if (items != null)
			foreach (var item in items) res.Add((Dictionary<string, object>)item);
		return res;
	}

	public static T Get<T>(Dictionary<string, object> json, string key)
	{
		return JsonGet(key, json, default(T));
	}

	/// <summary>The object at a path of keys joined by '/'.</summary>
	public static Dictionary<string, object> GetByPath(Dictionary<string, object> json, string path)
	{
		var res = json;
		foreach (var key in path.Split('/'))
			if (key.Length > 0) res = JsonGetHashtable(key, res);
		return res;
	}

	static T ConvertTo<T>(object v, string key, string context)
	{
		if (v is T) return (T)v;
		var type = typeof(T);
		var target = Nullable.GetUnderlyingType(type) ?? type;
		try
		{
			if (target == typeof(TimeSpan))
			{
				if (v is string && ((string)v).Contains(":")) return (T)(object)TimeSpan.Parse((string)v, CultureInfo.InvariantCulture);
				return (T)(object)TimeSpan.FromSeconds(Convert.ToDouble(v, CultureInfo.InvariantCulture));
			}
			if (target == typeof(DateTime))
			{
				double seconds;
				if (v is string && !double.TryParse((string)v, NumberStyles.Float, CultureInfo.InvariantCulture, out seconds))
					return (T)(object)DateTime.Parse((string)v, CultureInfo.InvariantCulture, DateTimeStyles.RoundtripKind);
				return (T)(object)Assets.Plugins.Common.Utils.CreateFromUnixTime(Convert.ToDouble(v, CultureInfo.InvariantCulture));
			}
			if (target.IsEnum)
				return (T)(v is string ? Enum.Parse(target, (string)v) : Enum.ToObject(target, Convert.ToInt64(v, CultureInfo.InvariantCulture)));
			if (target == typeof(int) && v is double)
				return (T)(object)(int)Math.Round((double)v);
			if (target == typeof(string) && (v is IDictionary || v is IList))
				return (T)(object)Serialize(v);
			if (v is IConvertible && typeof(IConvertible).IsAssignableFrom(target))
				return (T)Convert.ChangeType(v, target, CultureInfo.InvariantCulture);
		}
		catch (Exception ex)
		{
			if (ex is InvalidCastException) throw;
			throw new InvalidCastException(Describe(key, context) + ": cant read " + v + " as " + type.Name, ex);
		}
		throw new InvalidCastException(Describe(key, context) + ": " + v.GetType().Name + " is not " + type.Name);
	}

	static string Describe(string key, string context)
	{
		return "JSON '" + key + "'" + (context == null ? string.Empty : " of " + context);
	}

	#endregion

	#region Build, parse, write

	public static Dictionary<string, object> Make()
	{
		return new Dictionary<string, object>();
	}

	public static void Set(Dictionary<string, object> json, string key, object value)
	{
		json[key] = value;
	}

	/// <summary>Parses JSON text into Dictionary, List, long, double, string, bool or null.</summary>
	public static object Deserialize(string text)
	{
		using (var doc = JsonDocument.Parse(text))
			return ToObject(doc.RootElement);
	}

	/// <summary>The JSON object of the text; an empty one when the text is not a JSON object.</summary>
	public static Dictionary<string, object> DeserializeAlwaysDict(string text)
	{
		try
		{
			return Deserialize(text) as Dictionary<string, object> ?? new Dictionary<string, object>();
		}
		catch (Exception)
		{
			return new Dictionary<string, object>();
		}
	}

	static object ToObject(JsonElement e)
	{
		switch (e.ValueKind)
		{
			case JsonValueKind.Object:
				var dict = new Dictionary<string, object>();
				foreach (var p in e.EnumerateObject()) dict[p.Name] = ToObject(p.Value);
				return dict;
			case JsonValueKind.Array:
				var list = new List<object>();
				foreach (var item in e.EnumerateArray()) list.Add(ToObject(item));
				return list;
			case JsonValueKind.String:
				return e.GetString();
			case JsonValueKind.Number:
				long l;
				return e.TryGetInt64(out l) ? (object)l : e.GetDouble();
			case JsonValueKind.True:
				return true;
			case JsonValueKind.False:
				return false;
			default:
				return null;
		}
	}

	/// <summary>JSON text of a tree of dictionaries, lists and plain values (any other value as its text).</summary>
	public static string Serialize(object value)
	{
		return MiniJSON.Json.Serialize(value);
	}

	#endregion
}
