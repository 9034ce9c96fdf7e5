// Stands in for NGUI 2.x UIRoot (Tasharen Entertainment's NGUI, not served by any registry) as the game
// changed it: one manual height for every root (static manualHeight and activeHeight, read as
// UIRoot.manualHeight by the game). A root scales its tree so that activeHeight units fill the screen's
// height (the UI camera is orthographic with size 1): UI units are pixels of a screen that high.
using UnityEngine;

public class UIRoot : MonoBehaviour
{
	/// <summary>The height of the screen in UI units (NGUI's default).</summary>
	public static int manualHeight = 800;

	public static int activeHeight { get { return Mathf.Max(2, manualHeight); } }

	void Start() { Update(); }

	void Update()
	{
		var size = 2f / activeHeight;
		if (transform.localScale != new Vector3(size, size, size)) transform.localScale = new Vector3(size, size, size);
	}
}
