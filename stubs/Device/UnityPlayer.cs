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

		public static void UnitySendMessage(string objectName, string methodName, string message)
		{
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
