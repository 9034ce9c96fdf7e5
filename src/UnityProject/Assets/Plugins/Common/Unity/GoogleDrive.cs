using System;
using UnityEngine;

namespace Assets.Plugins.Common
{
	/// <summary>
	/// The game's cloud save on Google Drive (Android): lists, reads and writes the save files under a
	/// key. Its answers come back through the Android plugin to the callback object given to Init.
	/// Here there is no Google account signed in, so each request answers with its error callback.
	/// </summary>
	public static class GoogleDrive
	{
		private static string _callbackObjectName;
		private static string _callbackMethodName;

		/// <summary>Where the plugin sends its answers (UnitySendMessage to that object and method).</summary>
		public static void Init(string callbackObjectName, string callbackMethodName)
		{
			_callbackObjectName = callbackObjectName;
			_callbackMethodName = callbackMethodName;
		}

		public static void Query(string prefix, ActionD<string[]> onResult, Action<Exception> onError, bool forceOldMode = false)
		{
			onError(NotSignedIn("Query " + prefix));
		}

		public static void Read(string key, int size, ActionD<int, byte[]> onResult, Action<Exception> onError, bool forceOldMode = false)
		{
			onError(NotSignedIn("Read " + key));
		}

		public static void Write(string key, byte[] bytes, string suffix, ActionD onResult, Action<Exception> onError)
		{
			onError(NotSignedIn("Write " + key + suffix));
		}

		/// <summary>Takes the plugin's answers (UnitySendMessage to the callback object given to Init) and hands
		/// each to the request that waits for it; every request here was answered at once, so none waits.</summary>
		public static class Proxy
		{
			public static void ReceiveResponse(string serializedResponseData)
			{
				Debug.Log("GoogleDrive answer with no request waiting (" + _callbackObjectName + "." + _callbackMethodName + ")");
			}
		}

		private static Exception NotSignedIn(string request)
		{
			Debug.Log("GoogleDrive " + request + ": not signed in to Google");
			return new InvalidOperationException("GoogleDrive: not signed in (" + request + ")");
		}
	}
}
