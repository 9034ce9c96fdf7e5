/*
 * Widens a button's sprite and box collider to fit its label's printed text plus a margin on each
 * side, optionally clamped to MinSize and MaxSize. Resize runs on Start and when a
 * UILabelTextChanged message names the label's own GameObject.
 */
using System;
using System.Linq;
using UnityEngine;

public class ButtonAutoSize : MonoBehaviour
{
	public UISprite sprite;
	public UILabel label;

	public MinMaxUse UseMinMax;

	public int MinSize = 50;
	public int MaxSize = 300;

	void Start () {
		Resize ();
	}

	void UILabelTextChanged (UnityEngine.Object sender) {
		if (sprite == null || label == null) {
			return; 
		}
		if (sender is GameObject) {
			if (label.gameObject.Equals (sender)) {
				Resize ();
			}
		}
	}

	internal void Resize() {
		if (sprite == null || label == null) {
			return;
		}

		// Swaps the limits if they are given in the wrong order and stores them back, so the
		// fields stay ordered after the first resize.
		int max = Mathf.Max (MaxSize, MinSize);
		int min = Mathf.Min (MaxSize, MinSize);
		MaxSize = max;
		MinSize = min;

		float margin = ModelGame.I == null ? 4 : ModelGame.I.ServerData.Settings.ButtonMargin;
		var text = label.text;

		var width = label.font.CalculatePrintedSize(text, true, UIFont.SymbolStyle.Colored).x * label.transform.localScale.x;
		// Example: text 100 wide at scale 1 with margin 4 gives 108; OnlyMin with MinSize 150
		// raises it to 150, and None leaves it unclamped.
		var newWidth = 2 * margin + width;
		switch (UseMinMax) {
			case MinMaxUse.OnlyMax:
				if (newWidth > MaxSize) {
					newWidth = MaxSize;
				}
				break;
			case MinMaxUse.OnlyMin:
				if (newWidth < MinSize) {
					newWidth = MinSize;
				}
				break;
			case MinMaxUse.Both:
				if (newWidth > MaxSize) {
					newWidth = MaxSize;
				}
				if (newWidth < MinSize) {
					newWidth = MinSize;
				}
				break;
		}
		sprite.transform.localScale = new Vector3 (newWidth, sprite.transform.localScale.y, sprite.transform.localScale.z);
	
		var box = GetComponent<BoxCollider>();
		if (box) {
			box.size = new Vector3 (newWidth, box.size.y, box.size.z);
		}
	}

	public enum MinMaxUse {
		None,
		Both,
		OnlyMin,
		OnlyMax
	}
}
