/*
 * Slides sibling panels off-screen while an assault is on at the start location, and back to their
 * resting spots otherwise. Start waits for anchoring to settle, records each Left/Right panel's
 * first child with its resting local position and anchor side, then applies the channel's current
 * value. After that, each assault value reaches OnAssault through the channel subscription.
 * OnAssault picks the direction, and DoHideShowAll tweens every recorded panel, using
 * MoveToByAnchor for the off-screen target.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Plugins.Evolution.Util;
using UnityEngine;
using Yarx;
using Yarx.Collections;

public class AssaultInterfaceController : MonoBehaviour {
    /// <summary>
    /// Created in OnEnable and disposed in OnDisable, so the channel subscription lives only while
    /// the component is enabled.
    /// </summary>
    private CompositeDisposable _subscriptions;
    /// <summary>
    /// Each entry is a panel, its resting local position and its anchor side; calls made before
    /// Start fills the list move nothing.
    /// </summary>
    private readonly List<Tuple<Transform, Vector3, UIAnchor.Side>> _panelTransforms = new List<Tuple<Transform, Vector3, UIAnchor.Side>>();
    /// <summary>
    /// Real time of the latest hide, stamped once per panel in the hide branch.
    /// </summary>
    private float _lastTimeHide;
    
    private void OnEnable() {
        _subscriptions = new CompositeDisposable();
        _subscriptions.Add(
            CommandsStreams.MainBaseAssaultChan.Subscribe(OnAssault));
    }
    
    private IEnumerator Start() {
        yield return null;
        yield return null;
        yield return null; // Waiting for UIAnchor execution, where original position will be set

        foreach (Transform root in transform.parent) {
            if (root.name.StartsWith("Left") || root.name.StartsWith("Right")) {
                UIAnchor.Side side = root.GetComponent<UIAnchor>().side;
                Transform tr = root.transform.GetChild(0);
                Vector3 pos = tr.localPosition;
                var tup = Tuple.Create(tr, pos, side);
                _panelTransforms.Add(tup);
            }
        }
        OnAssault(CommandsStreams.MainBaseAssaultChan.CurrentValue);
    }

    private void OnDestroy() {
        _panelTransforms.Clear();
    }

    private void OnDisable() {
        _subscriptions.Dispose();
    }

    private void OnAssault(bool inAssault) {
        bool atBase = ModelGame.I != null && ModelGame.I.CurrentLocation != null && ModelGame.I.CurrentLocation.IsStartLocation;
        // Panels hide only for an assault at the start location when over a second has passed
        // since the last hide; every other case sends them home, so a repeated assault value
        // within that second brings them back.
        bool show = inAssault && atBase && (Time.realtimeSinceStartup - _lastTimeHide) > 1f;
        DoHideShowAll(!show);
    }

    private void DoHideShowAll(bool show) {
        foreach (Tuple<Transform, Vector3, UIAnchor.Side> tuple in _panelTransforms) {
            if (show) {
                // ShowAll
                Vector3 target = tuple.Item2;
                // Already home: only stop any tween still running, such as a pending hide.
                if (tuple.Item1.localPosition.Eqv(target)) {
                    Go.killAllTweensWithTarget(tuple.Item1);
                    continue;
                }
                TweenConfig tc = new TweenConfig().localPosition(target, false).setDelay(1).setEaseType(EaseType.QuadOut);
                Go.killAllTweensWithTarget(tuple.Item1);
                Go.to(tuple.Item1, 2, tc);
            } else {
                // HideAll
                _lastTimeHide = Time.realtimeSinceStartup;
                
                // Example: a Left panel resting at (120, 40, 0) heads to (-500, 40, 0).
                Vector3 target = MoveToByAnchor(tuple.Item3, tuple.Item2);
                TweenConfig tc = new TweenConfig().localPosition(target, false).setDelay(1).setEaseType(EaseType.QuadIn);
                Go.killAllTweensWithTarget(tuple.Item1);
                Go.to(tuple.Item1, 1, tc);
            }
        }
    }

    private Vector3 MoveToByAnchor(UIAnchor.Side side, Vector3 orig) {
        switch (side) {
            case UIAnchor.Side.BottomLeft:
            case UIAnchor.Side.BottomRight:
            case UIAnchor.Side.Bottom:
                return new Vector3(orig.x, -500f, orig.z);
            case UIAnchor.Side.Left:
            case UIAnchor.Side.TopLeft:
                return new Vector3(-500f, orig.y, orig.z);
            case UIAnchor.Side.TopRight:
            case UIAnchor.Side.Right:
                return new Vector3(500f, orig.y, orig.z);
            // Top and Center panels keep their position and never leave the screen; any unlisted
            // side throws.
            case UIAnchor.Side.Top:
            case UIAnchor.Side.Center:
                return orig;
            default:
                throw new ArgumentOutOfRangeException("side");
        }
    }
}
