using System.Collections.Generic;
using Evolution.Protocols;
using UnityEngine;

// The message box of what a new level opens: the items that became available (PlayerLevelItemChangedQueue)
// first, then the technologies (PlayerLevelTechChangedQueue), one a box; closing it runs the action given
// to Init (GUIController then shows the next box).
public class NewLevelItemController : ModalControllerBase
{
	public static readonly Queue<PlayerLevelItemChanged> PlayerLevelItemChangedQueue = new Queue<PlayerLevelItemChanged>();
	internal static readonly Queue<PlayerLevelTechChanged> PlayerLevelTechChangedQueue = new Queue<PlayerLevelTechChanged>();

	public UILabel TitleLabel;
	public UISprite Icon;

	/// <summary>
	/// Each call takes one entry: items first, then technologies. With both queues empty, the box
	/// keeps the title and icon it showed last.
	/// </summary>
	public void Init(ActionD onClosed)
	{
		_onClosed = onClosed;
		if (PlayerLevelItemChangedQueue.Count > 0)
		{
			var item = PlayerLevelItemChangedQueue.Dequeue().Item;
			Show(item.Title, item.Picture);
		}
		else if (PlayerLevelTechChangedQueue.Count > 0)
		{
			var tech = PlayerLevelTechChangedQueue.Dequeue().Tech;
			Show(tech.Title, null);
		}
	}

	private void Show(string title, string picture)
	{
		if (TitleLabel != null)
			TitleLabel.text = title;
		if (Icon != null)
		{
			// Technologies have no picture, so the icon is hidden for them.
			Icon.enabled = !string.IsNullOrEmpty(picture);
			if (Icon.enabled)
				Icon.spriteName = picture.GetIconNameFromGarbage(string.Empty);
		}
	}
}
