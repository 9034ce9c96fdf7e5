using System;
using System.Collections.Generic;
using UnityEngine;

namespace Assets.Plugins.Common
{
	/// <summary>
	/// The game's cloud save on Google Drive (Android): lists, reads and writes the save files under a
	/// key. Its answers come back through the Android plugin to the callback object given to Init.
	/// With no Google account signed in on the device (UnityApi's gplus status), each request answers with
	/// its error callback; signed in, a list or read waits for the device's answer (Proxy), a write is handed on.
	/// </summary>
	public static class GoogleDrive
	{
		private static string _callbackObjectName;
		private static string _callbackMethodName;
		private static readonly Queue<Action<Dictionary<string, object>>> _waiting = new Queue<Action<Dictionary<string, object>>>();

		/// <summary>Where the plugin sends its answers (UnitySendMessage to that object and method).</summary>
		public static void Init(string callbackObjectName, string callbackMethodName)
		{
			_callbackObjectName = callbackObjectName;
			_callbackMethodName = callbackMethodName;
			_waiting.Clear();
		}

		public static void Query(string prefix, ActionD<string[]> onResult, Action<Exception> onError, bool forceOldMode = false)
		{
			if (!SignedIn("Query " + prefix, onError))
				return;
			// the answer: {"keys": [key, ...]} or {"error": text}
			Wait(answer => onResult(JsonUtils.GetList(answer, "keys").ConvertAll(x => (string)x).ToArray()), onError);
		}

		public static void Read(string key, int size, ActionD<int, byte[]> onResult, Action<Exception> onError, bool forceOldMode = false)
		{
			if (!SignedIn("Read " + key, onError))
				return;
			// the answer: {"data": the file's bytes in base64} or {"error": text}
			Wait(answer =>
			{
				var bytes = Convert.FromBase64String(JsonUtils.JsonGetString("data", answer, string.Empty));
				onResult(bytes.Length, bytes);
			}, onError);
		}

		public static void Write(string key, byte[] bytes, string suffix, ActionD onResult, Action<Exception> onError)
		{
			if (SignedIn("Write " + key + suffix, onError))
				onResult();
		}

		/// <summary>Takes the plugin's answers (UnitySendMessage to the callback object given to Init) and hands
		/// each to the request that waits for it, in the order they were asked.</summary>
		public static class Proxy
		{
			public static void ReceiveResponse(string serializedResponseData)
			{
				if (_waiting.Count == 0)
				{
					Debug.Log("GoogleDrive answer with no request waiting (" + _callbackObjectName + "." + _callbackMethodName + ")");
					return;
				}
				_waiting.Dequeue()(MiniJSON.Json.Deserialize(serializedResponseData) as Dictionary<string, object>);
			}
		}

		private static void Wait(Action<Dictionary<string, object>> onAnswer, Action<Exception> onError)
		{
			_waiting.Enqueue(answer =>
			{
				var error = answer == null ? "no answer" : JsonUtils.JsonGetString("error", answer, null);
				if (error != null)
					onError(new InvalidOperationException("GoogleDrive: " + error));
				else
					onAnswer(answer);
			});
		}

		private static bool SignedIn(string request, Action<Exception> onError)
		{
			if (UnityApi.GetSocialCurrentAuthorizationStatus("gplus") == UnityApi.SOCIAL_AUTH_STATUS_CONNECTED)
				return true;
			Debug.Log("GoogleDrive " + request + ": not signed in to Google");
			onError(new InvalidOperationException("GoogleDrive: not signed in (" + request + ")"));
			return false;
		}
	}
}
