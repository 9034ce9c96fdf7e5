using System;
using System.Globalization;

namespace Evolution.Util
{
	/// <summary>Formatting of texts and of the phrases that take one value.</summary>
	public static class StringUtils
	{
		/// <summary>string.Format with the invariant culture; the text itself when there are no args.</summary>
		public static string FmtEx(this string format, params object[] args)
		{
			if (args == null || args.Length == 0) return format;
			return string.Format(CultureInfo.InvariantCulture, format, args);
		}

		/// <summary>The phrase with its {0} set to arg; the phrase unchanged when it does not fit.</summary>
		public static string SafeFormat1(string format, object arg)
		{
			if (format == null) return string.Empty;
			try
			{
				return string.Format(format, arg);
			}
			catch (FormatException)
			{
				return format;
			}
		}
	}
}
