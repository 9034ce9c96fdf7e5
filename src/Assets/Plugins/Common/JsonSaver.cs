using System;
using System.Collections.Generic;
using System.Globalization;

namespace Assets.Plugins.Common
{
	/// <summary>
	/// Writes the save as plain JSON values: a saver stands for one object (Add, AddDict, AddList)
	/// or one list (AddListElement) of the tree that starts at Root. JsonUtils reads the tree back
	/// (a date as its round-trip text, an IntEx or an enum as its int).
	/// </summary>
	public class JsonSaver
	{
		readonly Dictionary<string, object> _dict;
		readonly List<object> _list;

		JsonSaver(Dictionary<string, object> dict, List<object> list)
		{
			_dict = dict;
			_list = list;
		}

		public static JsonSaver CreateRoot(Dictionary<string, object> root)
		{
			return new JsonSaver(root, null);
		}

		/// <summary>The object or list that this saver writes into.</summary>
		public object Root { get { return (object)_dict ?? _list; } }

		public void Add(string key, object value)
		{
			if (value is IntEx) value = ((IntEx)value).Val;
			else if (value is Enum) value = Convert.ToInt32(value);
			Dict()[key] = value;
		}

		public void AddDate(string key, DateTime value)
		{
			Add(key, value.ToString("o", CultureInfo.InvariantCulture));
		}

		public JsonSaver AddDict(string key)
		{
			var dict = new Dictionary<string, object>();
			Add(key, dict);
			return new JsonSaver(dict, null);
		}

		public JsonSaver AddList(string key)
		{
			var list = new List<object>();
			Add(key, list);
			return new JsonSaver(null, list);
		}

		/// <summary>Adds an object to this list, filled with the given key, value, key, value ... pairs.</summary>
		public JsonSaver AddListElement(params object[] keyValues)
		{
			if (_list == null) throw new InvalidOperationException("JsonSaver: AddListElement on an object");
			var dict = new Dictionary<string, object>();
			_list.Add(dict);
			var res = new JsonSaver(dict, null);
			for (var i = 0; i + 1 < keyValues.Length; i += 2) res.Add((string)keyValues[i], keyValues[i + 1]);
			return res;
		}

		Dictionary<string, object> Dict()
		{
			if (_dict == null) throw new InvalidOperationException("JsonSaver: Add on a list");
			return _dict;
		}
	}
}
