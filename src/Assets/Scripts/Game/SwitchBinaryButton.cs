/*
 * Makes the UIScrollBar on the same object act as a two-position switch: each change snaps it to 0
 * or 1, and when the side flips, it swaps the visible label and raises Switched.
 */
using System;
using UnityEngine;

[ExecuteInEditMode]
public class SwitchBinaryButton: MonoBehaviour {
    private UIScrollBar _scrollBar;
    private bool _lastLeft;

    public UILabel LeftLabel;
    public UILabel RightLabel;

    internal Action Switched;

    public bool IsCurrentLeft {
        get {
            return _scrollBar.scrollValue < 0.5;
        }
    }

    public void Start() {
        _scrollBar = GetComponent<UIScrollBar>();
        _scrollBar.onChange += OnScrollBarChange;
        OnScrollBarChange(_scrollBar);
        UpdateLabels();
    }

    private void UpdateLabels() {
        _lastLeft = IsCurrentLeft;
        if (IsCurrentLeft) {
            LeftLabel.active = false;
            RightLabel.active = true;
        } else {
            LeftLabel.active = true;
            RightLabel.active = false;
        }

        if (Switched != null) {
            Switched.Invoke();
        }
    }

    public void OnScrollBarChange(UIScrollBar sb) {
        bool switched = false;
        // For example, 0.7 snaps to 1, while 0.3 and exactly 0.5 snap to 0; values already at 0 or
        // 1 are left alone.
        if (sb.scrollValue > 0.5f) {
            if (sb.scrollValue < 1f) {
                sb.scrollValue = 1;
                switched = true;
            }
        } else if (sb.scrollValue > 0) {
            sb.scrollValue = 0;
            switched = true;
        }
        // _lastLeft holds the side recorded by the last UpdateLabels, so the labels and Switched
        // respond only to a side change.
        if (IsCurrentLeft != _lastLeft) {
            UpdateLabels();
        }
    }
}
