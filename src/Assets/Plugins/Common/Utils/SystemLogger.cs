using Assets.Plugins.Common;
using UnityEngine;

/// <summary>Logs what the game runs on (device, platform, engine) once when it starts.</summary>
public class SystemLogger : MonoBehaviour
{
	void Start()
	{
		Utils.LogNoFrameInfo("SYSTEM device:", SystemInfo.deviceModel, "platform:", Application.platform,
			"unity:", Application.unityVersion, "language:", Application.systemLanguage);
	}
}
