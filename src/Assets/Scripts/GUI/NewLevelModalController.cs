using System.Collections.Generic;
using Evolution.Protocols;
using UnityEngine;

// The "new level" message box: the levels reached wait in PlayerLevelChangedQueue; each box shows the
// next one (its level); closing it runs the action given to Init
// (GUIController then shows the next box).
public class NewLevelModalController : ModalControllerBase
{
	public static readonly Queue<PlayerLevelChanged> PlayerLevelChangedQueue = new Queue<PlayerLevelChanged>();

	public UILabel LevelLabel;

	public void Init(ActionD onClosed)
	{
		_onClosed = onClosed;
		// With an empty queue the label keeps its last level, and closing still runs onClosed.
		if (PlayerLevelChangedQueue.Count == 0)
			return;

		var level = PlayerLevelChangedQueue.Dequeue();
		if (LevelLabel != null)
			LevelLabel.text = level.NewLevel.ToString();
	}
}
