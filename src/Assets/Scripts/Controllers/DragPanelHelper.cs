/*
 * Snaps the object to a rounded local position once it has stayed still for a frame, leaving it
 * alone while it moves.
 */
using Assets.Plugins.Evolution.Util;
using UnityEngine;

public class DragPanelHelper : MonoBehaviour
{
    private Vector3 _localPos;

    private void Update()
    {
        var pos = transform.localPosition;
        if (pos == _localPos)
        {
            transform.localPosition = MathUtil.RoundToInt(pos);
        }
        else
        {
            _localPos = pos;
        }
    }
}
