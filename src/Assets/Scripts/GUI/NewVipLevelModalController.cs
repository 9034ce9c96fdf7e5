using System.Collections.Generic;
using UnityEngine;

// The "new VIP level" message box: the VIP levels reached wait in VipLevelChangedQueue; each box shows the
// next one; closing it runs the action given to Init (GUIController then shows the next box).
public class NewVipLevelModalController : ModalControllerBase
{
	public static readonly Queue<int> VipLevelChangedQueue = new Queue<int>();

	public UILabel LevelLabel;

	public void Init(ActionD onClosed)
	{
		_onClosed = onClosed;
		// The entry is dequeued even without a label, so each box moves the queue on by one.
		if (VipLevelChangedQueue.Count > 0 && LevelLabel != null)
			LevelLabel.text = VipLevelChangedQueue.Dequeue().ToString();
		else if (VipLevelChangedQueue.Count > 0)
			VipLevelChangedQueue.Dequeue();
	}
}
