// Stand-in for Unity's services (Unity engine, not rebuilt): Time on a fixed step a frame, Debug to the
// console and the log callback, Application (levels, paths), Screen, Input (fed by the host),
// PlayerPrefs in the user's data folder, yield instructions, WWW over HTTP.
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.Json;
using System.Threading.Tasks;
using UnityEngine.StandIn;

namespace UnityEngine
{
	public static class Time
	{
		public const float Step = 1f / 30f;
		public static float deltaTime { get; private set; }
		public static float time { get; private set; }
		public static float timeScale { get; set; } = 1f;
		public static float realtimeSinceStartup { get; private set; }
		public static float unscaledTime { get { return realtimeSinceStartup; } }
		public static float unscaledDeltaTime { get { return Step; } }
		public static float fixedDeltaTime { get; set; } = 0.02f;
		public static float timeSinceLevelLoad { get { return time; } }
		public static int frameCount { get; private set; }

		/// <summary>
		/// Each frame adds the fixed Step of one thirtieth of a second, times timeScale, however
		/// long the frame really took, while Unity measures deltaTime from the clock;
		/// realtimeSinceStartup likewise grows by Step a frame here, not by wall time.
		/// </summary>
		internal static void Advance()
		{
			frameCount++;
			deltaTime = Step * timeScale;
			time += deltaTime;
			realtimeSinceStartup += Step;
		}
		internal static void Restart() { frameCount = 0; time = 0; realtimeSinceStartup = 0; deltaTime = 0; timeScale = 1f; }
	}

	public enum LogType { Error = 0, Assert = 1, Warning = 2, Log = 3, Exception = 4 }

	public static class Debug
	{
		internal static event Application.LogCallback Logged;
		public static bool isDebugBuild { get { return true; } }

		static void Write(LogType type, object message, string stack = "")
		{
			var text = message == null ? "Null" : message.ToString();
			Console.WriteLine((type == LogType.Log ? "" : "[" + type + "] ") + text);
			if (type == LogType.Exception && !string.IsNullOrEmpty(stack)) Console.WriteLine(stack);
			// Unity reports a log handler's own exception on the console and goes on.
			try { Logged?.Invoke(text, stack, type); }
			catch (Exception e) { Console.WriteLine("[Exception] in a log callback: " + e.GetType().Name + ": " + e.Message + Environment.NewLine + e.StackTrace); }
		}
		public static void Log(object message) { Write(LogType.Log, message); }
		/// <summary>
		/// The context is dropped in this stub, while Unity uses it to point out the object in the
		/// editor.
		/// </summary>
		public static void Log(object message, Object context) { Write(LogType.Log, message); }
		public static void LogWarning(object message) { Write(LogType.Warning, message); }
		public static void LogWarning(object message, Object context) { Write(LogType.Warning, message); }
		public static void LogError(object message) { Write(LogType.Error, message); }
		public static void LogError(object message, Object context) { Write(LogType.Error, message); }
		public static void LogException(Exception exception) { Write(LogType.Exception, exception.GetType().Name + ": " + exception.Message, exception.StackTrace ?? ""); }
		public static void LogException(Exception exception, Object context) { LogException(exception); }
		/// <summary>
		/// DrawLine, DrawRay, Break and DebugBreak do nothing here, while Unity draws the lines in
		/// the Scene view and pauses the editor.
		/// </summary>
		public static void DrawLine(Vector3 start, Vector3 end, Color color = default(Color), float duration = 0f) { }
		public static void DrawRay(Vector3 start, Vector3 dir, Color color = default(Color), float duration = 0f) { }
		public static void Break() { }
		public static void DebugBreak() { }
	}

	public enum RuntimePlatform { OSXEditor = 0, OSXPlayer = 1, WindowsPlayer = 2, WindowsEditor = 7, IPhonePlayer = 8, Android = 11, LinuxPlayer = 13 }
	public enum SystemLanguage { Afrikaans, Arabic, Basque, Belarusian, Bulgarian, Catalan, Chinese, Czech, Danish, Dutch, English, Estonian, Faroese, Finnish, French, German, Greek, Hebrew, Icelandic, Indonesian, Italian, Japanese, Korean, Latvian, Lithuanian, Norwegian, Polish, Portuguese, Romanian, Russian, SerboCroatian, Slovak, Slovenian, Spanish, Swedish, Thai, Turkish, Ukrainian, Vietnamese, Unknown }
	public enum ThreadPriority { Low = 0, BelowNormal = 1, Normal = 2, High = 4 }

	public static class Application
	{
		public delegate void LogCallback(string condition, string stackTrace, LogType type);
		static LogCallback _callback;

		public static string loadedLevelName { get { return Engine.LoadedLevelName; } }
		public static int loadedLevel { get { return Engine.LoadedLevel; } }
		public static bool isPlaying { get { return true; } }
		public static bool isEditor { get { return false; } }
		/// <summary>
		/// This is always false here, even with a load requested, while in Unity it is true while a
		/// level loads.
		/// </summary>
		public static bool isLoadingLevel { get { return false; } }
		public static int targetFrameRate { get; set; } = 30;
		public static ThreadPriority backgroundLoadingPriority { get; set; } = ThreadPriority.Normal;
		public static RuntimePlatform platform { get { return RuntimePlatform.LinuxPlayer; } }
		/// <summary>
		/// The platform and language are fixed here, while Unity reports the running platform and
		/// the operating system's language.
		/// </summary>
		public static SystemLanguage systemLanguage { get { return SystemLanguage.English; } }
		public static bool runInBackground { get; set; }
		public static string unityVersion { get { return "4.6.0"; } }
		public static int levelCount { get { return Engine.SceneOrder.Count; } }
		/// <summary>Set by the host when the player quits.</summary>
		public static bool QuitRequested { get; private set; }

		/// <summary>The game's install folder.</summary>
		public static string dataPath { get { return AppContext.BaseDirectory.TrimEnd('/', '\\'); } }
		public static string streamingAssetsPath { get { return Path.Combine(dataPath, "StreamingAssets"); } }
		/// <summary>The user's save folder: EVOLUTION_DATA, else ~/.local/share/Evolution.</summary>
		public static string persistentDataPath
		{
			get
			{
				var dir = Environment.GetEnvironmentVariable("EVOLUTION_DATA");
				if (string.IsNullOrEmpty(dir))
					dir = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData, Environment.SpecialFolderOption.Create), "Evolution");
				Directory.CreateDirectory(dir);
				return dir;
			}
		}
		public static string temporaryCachePath { get { return Path.Combine(persistentDataPath, "cache"); } }

		public static void RegisterLogCallback(LogCallback handler)
		{
			if (_callback != null) Debug.Logged -= _callback;
			_callback = handler;
			if (handler != null) Debug.Logged += handler;
		}
		/// <summary>
		/// This is the same as RegisterLogCallback here, while Unity's threaded form also calls the
		/// handler for messages logged on other threads.
		/// </summary>
		public static void RegisterLogCallbackThreaded(LogCallback handler) { RegisterLogCallback(handler); }

		public static void LoadLevel(string name) { Engine.RequestLoad(name, false); }
		public static void LoadLevel(int index) { LoadLevel(Engine.SceneOrder[index]); }
		public static void LoadLevelAdditive(string name) { Engine.RequestLoad(name, true); }
		public static AsyncOperation LoadLevelAsync(string name) { return Engine.RequestLoad(name, false); }
		public static AsyncOperation LoadLevelAdditiveAsync(string name) { return Engine.RequestLoad(name, true); }
		/// <summary>
		/// This only prints the address, while Unity opens it in the system's browser.
		/// </summary>
		public static void OpenURL(string url) { Console.WriteLine("[OpenURL] " + url); }
		/// <summary>
		/// This only sets QuitRequested, while Unity closes the player.
		/// </summary>
		public static void Quit() { QuitRequested = true; }
		public static bool CanStreamedLevelBeLoaded(string name) { return true; }
	}

	public static class Screen
	{
		public static int width { get; set; } = 1024;
		public static int height { get; set; } = 768;
		public static float dpi { get; set; } = 132f;
		public static bool fullScreen { get; set; }
		public static int sleepTimeout { get; set; }
		public static ScreenOrientation orientation { get; set; } = ScreenOrientation.LandscapeLeft;
	}
	public enum ScreenOrientation { Unknown, Portrait, PortraitUpsideDown, LandscapeLeft, LandscapeRight, AutoRotation }

	public enum TouchPhase { Began, Moved, Stationary, Ended, Canceled }
	public struct Touch
	{
		public int fingerId { get; set; }
		public Vector2 position { get; set; }
		public Vector2 deltaPosition { get; set; }
		public float deltaTime { get; set; }
		public int tapCount { get; set; }
		public TouchPhase phase { get; set; }
	}
	public enum KeyCode { None = 0, Backspace = 8, Tab = 9, Return = 13, Escape = 27, Space = 32, UpArrow = 273, DownArrow = 274, RightArrow = 275, LeftArrow = 276, Menu = 319, Mouse0 = 323 }

	/// <summary>The pointer and keys; the host sets them, nothing is read from a device.</summary>
	public static class Input
	{
		/// <summary>The keys the host presses: each is down and let go within the one frame it is pressed in.</summary>
		public static readonly HashSet<KeyCode> Down = new HashSet<KeyCode>();
		public static Vector3 mousePosition { get; set; }
		public static Touch[] touches { get; set; } = new Touch[0];
		public static int touchCount { get { return touches.Length; } }
		public static string inputString { get; set; } = "";
		public static bool multiTouchEnabled { get; set; }
		public static Touch GetTouch(int index) { return touches[index]; }
		/// <summary>
		/// Mouse buttons always read as up here, while Unity reads the device.
		/// </summary>
		public static bool GetMouseButton(int button) { return false; }
		public static bool GetMouseButtonDown(int button) { return false; }
		public static bool GetMouseButtonUp(int button) { return false; }
		public static bool GetKey(KeyCode key) { return Down.Contains(key); }
		/// <summary>
		/// GetKey, GetKeyDown and GetKeyUp all say true for a key in Down in the same frame, while
		/// Unity gives KeyDown only in the frame a key goes down and KeyUp only in the frame it is
		/// let go.
		/// </summary>
		public static bool GetKeyDown(KeyCode key) { return Down.Contains(key); }
		public static bool GetKeyUp(KeyCode key) { return Down.Contains(key); }
		/// <summary>
		/// A key named by a string is never down here, and every axis and button reads zero or
		/// false.
		/// </summary>
		public static bool GetKeyDown(string key) { return false; }
		public static float GetAxis(string axisName) { return 0f; }
		public static bool GetButton(string name) { return false; }
		public static void ResetInputAxes() { Down.Clear(); }
	}

	public static class PlayerPrefs
	{
		static Dictionary<string, JsonElement> _values;
		static string FilePath { get { return Path.Combine(Application.persistentDataPath, "PlayerPrefs.json"); } }
		static string _loadedFrom;

		static Dictionary<string, JsonElement> Values
		{
			get
			{
				if (_values == null || _loadedFrom != FilePath)
				{
					_loadedFrom = FilePath;
					_values = File.Exists(FilePath)
						? JsonSerializer.Deserialize<Dictionary<string, JsonElement>>(File.ReadAllText(FilePath))
						: new Dictionary<string, JsonElement>();
				}
				return _values;
			}
		}
		/// <summary>
		/// Each change is written to the file at once, while Unity keeps changes in memory until
		/// Save or quitting.
		/// </summary>
		static void Set(string key, object value) { Values[key] = JsonSerializer.SerializeToElement(value); Save(); }
		public static void SetInt(string key, int value) { Set(key, value); }
		public static void SetFloat(string key, float value) { Set(key, value); }
		public static void SetString(string key, string value) { Set(key, value); }
		public static int GetInt(string key, int defaultValue = 0)
		{
			JsonElement v;
			return Values.TryGetValue(key, out v) && v.ValueKind == JsonValueKind.Number ? (int)v.GetDouble() : defaultValue;
		}
		public static float GetFloat(string key, float defaultValue = 0f)
		{
			JsonElement v;
			return Values.TryGetValue(key, out v) && v.ValueKind == JsonValueKind.Number ? (float)v.GetDouble() : defaultValue;
		}
		public static string GetString(string key, string defaultValue = "")
		{
			JsonElement v;
			return Values.TryGetValue(key, out v) && v.ValueKind == JsonValueKind.String ? v.GetString() : defaultValue;
		}
		public static bool HasKey(string key) { return Values.ContainsKey(key); }
		public static void DeleteKey(string key) { Values.Remove(key); Save(); }
		public static void DeleteAll() { Values.Clear(); Save(); }
		public static void Save() { File.WriteAllText(FilePath, JsonSerializer.Serialize(Values)); }
	}

	public class YieldInstruction { }
	public sealed class WaitForSeconds : YieldInstruction
	{
		internal readonly float Seconds;
		public WaitForSeconds(float seconds) { Seconds = seconds; }
	}
	public sealed class WaitForEndOfFrame : YieldInstruction { }
	public sealed class WaitForFixedUpdate : YieldInstruction { }

	public class AsyncOperation : YieldInstruction
	{
		public bool isDone { get; private set; }
		/// <summary>
		/// This jumps from 0 to 1 when finished, while Unity's progress also shows the steps
		/// between.
		/// </summary>
		public float progress { get { return isDone ? 1f : 0f; } }
		public bool allowSceneActivation { get; set; } = true;
		public int priority { get; set; }
		internal void Finish() { isDone = true; }
	}

	/// <summary>An HTTP request that runs in the background; isDone tells when it has ended.</summary>
	public class WWW : IDisposable
	{
		static readonly HttpClient Client = new HttpClient { Timeout = TimeSpan.FromSeconds(30) };
		readonly Task _task;
		byte[] _bytes;

		public string url { get; private set; }
		public string error { get; private set; }
		public bool isDone { get { return _task.IsCompleted; } }
		public float progress { get { return isDone ? 1f : 0f; } }
		public byte[] bytes { get { _task.Wait(); return _bytes ?? new byte[0]; } }
		public string text { get { return System.Text.Encoding.UTF8.GetString(bytes); } }
		/// <summary>
		/// These ignore the downloaded bytes and give a blank 2 by 2 texture and an empty clip,
		/// while Unity decodes them from the response.
		/// </summary>
		public Texture2D texture { get { return new Texture2D(2, 2); } }
		public AudioClip audioClip { get { return new AudioClip(); } }
		public Dictionary<string, string> responseHeaders { get; private set; } = new Dictionary<string, string>();

		public WWW(string url) : this(url, (byte[])null) { }
		public WWW(string url, WWWForm form) : this(url, form?.data) { }
		public WWW(string url, byte[] postData) : this(url, postData, null) { }
		public WWW(string url, byte[] postData, Dictionary<string, string> headers)
		{
			this.url = url;
			_task = Run(postData, headers);
		}

		async Task Run(byte[] postData, Dictionary<string, string> headers)
		{
			try
			{
				if (url.StartsWith("file://"))
				{
					_bytes = File.ReadAllBytes(new Uri(url).LocalPath);
					return;
				}
				var req = new HttpRequestMessage(postData == null ? HttpMethod.Get : HttpMethod.Post, url);
				if (postData != null) req.Content = new ByteArrayContent(postData);
				if (headers != null)
					foreach (var h in headers)
						if (!req.Headers.TryAddWithoutValidation(h.Key, h.Value) && req.Content != null)
							req.Content.Headers.TryAddWithoutValidation(h.Key, h.Value);
				var resp = await Client.SendAsync(req).ConfigureAwait(false);
				_bytes = await resp.Content.ReadAsByteArrayAsync().ConfigureAwait(false);
				foreach (var h in resp.Headers) responseHeaders[h.Key.ToUpperInvariant()] = string.Join(",", h.Value);
				if (!resp.IsSuccessStatusCode) error = (int)resp.StatusCode + " " + resp.ReasonPhrase;
			}
			catch (Exception e) { error = e.Message; }
		}

		public static string EscapeURL(string s) { return Uri.EscapeDataString(s); }
		public static string UnEscapeURL(string s) { return Uri.UnescapeDataString(s); }
		/// <summary>
		/// This does nothing here, while Unity's Dispose stops an unfinished download.
		/// </summary>
		public void Dispose() { }
	}

	public class WWWForm
	{
		readonly List<string> _fields = new List<string>();
		public void AddField(string fieldName, string value) { _fields.Add(Uri.EscapeDataString(fieldName) + "=" + Uri.EscapeDataString(value ?? "")); }
		public void AddField(string fieldName, int i) { AddField(fieldName, i.ToString()); }
		/// <summary>
		/// The contents go out in Base64 as a plain URL-encoded field, while Unity switches the
		/// form to multipart/form-data for binary data.
		/// </summary>
		public void AddBinaryData(string fieldName, byte[] contents) { AddField(fieldName, Convert.ToBase64String(contents)); }
		public byte[] data { get { return System.Text.Encoding.UTF8.GetBytes(string.Join("&", _fields)); } }
		public Dictionary<string, string> headers { get { return new Dictionary<string, string> { { "Content-Type", "application/x-www-form-urlencoded" } }; } }
	}

	public static class SystemInfo
	{
		public static string deviceUniqueIdentifier { get { return Environment.MachineName; } }
		public static string deviceModel { get { return "PC"; } }
		public static string deviceName { get { return Environment.MachineName; } }
		public static string operatingSystem { get { return Environment.OSVersion.ToString(); } }
		public static int systemMemorySize { get { return 4096; } }
		public static int graphicsMemorySize { get { return 512; } }
		public static bool supportsImageEffects { get { return true; } }
		public static bool supportsRenderTextures { get { return true; } }
	}
}
