using UnityEngine;

namespace Assets.Plugins.Evolution.Util
{
	public static class UnityAssert
	{
		/// <summary>Logs an error with the text when the value is missing.</summary>
		public static void AssertNotNull(object value, string text)
		{
			if (value == null || (value is Object && !(Object)value)) Debug.LogError("Assert failed, null: " + text);
		}
	}
}
