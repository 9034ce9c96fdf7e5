using System;
using System.Collections;
using System.Collections.Generic;

namespace Assets.Plugins.Common
{
	/// <summary>
	/// Named values of the game (flags, counters, texts) kept in the save: int, long, float, double,
	/// bool and string values; a DateTime is kept as its ToBinary long.
	/// </summary>
	public class NamedValues : IEnumerable<KeyValuePair<string, object>>
	{
		readonly Dictionary<string, object> _values = new Dictionary<string, object>();

		public void Set<T>(string name, T value)
		{
			_values[name] = value;
		}

		/// <summary>Takes all the values of other in place of these (a loaded save's values).</summary>
		public void ReplaceFrom(NamedValues other)
		{
			_values.Clear();
			foreach (var pair in other._values) _values[pair.Key] = pair.Value;
		}

		public void Set(string name, DateTime value)
		{
			_values[name] = value.ToBinary();
		}

		/// <summary>The value of name as T (a number converted to T's number type), defaultValue when there is none.</summary>
		public T Get<T>(string name, T defaultValue)
		{
			object value;
			if (!_values.TryGetValue(name, out value) || value == null) return defaultValue;
			if (value is T) return (T)value;
			try
			{
				return (T)Convert.ChangeType(value, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
			}
			catch (Exception)
			{
				return defaultValue;
			}
		}

		public int GetInt(string name, int defaultValue)
		{
			return Get(name, defaultValue);
		}

		public DateTime GetDateTime(string name, DateTime defaultValue)
		{
			return Contains(name) ? DateTime.FromBinary(Get(name, 0L)) : defaultValue;
		}

		/// <summary>Appends text to the string value of name.</summary>
		public void Append(string name, string text)
		{
			Set(name, Get(name, string.Empty) + text);
		}

		public bool Contains(string name)
		{
			return _values.ContainsKey(name);
		}

		public void Remove(string name)
		{
			_values.Remove(name);
		}

		public void Clear()
		{
			_values.Clear();
		}

		public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
		{
			return _values.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
