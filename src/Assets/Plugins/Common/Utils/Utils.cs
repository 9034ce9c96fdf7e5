using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.IO.Compression;
using System.Linq;
using System.Text;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Assets.Plugins.Common
{
	/// <summary>
	/// The game's common helpers: logging, formatting, collections, game objects, coroutines,
	/// files and the admin data loaders that ConfigFile plugs in. Several are also called as
	/// extension methods (transform.FindChildByName(...), dict.GetValueAlways(...)).
	/// </summary>
	public static partial class Utils
	{
		public const string StringEmpty = "";

		/// <summary>
		/// Key of the admin data files: a compressed file is the GZip of its UTF-8 text, every byte
		/// then XOR-ed with this key's UTF-8 bytes in turn (see DecodeCompressedToString).
		/// </summary>
		public const string SKBAD = "EvolutionAdminData";

		#region Log

		/// <summary>Logs the arguments joined by spaces, after the frame number and the game time.</summary>
		public static void Log(params object[] args)
		{
			Debug.Log(FrameInfo() + ParamsToString(args));
		}

		public static void LogWarning(params object[] args)
		{
			Debug.LogWarning(FrameInfo() + ParamsToString(args));
		}

		/// <summary>Logs without the frame prefix: usable from other threads and as a LogBase.LogAction.</summary>
		public static void LogNoFrameInfo(params object[] args)
		{
			Debug.Log(ParamsToString(args));
		}

		/// <summary>A log line that must always be written (start-up, failures); the same as Log.</summary>
		public static void LogForce(params object[] args)
		{
			Log(args);
		}

		public static void LogNoFrameInfoForce(params object[] args)
		{
			LogNoFrameInfo(args);
		}

		public static void LogToProfileApi(string text)
		{
			Debug.Log("[PROFILE] " + text);
		}

		static string FrameInfo()
		{
			return "[" + Time.frameCount + " " + Time.time.ToString("0.000", CultureInfo.InvariantCulture) + "] ";
		}

		public static string MessageAndStacktraceWithInners(this Exception ex)
		{
			return MessageAndStacktraceWithInners(ex, string.Empty, "\n", string.Empty);
		}

		/// <summary>Type, message and stack trace of the exception and of each inner one, each part after prefix, parts joined by separator.</summary>
		public static string MessageAndStacktraceWithInners(this Exception ex, string prefix, string separator, string suffix)
		{
			var sb = new StringBuilder();
			for (var e = ex; e != null; e = e.InnerException)
			{
				if (e != ex) sb.Append(separator).Append(prefix).Append("inner: ");
				else sb.Append(prefix);
				sb.Append(e.GetType().Name).Append(": ").Append(e.Message).Append(separator).Append(prefix).Append(e.StackTrace);
			}
			return sb.Append(suffix).ToString();
		}

		#endregion

		#region Text

		/// <summary>string.Format (the "text".F(...) extension form is Yarx.StringExtensions.F).</summary>
		public static string F(string format, params object[] args)
		{
			return string.Format(format, args);
		}

		/// <summary>string.Format that returns the format itself when the arguments do not fit it.</summary>
		public static string SafeF(this string format, params object[] args)
		{
			try
			{
				return string.Format(format, args);
			}
			catch (FormatException)
			{
				return format;
			}
		}

		/// <summary>The arguments joined by spaces; a list or array shows as [a, b, c].</summary>
		public static string ParamsToString(params object[] args)
		{
			if (args == null) return "null";
			return string.Join(" ", args.Select(a => ToString(a)).ToArray());
		}

		/// <summary>glueStart, then the items joined by jointSymbol (and one after the last if hasLastSplitter).</summary>
		public static string ParamsToString<T>(this IEnumerable<T> items, string glueStart, string jointSymbol, bool hasLastSplitter)
		{
			var sb = new StringBuilder(glueStart);
			var first = true;
			foreach (var item in items)
			{
				if (!first) sb.Append(jointSymbol);
				sb.Append(ToString(item));
				first = false;
			}
			if (hasLastSplitter && !first) sb.Append(jointSymbol);
			return sb.ToString();
		}

		/// <summary>The items, each as toString gives it, joined by jointSymbol.</summary>
		public static string ParamsToString<T>(IEnumerable<T> items, FuncD<T, string> toString, string jointSymbol)
		{
			return string.Join(jointSymbol, items.Select(x => toString(x)).ToArray());
		}

		/// <summary>Text of a value for ToString of the data classes: null as "null", a collection as [a, b].</summary>
		public static string ToString(object value)
		{
			if (value == null) return "null";
			if (value is string) return (string)value;
			if (value is IFormattable) return ((IFormattable)value).ToString(null, CultureInfo.InvariantCulture);
			var dict = value as IDictionary;
			if (dict != null)
			{
				var parts = new List<string>();
				foreach (DictionaryEntry e in dict) parts.Add(ToString(e.Key) + ":" + ToString(e.Value));
				return "{" + string.Join(", ", parts.ToArray()) + "}";
			}
			var list = value as IEnumerable;
			if (list != null) return "[" + string.Join(", ", list.Cast<object>().Select(x => ToString(x)).ToArray()) + "]";
			return value.ToString();
		}

		public static string ToString<T>(this IEnumerable<T> items)
		{
			return ToString((object)items);
		}

		public static string ToString<TKey, TValue>(Dictionary<TKey, TValue> dict)
		{
			return ToString((object)dict);
		}

		public static bool IsNonEmpty(this string text)
		{
			return !string.IsNullOrEmpty(text);
		}

		/// <summary>The last character of the text ('\0' for an empty text).</summary>
		public static char LastChar(this string text)
		{
			return string.IsNullOrEmpty(text) ? '\0' : text[text.Length - 1];
		}

		/// <summary>The text between the first start and the next end after it; null when either is missing.</summary>
		public static string SubstringBetween(this string text, string start, string end)
		{
			var from = text.IndexOf(start, StringComparison.Ordinal);
			if (from < 0) return null;
			from += start.Length;
			var to = text.IndexOf(end, from, StringComparison.Ordinal);
			return to < 0 ? null : text.Substring(from, to - from);
		}

		public static bool IsNumber(this char c)
		{
			return c >= '0' && c <= '9';
		}

		public static int TryParseAsInt(this string text, int defaultValue)
		{
			int res;
			return int.TryParse(text, NumberStyles.Integer, CultureInfo.InvariantCulture, out res) ? res : defaultValue;
		}

		/// <summary>The name cut to maxLength characters, ending with tail when cut.</summary>
		public static string TruncName(string name, int maxLength, string tail)
		{
			if (name == null || name.Length <= maxLength) return name;
			return name.Substring(0, Math.Max(0, maxLength - tail.Length)) + tail;
		}

		/// <summary>Decodes the %XX escapes of a name that the server sent escaped.</summary>
		public static string UnEscape(string text)
		{
			return string.IsNullOrEmpty(text) ? text : Uri.UnescapeDataString(text);
		}

		public static string GetHoursMinutesSecondText(TimeSpan time)
		{
			return string.Format("{0:D2}:{1:D2}:{2:D2}", (int)time.TotalHours, time.Minutes, time.Seconds);
		}

		#endregion

		#region Numbers and time

		public static int Clamp(int value, int min, int max)
		{
			return value < min ? min : (value > max ? max : value);
		}

		public static bool InRange(int value, int min, int max)
		{
			return value >= min && value <= max;
		}

		/// <summary>percent % of value.</summary>
		public static int GetPercent(this int value, int percent)
		{
			return (int)((long)value * percent / 100);
		}

		/// <summary>percent % of value.</summary>
		public static float GetPercent(this float value, int percent)
		{
			return value * percent / 100f;
		}

		/// <summary>percent % (fractional) of value.</summary>
		public static int GetPercent(this int value, double percent)
		{
			return (int)(value * percent / 100.0);
		}

		/// <summary>percent % of a protected value.</summary>
		public static int GetPercent(this IntEx value, int percent)
		{
			return GetPercent((int)value, percent);
		}

		/// <summary>value increased by percent %.</summary>
		public static int AddPercent(this int value, int percent)
		{
			return value + GetPercent(value, percent);
		}

		public static float GetNormalizedPercent(float percent)
		{
			return percent / 100f;
		}

		/// <summary>value / max, 0 when max is 0.</summary>
		public static float Normalize(float value, float max)
		{
			return max == 0 ? 0f : value / max;
		}

		public static double NormalizeD(double value, double sum)
		{
			return sum == 0 ? 0.0 : value / sum;
		}

		public static float FromMillisecondsToSeconds(this int milliseconds)
		{
			return milliseconds / 1000f;
		}

		public static TimeSpan MinutesToTimespan(float minutes)
		{
			return TimeSpan.FromMinutes(minutes);
		}

		static readonly DateTime UnixEpoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);

		public static double GetUnixTimeStampUtc(DateTime time)
		{
			return (time.ToUniversalTime() - UnixEpoch).TotalSeconds;
		}

		public static DateTime CreateFromUnixTime(double seconds)
		{
			return UnixEpoch.AddSeconds(seconds);
		}

		public static bool AlwaysFalse()
		{
			return false;
		}

		/// <summary>Uses a value only to evaluate it (a getter with effects).</summary>
		public static void DoNothing<T>(T value)
		{
		}

		#endregion

		#region Random

		/// <summary>An int in [min, max).</summary>
		public static int Random(int min, int max)
		{
			return UnityEngine.Random.Range(min, max);
		}

		/// <summary>
		/// Picks count indices by the weights probs (without picking one twice unless canRepeat) and
		/// calls onSelected(number of the pick, index) for each.
		/// </summary>
		public static void Random(int[] probs, int count, bool canRepeat, ActionD<int, int> onSelected)
		{
			var weights = (int[])probs.Clone();
			for (var number = 0; number < count; number++)
			{
				var total = 0;
				foreach (var w in weights) total += Math.Max(0, w);
				if (total <= 0) return;
				var roll = UnityEngine.Random.Range(0, total);
				var index = 0;
				for (; index < weights.Length; index++)
				{
					var w = Math.Max(0, weights[index]);
					if (roll < w) break;
					roll -= w;
				}
				if (!canRepeat) weights[index] = 0;
				onSelected(number, index);
			}
		}

		public static void Random<T>(this IList<T> items, FuncD<T, int> prob, int count, bool canRepeat, ActionD<int, int> onSelected)
		{
			Random(items.Select(x => prob(x)).ToArray(), count, canRepeat, onSelected);
		}

		/// <summary>One item picked by the weights prob, default when no weight is positive.</summary>
		public static T RandomSingle<T>(IList<T> items, FuncD<T, int> prob)
		{
			var res = default(T);
			Random(items, prob, 1, false, (number, index) => res = items[index]);
			return res;
		}

		public static T GetRandom<T>(this IList<T> items)
		{
			if (items == null || items.Count == 0) return default(T);
			return items[UnityEngine.Random.Range(0, items.Count)];
		}

		public static void ShuffleInPlace<T>(this IList<T> items)
		{
			for (var i = items.Count - 1; i > 0; i--)
			{
				var j = UnityEngine.Random.Range(0, i + 1);
				var t = items[i];
				items[i] = items[j];
				items[j] = t;
			}
		}

		#endregion

		#region Collections

		public static T Find<T>(this IEnumerable<T> items, FuncD<T, bool> match)
		{
			if (items != null)
				foreach (var item in items)
					if (match(item)) return item;
			return default(T);
		}

		/// <summary>The first item from index start on that matches, default when none.</summary>
		public static T Find<T>(this T[] items, int start, FuncD<T, bool> match)
		{
			for (int i = Math.Max(start, 0); items != null && i < items.Length; i++)
				if (match(items[i])) return items[i];
			return default(T);
		}

		/// <summary>The last item at index start or before that matches, default when none.</summary>
		public static T FindReverse<T>(this T[] items, int start, FuncD<T, bool> match)
		{
			for (int i = items == null ? -1 : Math.Min(start, items.Length - 1); i >= 0; i--)
				if (match(items[i])) return items[i];
			return default(T);
		}

		/// <summary>The item whose key is nearest: distance gives a key's distance, negative for keys that do not count; default when none counts.</summary>
		public static T GetNearest<T>(this IEnumerable<T> items, FuncD<T, int> key, FuncD<int, int> distance)
		{
			var result = default(T);
			var best = -1;
			if (items != null)
				foreach (var item in items)
				{
					var d = distance(key(item));
					if (d >= 0 && (best < 0 || d < best))
					{
						best = d;
						result = item;
					}
				}
			return result;
		}

		public static int IndexOf<T>(this IEnumerable<T> items, FuncD<T, bool> match)
		{
			var i = 0;
			foreach (var item in items)
			{
				if (match(item)) return i;
				i++;
			}
			return -1;
		}

		public static int IndexOf<T>(IEnumerable<T> items, T value)
		{
			return IndexOf(items, x => EqualityComparer<T>.Default.Equals(x, value));
		}

		public static bool Contains<T>(IEnumerable<T> items, T value)
		{
			return IndexOf(items, value) >= 0;
		}

		/// <summary>Adds value when the list does not hold it yet; true when added.</summary>
		public static bool AddUnique<T>(this List<T> list, T value)
		{
			if (list.Contains(value)) return false;
			list.Add(value);
			return true;
		}

		public static TResult[] ConvertAll<T, TResult>(this IEnumerable<T> items, FuncD<T, TResult> convert)
		{
			return items.Select(x => convert(x)).ToArray();
		}

		public static List<T> MakeList<T>(this IEnumerable<T> items)
		{
			return new List<T>(items);
		}

		/// <summary>A new list of the items that match.</summary>
		public static List<T> MakeList<T>(this IEnumerable<T> items, FuncD<T, bool> match)
		{
			return items.Where(x => match(x)).ToList();
		}

		/// <summary>A new list of the items, each as convert gives it.</summary>
		public static List<TResult> MakeList<T, TResult>(this IEnumerable<T> items, FuncD<T, TResult> convert)
		{
			return items.Select(x => convert(x)).ToList();
		}

		public static int Sum<T>(IEnumerable<T> items, FuncD<T, int> value)
		{
			var sum = 0;
			foreach (var item in items) sum += value(item);
			return sum;
		}

		/// <summary>The largest value, 0 for no items.</summary>
		public static int Max<T>(IEnumerable<T> items, FuncD<T, int> value)
		{
			var any = false;
			var max = 0;
			foreach (var item in items)
			{
				var v = value(item);
				if (!any || v > max) max = v;
				any = true;
			}
			return max;
		}

		/// <summary>The item with the largest value (the first of equals), default for no items.</summary>
		public static T FindMax<T>(IEnumerable<T> items, FuncD<T, float> value)
		{
			var res = default(T);
			var any = false;
			var max = 0f;
			foreach (var item in items)
			{
				var v = value(item);
				if (!any || v > max)
				{
					max = v;
					res = item;
				}
				any = true;
			}
			return res;
		}

		/// <summary>Sorts in place keeping the order of equal items.</summary>
		public static void Sort<T>(IList<T> items, Comparison<T> comparison)
		{
			var sorted = items.Select((x, i) => new KeyValuePair<int, T>(i, x)).ToList();
			sorted.Sort((a, b) =>
			{
				var c = comparison(a.Value, b.Value);
				return c != 0 ? c : a.Key.CompareTo(b.Key);
			});
			for (var i = 0; i < sorted.Count; i++) items[i] = sorted[i].Value;
		}

		public static void BubbleSort<T>(IList<T> items, Comparison<T> comparison)
		{
			for (var i = 0; i < items.Count; i++)
				for (var j = 0; j < items.Count - 1 - i; j++)
					if (comparison(items[j], items[j + 1]) > 0)
					{
						var t = items[j];
						items[j] = items[j + 1];
						items[j + 1] = t;
					}
		}

		public static void IncValue<TKey>(Dictionary<TKey, int> counts, TKey key)
		{
			int n;
			counts.TryGetValue(key, out n);
			counts[key] = n + 1;
		}

		/// <summary>Adds count to the value of key (0 when there is none).</summary>
		public static void AddValue<TKey>(this Dictionary<TKey, int> counts, TKey key, int count)
		{
			int n;
			counts.TryGetValue(key, out n);
			counts[key] = n + count;
		}

		/// <summary>The value of key, or defaultValue when there is none.</summary>
		public static TValue GetValueAlways<TKey, TValue>(this Dictionary<TKey, TValue> dict, TKey key, TValue defaultValue = default(TValue))
		{
			TValue value;
			return dict.TryGetValue(key, out value) ? value : defaultValue;
		}

		public static TValue FirstOrDefaultValue<TKey, TValue>(this Dictionary<TKey, TValue> dict)
		{
			foreach (var kvp in dict) return kvp.Value;
			return default(TValue);
		}

		public static TValue FirstOrDefaultValue<TKey, TValue>(this Dictionary<TKey, TValue> dict, FuncD<TValue, bool> match)
		{
			foreach (var kvp in dict)
				if (match(kvp.Value)) return kvp.Value;
			return default(TValue);
		}

		/// <summary>The key of the first value that matches, default when none.</summary>
		public static TKey FindKey<TKey, TValue>(this Dictionary<TKey, TValue> dict, FuncD<TValue, bool> match)
		{
			foreach (var kvp in dict)
				if (match(kvp.Value)) return kvp.Key;
			return default(TKey);
		}

		public static TKey FindKey<TKey, TValue>(this Dictionary<TKey, TValue> dict, TValue value)
		{
			return FindKey(dict, x => EqualityComparer<TValue>.Default.Equals(x, value));
		}

		/// <summary>The pair at position index in the dictionary's order, default when out of range.</summary>
		public static KeyValuePair<TKey, TValue> GetElement<TKey, TValue>(this Dictionary<TKey, TValue> dict, int index)
		{
			foreach (var kvp in dict)
				if (index-- == 0) return kvp;
			return default(KeyValuePair<TKey, TValue>);
		}

		public static List<T> Clone<T>(List<T> list)
		{
			return new List<T>(list);
		}

		public static Dictionary<TKey, TValue> Clone<TKey, TValue>(Dictionary<TKey, TValue> dict)
		{
			return new Dictionary<TKey, TValue>(dict);
		}

		#endregion

		#region Server data links

		/// <summary>The entry of a link id in its table; id 0 is no link. A missing entry is logged and gives null.</summary>
		public static T GetFrom<T>(this Dictionary<int, T> table, int id, string name)
		{
			if (id == 0) return default(T);
			T value;
			if (table.TryGetValue(id, out value)) return value;
			LogWarning("GetFrom: no", typeof(T).Name, id, "for", name);
			return default(T);
		}

		public static T GetFrom<T>(this global::ServerData.ServerDataEntry owner, Dictionary<int, T> table, int id, string name)
		{
			if (id == 0) return default(T);
			T value;
			if (table.TryGetValue(id, out value)) return value;
			LogWarning("GetFrom: no", typeof(T).Name, id, "for", name, "of", owner.GetType().Name, owner.Id);
			return default(T);
		}

		/// <summary>Whether a link id is none (0) or names an entry of the table.</summary>
		public static bool IsGetFromValid<T>(this Dictionary<int, T> table, int id, string name)
		{
			if (id == 0 || table.ContainsKey(id)) return true;
			LogWarning("Invalid link", name, "to", typeof(T).Name, id);
			return false;
		}

		#endregion

		#region Dispose

		public static void Dispose(IDisposable obj)
		{
			if (obj != null) obj.Dispose();
		}

		public static void DisposeAndSetNull<T>(ref T obj) where T : class, IDisposable
		{
			if (obj != null) obj.Dispose();
			obj = null;
		}

		/// <summary>Disposes the subscriptions (none when null); a disposed CompositeDisposable drops what is added later.</summary>
		public static void DisposeAndSetNull(this Yarx.CompositeDisposable subscriptions)
		{
			if (subscriptions != null) subscriptions.Dispose();
		}

		public static void CallDisposeForeach<T>(this IEnumerable<T> items) where T : IDisposable
		{
			if (items == null) return;
			foreach (var item in items.ToList())
				if (item != null) item.Dispose();
		}

		public static T TakeAndSetNull<T>(ref T obj) where T : class
		{
			var res = obj;
			obj = null;
			return res;
		}

		#endregion

		#region Game objects

		public static Object LoadResource(string path)
		{
			var res = Resources.Load(path);
			if (res == null) LogWarning("LoadResource: not found", path);
			return res;
		}

		public static Object LoadResource(string path, Type type)
		{
			var res = Resources.Load(path, type);
			if (res == null) LogWarning("LoadResource: not found", path, type.Name);
			return res;
		}

		/// <summary>Shows the sprite named spriteName of the sprite's atlas, sized to it in pixels when makePixelPerfect.</summary>
		public static void SetSprite(this UISprite sprite, string spriteName, bool makePixelPerfect = true)
		{
			sprite.spriteName = spriteName;
			if (makePixelPerfect) sprite.MakePixelPerfect();
		}

		/// <summary>
		/// An instance of the prefab under parent (keeping the prefab's local position, rotation and
		/// scale), named name unless that is empty; activate makes it active.
		/// </summary>
		public static GameObject MakeGameObj(this GameObject prefab, Transform parent = null, string name = "", bool activate = false)
		{
			var go = (GameObject)Object.Instantiate(prefab);
			if (parent != null)
			{
				var t = go.transform;
				t.SetParent(parent, false);
				t.localPosition = prefab.transform.localPosition;
				t.localRotation = prefab.transform.localRotation;
				t.localScale = prefab.transform.localScale;
			}
			if (!string.IsNullOrEmpty(name)) go.name = name;
			if (activate) go.SetActive(true);
			return go;
		}

		public static GameObject MakeGameObj(this GameObject prefab, bool activate)
		{
			return MakeGameObj(prefab, null, string.Empty, activate);
		}

		public static GameObject MakeGameObj(string prefabPath, Transform parent = null, string name = "")
		{
			var prefab = LoadResource(prefabPath) as GameObject;
			return prefab == null ? null : MakeGameObj(prefab, parent, name);
		}

		/// <summary>A new empty object under parent at its origin.</summary>
		public static GameObject NewGameObj(Transform parent, string name)
		{
			var go = new GameObject(name);
			go.transform.SetParent(parent, false);
			return go;
		}

		/// <summary>The first object named name in the tree under t (t excluded), depth first.</summary>
		public static Transform FindChildByName(this Transform t, string name, bool warnIfMissing = false)
		{
			foreach (Transform child in t)
			{
				if (child.name == name) return child;
				var found = FindChildByName(child, name);
				if (found != null) return found;
			}
			if (warnIfMissing) LogWarning("FindChildByName: no", name, "under", t.name);
			return null;
		}

		/// <summary>The objects whose name contains namePart, in the whole tree under t or only among its children.</summary>
		public static List<Transform> FindChildsByNamePart(Transform t, string namePart, bool recursive = true)
		{
			var res = new List<Transform>();
			foreach (Transform child in t)
			{
				if (child.name.Contains(namePart)) res.Add(child);
				if (recursive) res.AddRange(FindChildsByNamePart(child, namePart, true));
			}
			return res;
		}

		/// <summary>The object at a path of names from a scene root.</summary>
		public static Transform FindByPath(string[] path)
		{
			var go = GameObject.Find(string.Join("/", path));
			return go == null ? null : go.transform;
		}

		public static T FindObject<T>() where T : Object
		{
			return Object.FindObjectOfType<T>();
		}

		public static T FindFirstObject<T>(FuncD<T, bool> match) where T : Object
		{
			return Find(Object.FindObjectsOfType<T>(), match);
		}

		public static void Destroy<T>(ref T obj) where T : Object
		{
			if (obj != null) Object.Destroy(obj);
			obj = null;
		}

		public static void DestroyAllGameObjectsThenClear<T>(List<T> items) where T : Component
		{
			foreach (var item in items)
				if (item != null) Object.Destroy(item.gameObject);
			items.Clear();
		}

		public static Matrix4x4 GetLocalMatrix(Transform t)
		{
			return Matrix4x4.TRS(t.localPosition, t.localRotation, t.localScale);
		}

		/// <summary>The scale shrunk evenly so that its x and y fit into frame.</summary>
		public static Vector3 SqueezeIntoFrame(Vector3 scale, Vector2 frame)
		{
			var k = 1f;
			if (scale.x > frame.x && scale.x > 0) k = Math.Min(k, frame.x / scale.x);
			if (scale.y > frame.y && scale.y > 0) k = Math.Min(k, frame.y / scale.y);
			return new Vector3(scale.x * k, scale.y * k, scale.z);
		}

		/// <summary>The pivot raised to the highest point of the bones, in root's space.</summary>
		public static Vector3 CalculateTop(Transform root, Transform bones, Vector3 pivot)
		{
			var top = pivot.y;
			if (bones != null)
			{
				var stack = new Stack<Transform>();
				stack.Push(bones);
				while (stack.Count > 0)
				{
					var t = stack.Pop();
					top = Math.Max(top, root.InverseTransformPoint(t.position).y);
					foreach (Transform c in t) stack.Push(c);
				}
			}
			return new Vector3(pivot.x, top, pivot.z);
		}

		/// <summary>Where the ray enters (t0) and leaves (t1) the sphere; false when it misses.</summary>
		public static bool RayCastSphere(Ray ray, Vector3 center, float radius, out float t0, out float t1)
		{
			var oc = ray.origin - center;
			var b = Vector3.Dot(oc, ray.direction);
			var c = Vector3.Dot(oc, oc) - radius * radius;
			var d = b * b - c;
			if (d < 0)
			{
				t0 = t1 = 0;
				return false;
			}
			var s = Mathf.Sqrt(d);
			t0 = -b - s;
			t1 = -b + s;
			return true;
		}

		/// <summary>The time of the curve's last key.</summary>
		public static float GetDuration(AnimationCurve curve)
		{
			return curve == null || curve.length == 0 ? 0f : curve[curve.length - 1].time;
		}

		#endregion

		#region Sprites

		/// <summary>
		/// Sizes a sprite (NGUI 2: its local scale) into box keeping the picture's aspect: fill covers the box
		/// (a zero side of the box is free), else the picture fits inside it; onlyShrink leaves a picture
		/// smaller than the box at its size; fromPicture starts from the picture's pixel size, else from
		/// the sprite's present size.
		/// </summary>
		public static void StretchSprite(this UISprite sprite, Vector2 box, bool fill = false, bool onlyShrink = false, bool fromPicture = true)
		{
			if (sprite == null)
				return;
			if (fromPicture)
				sprite.MakePixelPerfect();
			Stretch(sprite.transform, box, fill, onlyShrink);
		}

		public static void StretchTexture(this UITexture texture, Vector2 box, bool fill = false, bool onlyShrink = false, bool fromPicture = true)
		{
			if (texture == null)
				return;
			if (fromPicture)
				texture.MakePixelPerfect();
			Stretch(texture.transform, box, fill, onlyShrink);
		}

		/// <summary>The first of the atlases that holds the named sprite, or null.</summary>
		public static UIAtlas GetAtlasWithSprite(this IEnumerable<UIAtlas> atlases, string spriteName)
		{
			if (atlases == null)
				return null;
			foreach (var atlas in atlases)
				if (atlas != null && atlas.GetSprite(spriteName) != null)
					return atlas;
			return null;
		}

		/// <summary>Covers the whole screen with the sprite (a background), keeping its aspect.</summary>
		public static void StretchScreenSprite(this UISprite sprite)
		{
			StretchSprite(sprite, new Vector2(UICamera.ScreenWidth2D, UICamera.ScreenHeight2D), true);
		}

		static void Stretch(Transform t, Vector2 box, bool fill, bool onlyShrink)
		{
			var size = t.localScale;
			if (size.x <= 0f || size.y <= 0f)
				return;
			var kx = box.x > 0f ? box.x / size.x : -1f;
			var ky = box.y > 0f ? box.y / size.y : -1f;
			float k;
			if (kx < 0f && ky < 0f)
				return;
			else if (kx < 0f)
				k = ky;
			else if (ky < 0f)
				k = kx;
			else
				k = fill ? Mathf.Max(kx, ky) : Mathf.Min(kx, ky);
			if (onlyShrink && k > 1f)
				k = 1f;
			t.localScale = new Vector3(size.x * k, size.y * k, size.z);
		}

		#endregion

		#region Coroutines

		public static Coroutine StartDelayedCoroutine(MonoBehaviour mono, float seconds, ActionD action)
		{
			return mono.StartCoroutine(DoSecondsLater(mono, seconds, action));
		}

		public static Coroutine StartEndOfFrameDelayedCoroutine(MonoBehaviour mono, ActionD action)
		{
			return mono.StartCoroutine(DoAtEndOfFrame(action));
		}

		static IEnumerator DoAtEndOfFrame(ActionD action)
		{
			yield return new WaitForEndOfFrame();
			action();
		}

		/// <summary>A routine for mono.StartCoroutine that calls action after the given seconds.</summary>
		public static IEnumerator DoSecondsLater(MonoBehaviour mono, float seconds, ActionD action)
		{
			yield return new WaitForSeconds(seconds);
			action();
		}

		/// <summary>A routine for mono.StartCoroutine that calls action after the given frames.</summary>
		public static IEnumerator DoFramesLater(MonoBehaviour mono, int frames, ActionD action)
		{
			for (var i = 0; i < frames; i++) yield return null;
			action();
		}

		public static IEnumerator DoFrameLater(MonoBehaviour mono, ActionD action)
		{
			return DoFramesLater(mono, 1, action);
		}

		/// <summary>
		/// Downloads getPath(item) for each item in turn, giving up on one after timeoutMs; calls
		/// onLoaded or onError for each, then onFinished.
		/// </summary>
		public static void WWWsLoad(MonoBehaviour mono, IEnumerable<object> items, int timeoutMs, FuncD<object, string> getPath,
			ActionD<object, WWW> onLoaded, ActionD<object, string> onError, ActionD onFinished)
		{
			mono.StartCoroutine(WWWsLoadRoutine(items.ToList(), timeoutMs, getPath, onLoaded, onError, onFinished));
		}

		static IEnumerator WWWsLoadRoutine(List<object> items, int timeoutMs, FuncD<object, string> getPath,
			ActionD<object, WWW> onLoaded, ActionD<object, string> onError, ActionD onFinished)
		{
			foreach (var item in items)
			{
				var www = new WWW(getPath(item));
				var until = Time.realtimeSinceStartup + timeoutMs / 1000f;
				while (!www.isDone && Time.realtimeSinceStartup < until) yield return null;
				if (!www.isDone) onError(item, "timeout " + www.url);
				else if (!string.IsNullOrEmpty(www.error)) onError(item, www.error);
				else onLoaded(item, www);
			}
			onFinished();
		}

		#endregion

		#region Files and admin data

		/// <summary>Joins path or URL parts with single slashes.</summary>
		public static string CombinePath(params string[] parts)
		{
			var sb = new StringBuilder();
			foreach (var part in parts)
			{
				if (string.IsNullOrEmpty(part)) continue;
				if (sb.Length == 0) sb.Append(part.TrimEnd('/', '\\'));
				else sb.Append('/').Append(part.Trim('/', '\\'));
			}
			return sb.ToString();
		}

		public static string RemoveExtension(string path)
		{
			var ext = Path.GetExtension(path);
			return string.IsNullOrEmpty(ext) ? path : path.Substring(0, path.Length - ext.Length);
		}

		/// <summary>Creates the folder that will hold the file at path.</summary>
		public static void CreateFilePath(string path)
		{
			var dir = Path.GetDirectoryName(path);
			if (!string.IsNullOrEmpty(dir)) Directory.CreateDirectory(dir);
		}

		public static void CreateDirectoryPath(string path)
		{
			Directory.CreateDirectory(path);
		}

		public static void WriteAllText(string path, string text)
		{
			File.WriteAllText(path, text);
		}

		public static void WriteAllBytes(string path, byte[] data)
		{
			File.WriteAllBytes(path, data);
		}

		public static byte[] ReadFully(Stream input)
		{
			using (var ms = new MemoryStream())
			{
				input.CopyTo(ms);
				return ms.ToArray();
			}
		}

		/// <summary>The text of an admin compressed file: XOR with the key's bytes in turn, then GZip, then UTF-8.</summary>
		public static string DecodeCompressedToString(byte[] data, string key)
		{
			var k = Encoding.UTF8.GetBytes(key);
			var plain = new byte[data.Length];
			for (var i = 0; i < data.Length; i++) plain[i] = (byte)(data[i] ^ k[i % k.Length]);
			using (var gz = new GZipStream(new MemoryStream(plain), CompressionMode.Decompress))
				return Encoding.UTF8.GetString(ReadFully(gz));
		}

		/// <summary>The text of a TextAsset under Resources (path without Unity's last extension), null when missing.</summary>
		public static string LoadTextFromResources(string path)
		{
			var asset = Resources.Load<TextAsset>(path);
			return asset == null ? null : asset.text;
		}

		public static byte[] LoadBinaryFromResources(string path)
		{
			var asset = Resources.Load<TextAsset>(path);
			return asset == null ? null : asset.bytes;
		}

		public static void LoadTextFromResources(MonoBehaviour go, string path, ActionD<string> onSuccess, ActionD<string> onError)
		{
			var text = LoadTextFromResources(RemoveExtension(path));
			if (text == null) onError("LoadTextFromResources failed cant load file " + path);
			else onSuccess(text);
		}

		public static void LoadFilesFromResources(MonoBehaviour go, IEnumerable<string> pathes, FuncD<int, bool> isBinary,
			ActionD<int, string, byte[]> onSuccessFile, ActionD onSuccess, ActionD<string> onError)
		{
			var i = 0;
			foreach (var path in pathes)
			{
				var asset = Resources.Load<TextAsset>(RemoveExtension(path));
				if (asset == null)
				{
					onError("LoadFilesFromResources failed cant load file " + path);
					return;
				}
				if (isBinary(i)) onSuccessFile(i, null, asset.bytes);
				else onSuccessFile(i, asset.text, null);
				++i;
			}
			onSuccess();
		}

		public static void LoadTextFromDevice(MonoBehaviour go, string path, ActionD<string> onSuccess, ActionD<string> onError)
		{
			if (!File.Exists(path)) onError("LoadTextFromDevice no file " + path);
			else onSuccess(File.ReadAllText(path));
		}

		public static void LoadFilesFromDevice(MonoBehaviour go, IEnumerable<string> pathes, FuncD<int, bool> isBinary,
			ActionD<int, string, byte[]> onSuccessFile, ActionD onSuccess, ActionD<string> onError)
		{
			LoadFilesFromDevice(pathes, isBinary, onSuccessFile, onSuccess, onError, false);
		}

		/// <summary>As LoadFilesFromDevice, the text files being admin compressed ones.</summary>
		public static void LoadAdminCompressedFilesFromDevice(MonoBehaviour go, IEnumerable<string> pathes, FuncD<int, bool> isBinary,
			ActionD<int, string, byte[]> onSuccessFile, ActionD onSuccess, ActionD<string> onError)
		{
			LoadFilesFromDevice(pathes, isBinary, onSuccessFile, onSuccess, onError, true);
		}

		static void LoadFilesFromDevice(IEnumerable<string> pathes, FuncD<int, bool> isBinary,
			ActionD<int, string, byte[]> onSuccessFile, ActionD onSuccess, ActionD<string> onError, bool compressedText)
		{
			var i = 0;
			foreach (var path in pathes)
			{
				if (!File.Exists(path))
				{
					onError("LoadFilesFromDevice no file " + path);
					return;
				}
				if (isBinary(i)) onSuccessFile(i, null, File.ReadAllBytes(path));
				else if (compressedText) onSuccessFile(i, DecodeCompressedToString(File.ReadAllBytes(path), SKBAD), null);
				else onSuccessFile(i, File.ReadAllText(path), null);
				++i;
			}
			onSuccess();
		}

		public static void LoadTextFromInternet(MonoBehaviour go, string url, ActionD<string> onSuccess, ActionD<string> onError)
		{
			go.StartCoroutine(LoadFromInternet(url, www => onSuccess(www.text), onError));
		}

		/// <summary>Downloads an admin compressed file and hands on its text.</summary>
		public static void LoadAdminBinaryTextFromInternet(MonoBehaviour go, string url, ActionD<string> onSuccess, ActionD<string> onError)
		{
			go.StartCoroutine(LoadFromInternet(url, www => onSuccess(DecodeCompressedToString(www.bytes, SKBAD)), onError));
		}

		public static void LoadFilesFromInternet(MonoBehaviour go, IEnumerable<string> pathes, FuncD<int, bool> isBinary,
			ActionD<int, string, byte[]> onSuccessFile, ActionD onSuccess, ActionD<string> onError)
		{
			go.StartCoroutine(LoadFilesFromInternet(pathes.ToList(), isBinary, onSuccessFile, onSuccess, onError));
		}

		static IEnumerator LoadFilesFromInternet(List<string> urls, FuncD<int, bool> isBinary,
			ActionD<int, string, byte[]> onSuccessFile, ActionD onSuccess, ActionD<string> onError)
		{
			for (var i = 0; i < urls.Count; i++)
			{
				var www = new WWW(urls[i]);
				while (!www.isDone) yield return null;
				if (!string.IsNullOrEmpty(www.error))
				{
					onError("LoadFilesFromInternet failed " + urls[i] + " " + www.error);
					yield break;
				}
				if (isBinary(i)) onSuccessFile(i, null, www.bytes);
				else onSuccessFile(i, www.text, null);
			}
			onSuccess();
		}

		static IEnumerator LoadFromInternet(string url, ActionD<WWW> onLoaded, ActionD<string> onError)
		{
			var www = new WWW(url);
			while (!www.isDone) yield return null;
			if (!string.IsNullOrEmpty(www.error)) onError("load failed " + url + " " + www.error);
			else onLoaded(www);
		}

		/// <summary>A loader that fails at once (a source switched off).</summary>
		public static void LoadTextFromAlwaysError(MonoBehaviour go, string path, ActionD<string> onSuccess, ActionD<string> onError)
		{
			onError("source is off: " + path);
		}

		public static void LoadTextsFromAlwaysError(MonoBehaviour go, IEnumerable<string> pathes, FuncD<int, bool> isBinary,
			ActionD<int, string, byte[]> onSuccessFile, ActionD onSuccess, ActionD<string> onError)
		{
			onError("source is off");
		}

		#endregion

	}
}
