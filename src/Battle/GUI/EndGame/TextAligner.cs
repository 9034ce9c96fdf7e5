/*
 * Handles the AlignTexts message by laying Labels out left to right with a 10-unit gap, centring
 * the whole row on x = 0.
 */
using UnityEngine;

public class TextAligner: MonoBehaviour {
	
	private float _offset = 10;
	
	public UILabel[] Labels;
	
	private void AlignTexts() {
		float width = 0;
		foreach (UILabel label in Labels) {
			width += label.relativeSize.x * label.gameObject.transform.localScale.x;
		}
		if (Labels.Length > 0) {
			width += _offset * (Labels.Length - 1);
		}
		
		// For example, widths of 30 and 50 give a total of 90, so the labels are placed at x = -45
		// and x = -5.
		float startX = -width / 2;
		foreach (UILabel label in Labels) {
			Vector3 pos = label.gameObject.transform.localPosition;
			pos.x = startX;
			label.gameObject.transform.localPosition = pos;
			startX += label.relativeSize.x * label.gameObject.transform.localScale.x + _offset;
		}
	}
}
