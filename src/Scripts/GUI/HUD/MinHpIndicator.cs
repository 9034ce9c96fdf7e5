/*
 * Each frame, keeps this UI element over Unit by mapping the unit's world position through the
 * game camera's viewport into the UI camera. It then flattens z and rounds the local position to
 * whole units.
 */
using Assets.Plugins.Evolution.Util;
using UnityEngine;

public class MinHpIndicator : MonoBehaviour
{
    public UnitController Unit;

    void LateUpdate() {
        var w2v = CameraController.I.SingleCamera.WorldToViewportPointEx(Unit.transform.position);
        var v2w = GUIController.I.UICamera.ViewportToWorldPoint(w2v);
        v2w.z = 0;
        transform.position = v2w;

        var locPos = transform.localPosition;
        locPos.z = 0;
        transform.localPosition = locPos.RoundToInt();
    }
 }
