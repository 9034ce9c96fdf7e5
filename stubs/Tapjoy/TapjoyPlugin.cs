// Stand-in for the Tapjoy SDK's Unity plugin (TapjoyPlugin, ads and offers, not rebuilt): there is no
// Tapjoy service here, so an engagement reported complete is only written to the log.
using UnityEngine;

public static class TapjoyPlugin
{
	public static void ActionComplete(string actionID)
	{
		Debug.Log("[Tapjoy] action complete: " + actionID);
	}
}
