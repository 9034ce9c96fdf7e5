// Stands in for the Java classes of the game's Android build that UnityApi reaches through
// AndroidJavaClass/AndroidJavaObject: com.unity3d.player.UnityPlayer and its currentActivity (the device).
using System;

namespace UnityEngine.StandIn.Device
{
	internal static class JavaClasses
	{
		internal const string UnityPlayerClass = "com.unity3d.player.UnityPlayer";

		internal static Type StaticType(string className)
		{
			if (className == UnityPlayerClass)
				return typeof(UnityPlayer);
			throw new AndroidJavaException("java.lang.ClassNotFoundException: " + className);
		}

		/// <summary>
		/// Every class is reported missing here, UnityPlayer included, whereas on a device the
		/// build's own classes are found.
		/// </summary>
		internal static object Create(string className, object[] args)
		{
			throw new AndroidJavaException("java.lang.ClassNotFoundException: " + className);
		}
	}
}
