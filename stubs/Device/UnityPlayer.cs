// Stands in for Unity's Java class com.unity3d.player.UnityPlayer on the device: its currentActivity (the
// game's activity, GameActivity) and UnitySendMessage, by which native code answers the game: the message
// goes to the named game object at the next frame, as Unity delivers it on the main thread.
using System;

namespace UnityEngine.StandIn.Device
{
	public static class UnityPlayer
	{
		static GameActivity _activity;

		public static GameActivity currentActivity
		{
			get { return _activity ?? (_activity = new GameActivity()); }
		}

		/// <summary>The Google+ sign-in status the device last told the game (IOSCallSocialAuthorizationStatusChanged "gplus=N"):
		/// not connected until a test's own call sends the game another.</summary>
		internal static int GplusStatus = GameActivity.AuthStatusNotConnected;

		public static void UnitySendMessage(string objectName, string methodName, string message)
		{
			// Unlike Unity's UnitySendMessage, this one also records the gplus status carried in
			// the message.
			if (methodName == "IOSCallSocialAuthorizationStatusChanged" && message.StartsWith("gplus="))
				GplusStatus = int.Parse(message.Substring(6));
			Engine.NativeMessages.Enqueue(() =>
			{
				var target = GameObject.Find(objectName);
				if (target == null)
				{
					Debug.LogWarning("UnitySendMessage: object " + objectName + " not found (" + methodName + ")");
					return;
				}
				target.SendMessage(methodName, message, SendMessageOptions.DontRequireReceiver);
			});
		}
	}
}
