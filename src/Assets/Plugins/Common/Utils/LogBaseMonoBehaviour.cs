using Assets.Plugins.Common;
using UnityEngine;

/// <summary>LogBase for components: Log and LogWarning under _logPrefix through LogAction.</summary>
public class LogBaseMonoBehaviour : MonoBehaviour
{
	protected ActionD<object[]> LogAction = Utils.Log;
	protected FuncD<string> _logPrefix;

	protected void Log(params object[] args)
	{
		LogAction(LogBase.WithPrefix(_logPrefix, args));
	}

	protected void LogWarning(params object[] args)
	{
		Utils.LogWarning(LogBase.WithPrefix(_logPrefix, args));
	}
}
