using Assets.Plugins.GameModel;
using UnityEngine;

namespace Evolution.Util
{
	// NGUI helpers of the game: showing or hiding a piece of a screen without deactivating it (its widgets
	// are drawn or not, its colliders take taps or not), and a button's enabled look (its labels in the
	// button's named colour, or grey, and its collider on or off), and a text in a named colour (markup).
	public static class NguiUtil
	{
		public static void ShowWidgetsRecursively(this GameObject root, bool show = true)
		{
			if (root == null)
				return;
			foreach (var widget in root.GetComponentsInChildren<UIWidget>(true))
				widget.enabled = show;
			foreach (var collider in root.GetComponentsInChildren<Collider>(true))
				collider.enabled = show;
		}

		public static void ShowWidget(GameObject go, bool show)
		{
			if (go == null)
				return;
			foreach (var widget in go.GetComponents<UIWidget>())
				widget.enabled = show;
			var collider = go.GetComponent<Collider>();
			if (collider != null)
				collider.enabled = show;
		}

		public static void SetButtonEnabled(this Transform button, Constants.ColorsNames color, bool enabled = true)
		{
			if (button == null)
				return;
			foreach (var label in button.GetComponentsInChildren<UILabel>(true))
				label.SetNamedColor(enabled ? color : Constants.ColorsNames.ButtonGrayText);
			var uiButton = button.GetComponent<UIButton>();
			if (uiButton != null)
				uiButton.isEnabled = enabled;
			else if (button.collider != null)
				button.collider.enabled = enabled;
		}

		public static void SetButtonEnabled(this UIButton button, Constants.ColorsNames color, bool enabled = true)
		{
			if (button != null)
				button.transform.SetButtonEnabled(color, enabled);
		}

		/// <summary>The text in the named colour of the game's table, in NGUI's colour markup.</summary>
		public static string MakeSymbol(this string text, Constants.ColorsNames color)
		{
			return Constants.MakeSymbol(text, color);
		}
	}
}
