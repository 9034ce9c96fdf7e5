// Stands in for Unity's AndroidJavaClass (UnityEngine, Android JNI bridge): a Java class whose static
// methods and fields the game reads, e.g. com.unity3d.player.UnityPlayer.currentActivity.
namespace UnityEngine
{
	public class AndroidJavaClass : AndroidJavaObject
	{
		public AndroidJavaClass(string className)
			: base(StandIn.Device.JavaClasses.StaticType(className), null)
		{
		}
	}
}
