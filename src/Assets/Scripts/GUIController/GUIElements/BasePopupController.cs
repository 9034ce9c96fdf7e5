/*
 * Base for popups that fly out to one of nine shared target positions: a centre plus eight around
 * it, 300 units apart in x and 150 in y. Slots counts the popups at each target; the fade-in
 * action raises a count and the fade-out action lowers it. Each subclass Init calls Init first,
 * which hides the popup at its start point so its FSM can animate it.
 */
using UnityEngine;
using System.Collections.Generic;

public class BasePopupController : MonoBehaviour
{
	public static readonly List<Vector3> Points = new List<Vector3>();
	public static readonly List<int> Slots = new List<int>();

	public PlayMakerFSM Fsm;

	static BasePopupController()
	{
		UnityEngine.Vector2 popupOffset = new UnityEngine.Vector2(300f, 150f);

		Points.Add(new Vector3());

		Points.Add(new Vector3(-popupOffset.x, popupOffset.y, 0));
		Points.Add(new Vector3(0, popupOffset.y, 0));
		Points.Add(new Vector3(popupOffset.x, popupOffset.y, 0));

		Points.Add(new Vector3(popupOffset.x, 0, 0));

		Points.Add(new Vector3(popupOffset.x, -popupOffset.y, 0));
		Points.Add(new Vector3(0, -popupOffset.y, 0));
		Points.Add(new Vector3(-popupOffset.x, -popupOffset.y, 0));

		Points.Add(new Vector3(-popupOffset.x, 0, 0));

		for (int i = 0; i < Points.Count; i++)
		{
			// Slots index i matches Points index i, so the two lists stay the same length, nine.
			Slots.Add(0);
		}
	}

    public void Init(Vector3 startPoint, bool preferCorner)
    {
        UIWidget[] widgets = GetComponentsInChildren<UIWidget>();
        foreach (var widget in widgets)
        {
            widget.alpha = 0f;
        }

        Vector3 pointV = transform.localPosition;
        pointV.x = startPoint.x;
        pointV.y = startPoint.y;
        transform.localPosition = pointV;
        transform.localScale = new Vector3();

        Fsm.FsmVariables.GetFsmVector3("StartPoint").Value = startPoint;
        Fsm.FsmVariables.GetFsmBool("PreferCorner").Value = preferCorner;
    }
}
