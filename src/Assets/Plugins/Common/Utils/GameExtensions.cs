using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Plugins.Common
{
	// Small helpers the game calls as methods of the engine's and the framework's types.
	public static class GameExtensions
	{
		/// <summary>A server time stamp (seconds since 1970, carried in the ticks) as a UTC date.</summary>
		public static DateTime FromUnixTimeStamp(this DateTime stamp)
		{
			return DateTime.SpecifyKind(DateTime.UnixEpoch.AddSeconds(stamp.Ticks), DateTimeKind.Utc);
		}

		public static TKey FirstOrDefaultKey<TKey, TValue>(this Dictionary<TKey, TValue> table)
		{
			foreach (var pair in table)
				return pair.Key;
			return default(TKey);
		}

		/// <summary>Puts the object and all below it on the layer.</summary>
		public static void SetLayerRecursively(this GameObject go, int layer)
		{
			go.layer = layer;
			foreach (Transform child in go.transform)
				child.gameObject.SetLayerRecursively(layer);
		}

		/// <summary>Adds an object element to an object of the save, keyed by its index (readers take the object's values).</summary>
		public static JsonSaver AddDictElement(this JsonSaver dict)
		{
			return dict.AddDict(((Dictionary<string, object>)dict.Root).Count.ToString());
		}

		public static string GetStr(this Dictionary<string, object> json, string key)
		{
			return JsonUtils.JsonGetString(key, json, null);
		}

		public static List<object> GetList(this Dictionary<string, object> json, string key)
		{
			return JsonUtils.GetList(json, key);
		}

		/// <summary>The list under key as its objects.</summary>
		public static List<Dictionary<string, object>> GetArr(this Dictionary<string, object> json, string key)
		{
			var list = JsonUtils.GetList(json, key);
			if (list == null)
				return null;
			var result = new List<Dictionary<string, object>>();
			foreach (var item in list)
			{
				var dict = item as Dictionary<string, object>;
				if (dict != null)
					result.Add(dict);
			}
			return result;
		}

		/// <summary>A copy of the items with those that match replaced.</summary>
		public static string[] ReplaceIf(this string[] items, Func<string, bool> match, Func<string, string> replace)
		{
			var result = new string[items.Length];
			for (var i = 0; i < items.Length; i++)
				result[i] = match(items[i]) ? replace(items[i]) : items[i];
			return result;
		}
	}
}
