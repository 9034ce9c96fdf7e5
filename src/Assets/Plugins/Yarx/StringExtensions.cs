namespace Yarx
{
	public static class StringExtensions
	{
		// "{0} of {1}".F(a, b): string.Format on the string.
		public static string F(this string format, params object[] args)
		{
			return string.Format(format, args);
		}
	}
}
