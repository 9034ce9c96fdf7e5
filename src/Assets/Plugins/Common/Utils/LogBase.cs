using Assets.Plugins.Common;

/// <summary>
/// Base of the model classes that log under a prefix: Log and LogWarning go to LogAction (an aspect
/// channel or Utils.LogNoFrameInfo) after _logPrefix, unless _ignoreLogPredicate says to keep quiet.
/// </summary>
public class LogBase
{
	protected ActionD<object[]> LogAction = Utils.Log;
	protected FuncD<string> _logPrefix;
	protected FuncD<bool> _ignoreLogPredicate;

	protected void Log(params object[] args)
	{
		if (_ignoreLogPredicate != null && _ignoreLogPredicate()) return;
		LogAction(WithPrefix(_logPrefix, args));
	}

	protected void LogWarning(params object[] args)
	{
		if (_ignoreLogPredicate != null && _ignoreLogPredicate()) return;
		Utils.LogWarning(WithPrefix(_logPrefix, args));
	}

	internal static object[] WithPrefix(FuncD<string> prefix, object[] args)
	{
		if (prefix == null) return args;
		var res = new object[args.Length + 1];
		res[0] = "[" + prefix() + "]";
		args.CopyTo(res, 1);
		return res;
	}

	public static void TutorialsAspect(params object[] args)
	{
		AspectLog("TUTORIALS", args);
	}

	public static void BuildingRadarAspect(params object[] args)
	{
		AspectLog("RADAR", args);
	}

	public static void LoggerSocialAspect(params object[] args)
	{
		AspectLog("SOCIAL", args);
	}

	public static void BankDiscountsAspect(params object[] args)
	{
		AspectLog("BANK", args);
	}

	static void AspectLog(string aspect, object[] args)
	{
		Utils.LogNoFrameInfo(WithPrefix(() => aspect, args));
	}
}
