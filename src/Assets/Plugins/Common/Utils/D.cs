using System;
using System.Globalization;
using System.IO;
using Assets.Plugins.Common;
using UnityEngine;

/// <summary>Short debug helpers: Fmt formats, File appends a line to the log file in the user's data folder.</summary>
public static class D
{
	public const string LogFileName = "log.txt";

	public static string Fmt(string format, params object[] args)
	{
		return string.Format(CultureInfo.InvariantCulture, format, args);
	}

	public static void File(params object[] args)
	{
		var line = DateTime.Now.ToString("HH:mm:ss.fff", CultureInfo.InvariantCulture) + " " + Utils.ParamsToString(args);
		System.IO.File.AppendAllText(Path.Combine(Application.persistentDataPath, LogFileName), line + Environment.NewLine);
	}
}
