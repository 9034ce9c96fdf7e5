using UnityEngine;

// An item inside the profile's scrolls: the screens scroll sideways, each screen's list up and down.
// A drag moves the panel of its main direction (the horizontal one when only that one is set).
public class ProfileDraggableContents : MonoBehaviour
{
	public UIDraggablePanel HorizontalDraggablePanel;
	public UIDraggablePanel VerticalDraggablePanel;

	private bool _pressed;
	private UIDraggablePanel _dragged;

	public void SetPanels(UIDraggablePanel horizontal, UIDraggablePanel vertical)
	{
		HorizontalDraggablePanel = horizontal;
		VerticalDraggablePanel = vertical;
	}

	public void SetHorPanel(UIDraggablePanel horizontal)
	{
		HorizontalDraggablePanel = horizontal;
	}

	private void OnPress(bool pressed)
	{
		if (!enabled || !gameObject.activeInHierarchy)
			return;

		_pressed = pressed;
		if (!pressed && _dragged != null)
		{
			_dragged.Press(false);
			_dragged = null;
		}
	}

	private void OnDrag(Vector2 delta)
	{
		if (!enabled || !gameObject.activeInHierarchy || !_pressed)
			return;

		if (_dragged == null)
		{
			var vertical = VerticalDraggablePanel != null && (HorizontalDraggablePanel == null || Mathf.Abs(delta.y) > Mathf.Abs(delta.x));
			_dragged = vertical ? VerticalDraggablePanel : HorizontalDraggablePanel;
			if (_dragged == null)
				return;
			_dragged.Press(true);
		}
		_dragged.Drag();
	}
}
