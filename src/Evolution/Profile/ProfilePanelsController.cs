/*
 * Runs a horizontally scrolling strip of profile screens that a dedicated camera clips. After a
 * drag it snaps to the nearest screen and highlights the tab button that belongs to it. While
 * enabled, it listens for GUI switch messages and for the scroll panel's drag-finished callback.
 * The first switch to one of the listed GUI types sizes the clipping camera's viewport from the UI
 * screen size and lays out the panels and scrollbars through RefreshPanels. It then applies any
 * tab switch requested before that point. Each frame, Update relayouts when the camera rect
 * changes and reselects the button when the scroll panel moves.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Yarx;
using Yarx.Collections;

public class ProfilePanelsController : MonoBehaviour
{
    #region Setup

    /// <summary>
    /// Its viewport is computed once in OnGUISwitch. Its pixel height drives every clip height and
    /// scrollbar height set in RefreshPanels.
    /// </summary>
    public Camera ClippingCamera;
    public UIDraggablePanel PanelHorizontalScroll;
    public Transform ListsRoot;
    public UIGrid ScreensGrid;
    public ProfileTabButton[] Buttons;
    public Transform DividerRoot;

    /// <summary>
    /// Raised only when a drag snaps to a screen, not when SwitchTab is called directly.
    /// </summary>
    public event Action<Transform> OnTabChanged;

    /// <summary>
    /// Built lazily on the first selection from Buttons and keyed by each button's Tab transform. A
    /// duplicate Tab is asserted against before it is added.
    /// </summary>
    private readonly Dictionary<Transform, ProfileTabButton> _tabButtonsCache
        = new Dictionary<Transform, ProfileTabButton>();
    private CompositeDisposable _subscriptions;

    /// <summary>
    /// Width of one screen in UI units. It sets the horizontal clip range and the camera viewport's
    /// width and x offset.
    /// </summary>
    public static float Width { get { return 600f; } }

    private void Start()
    {
        if (DividerRoot != null)
        {
            var localPosition = DividerRoot.localPosition;
            //↓ if ScreenWidth2D will change, this can break spring animation on scroll panel
            localPosition.x = UICamera.HalfScreenWidth2D - Width - 10;
            DividerRoot.localPosition = localPosition;
        }
    }

    private void OnEnable()
    {
        if (ClippingCamera)
        {
            // The camera is switched off on both enable and disable. Only OnGUIAfterSwitch for
            // Profile turns it back on, once the switch has completed.
            ClippingCamera.enabled = false;
        }
        Subscribe();
    }

    private void OnDisable()
    {
        if (ClippingCamera)
        {
            ClippingCamera.enabled = false;
        }
        Unsubscribe();
    }

    private void Subscribe()
    {
        // The null check stops a repeated OnEnable from subscribing, or adding the drag handler, a
        // second time.
        if (_subscriptions == null)
        {
            _subscriptions = new CompositeDisposable();

            _subscriptions.Add(CommandsStreams.Main.Subscribe<GUISwitch>(OnGUISwitch));
            _subscriptions.Add(CommandsStreams.Main.Subscribe<GUIAfterSwitch>(OnGUIAfterSwitch));

            PanelHorizontalScroll.onDragFinishedEx += OnDragFinished;
        }
    }

    private void Unsubscribe()
    {
        // Assigning null removes every handler on this delegate, not only OnDragFinished.
        PanelHorizontalScroll.onDragFinishedEx = null;
        _subscriptions.Dispose();
        _subscriptions = null;
    }

    private void Update()
    {
        // Comparing against the last applied rect means the panel relayout runs only when the
        // viewport actually changes.
        if (ClippingCamera && _prevCameraRect != ClippingCamera.rect)
        {
            RefreshPanels();
            _prevCameraRect = ClippingCamera.rect;
        }

        // Selection follows every change of position, including the frames of a spring animation.
        if (PanelHorizontalScroll.panel != null && _prevPanelPos != PanelHorizontalScroll.panel.cachedTransform.localPosition)
        {
            UpdateSelectedButton();
            _prevPanelPos = PanelHorizontalScroll.panel.cachedTransform.localPosition;
        }
    }

    private void OnGUISwitch(GUISwitch obj)
    {
        if (obj.Next == GUIType.Profile || obj.Next == GUIType.WindowPVP || obj.Next == GUIType.StoryWindow || obj.Next == GUIType.BuildingPolygon || obj.Next == GUIType.BuildingFactory || obj.Next == GUIType.WindowForceOutPVP)
        {
            // This one-time setup runs on the first matching switch only, because _isInitialized
            // is never reset.
            if (!_isInitialized)
            {
                _isInitialized = true;

                if (ClippingCamera)
                {
                    // Manual calculations
                    float x = (UICamera.ScreenWidth2D - Width) / UICamera.Scale / Screen.width;
                    float w = Width / UICamera.Scale / Screen.width;
                    // The top 154 UI units are left out of the viewport height, and y = 0 anchors
                    // the viewport to the bottom of the screen.
                    float screenTopHeight = 154;
                    float y = 0;
                    float h = (UICamera.ScreenHeight2D - screenTopHeight) / UICamera.Scale / Screen.height;

                    Rect rect = ClippingCamera.rect;
                    rect.width = w;
                    rect.x = x;
                    rect.height = h;
                    ClippingCamera.rect = rect;
                    ClippingCamera.orthographicSize = h;

                    // Recording the rect here stops Update from immediately running RefreshPanels
                    // a second time.
                    _prevCameraRect = ClippingCamera.rect;
                }

                RefreshPanels();

                // The Unity object test is also false for a button that has been destroyed.
                if (_lazySwitchTab)
                {
                    SwitchTab(_lazySwitchTab, true);
                }
                // The pending request is cleared either way, so a stale request is never replayed.
                _lazySwitchTab = null;
            }
        }

    }

    private void OnGUIAfterSwitch(GUIAfterSwitch msg)
    {
        if (msg.Next == GUIType.Profile)
        {
            if (ClippingCamera)
            {
                ClippingCamera.enabled = true;
            }
        }
    }

    private void UpdateSelectedButton()
    {
        // The target is the world-space centre of the cell that currently sits in the clip window.
        Vector3 targetPoint = GetTargetPoint();
        float minSqrtDistance = float.MaxValue;
        Transform closest = null;

        // Inactive screens are skipped, and the nearest screen is chosen by squared distance, so
        // no square root is needed.
        for (int i = 0, iMax = ScreensGrid.transform.childCount; i < iMax; i++)
        {
            Transform child = ScreensGrid.transform.GetChild(i);
            if (!child.gameObject.activeSelf)
                continue;

            float sqrtDistance = Vector3.SqrMagnitude((child.position - targetPoint));
            if (sqrtDistance < minSqrtDistance)
            {
                minSqrtDistance = sqrtDistance;
                closest = child;
            }
        }

        if (closest != null)
        {
            if (_tabButtonsCache.Count == 0)
            {
                foreach (var button in Buttons)
                {
                    Invs.Inv(!_tabButtonsCache.ContainsKey(button.Tab), "!_tabButtonsCache.ContainsKey(button.Tab)", button.Tab);
                    _tabButtonsCache.Add(button.Tab, button);
                }
            }

            // If Buttons is empty the cache stays empty and no button gets selected.
            if (_tabButtonsCache.Count > 0)
            {
                // The indexer requires the closest child to be the Tab of some button.
                _tabButtonsCache[closest].Select();
            }
        }
    }

    /// <summary>
    /// Starts from the panel's local position plus the clip centre. It then shifts by half a cell
    /// minus half the clip width and converts to world space through the scroll panel's parent. For
    /// example, with cellWidth 600 and clip width 600 the shift is 0.
    /// </summary>
    private Vector3 GetTargetPoint()
    {
        UIPanel panelInternal = PanelHorizontalScroll.panel;
        if (panelInternal == null)
        {
            // Falls back to the component when the draggable panel has no cached UIPanel yet.
            panelInternal = PanelHorizontalScroll.GetComponent<UIPanel>();
        }

        Vector3 targetPoint = panelInternal.cachedTransform.localPosition;
        targetPoint.x += panelInternal.clipRange.x;
        targetPoint.y += panelInternal.clipRange.y;

        float cellWidth = ScreensGrid.cellWidth;
        float cachedPos = cellWidth * 0.5f;
        float fakeOffsetX = cachedPos - (panelInternal.clipRange.z) * 0.5f;
        targetPoint.x += fakeOffsetX;
        targetPoint = PanelHorizontalScroll.transform.parent.TransformPoint(targetPoint);
        return targetPoint;
    }

    private void RefreshPanels()
    {
        if (ClippingCamera == null)
            return;

        var verticalScrollPanels = ListsRoot.GetComponentsInChildren<UIDraggablePanel>();
        foreach (var verticalScrollPanel in verticalScrollPanels)
        {
            var scrollPanelDynamic = verticalScrollPanel.GetComponent<UIPanel>();
            // Each vertical list is clipped to one cell wide and to the camera's pixel height
            // converted to UI units.
            scrollPanelDynamic.clipRange = new Vector4(0, 0, ScreensGrid.cellWidth, (ClippingCamera.pixelHeight)*UICamera.Scale);
            verticalScrollPanel.ResetPosition();
            Vector3 pos = scrollPanelDynamic.transform.localPosition;
            // Moving the transform by minus the clip y cancels the clip centre offset after
            // ResetPosition.
            pos.y = -scrollPanelDynamic.clipRange.y;
            scrollPanelDynamic.transform.localPosition = pos;
        }

        UIPanel panelDynamic = PanelHorizontalScroll.GetComponent<UIPanel>();
        // The horizontal strip is clipped to exactly one screen width.
        panelDynamic.clipRange = new Vector4(0, 0, Width, (ClippingCamera.pixelHeight) * UICamera.Scale);
        PanelHorizontalScroll.ResetPosition();
        Vector3 targetPos = PanelHorizontalScroll.transform.localPosition;
        targetPos.x = -panelDynamic.clipRange.x;
        PanelHorizontalScroll.transform.localPosition = targetPos;

        UIScrollBar[] scrollbarsInList = ListsRoot.GetComponentsInChildren<UIScrollBar>();
        foreach (var scrollbar in scrollbarsInList)
        {
            Vector3 sc = scrollbar.background.transform.localScale;
            // For example, a pixel height of 800 at Scale 1 stretches the background to 800 and
            // raises its parent to 400.
            sc.y = (ClippingCamera.pixelHeight) * UICamera.Scale;
            scrollbar.background.transform.localScale = sc;

            Vector3 pos = scrollbar.transform.parent.localPosition;
            pos.y = sc.y / 2f;
            scrollbar.transform.parent.localPosition = pos;
        }
    }

    private void OnDragFinished(Vector2 lastDelta)
    {
        Vector3 targetPoint = GetTargetPoint();

        //Adding mementum vector
        Vector3 fakeTarget = targetPoint - PanelHorizontalScroll.currentMomentum * (PanelHorizontalScroll.momentumAmount * 0.1f);
        PanelHorizontalScroll.currentMomentum = Vector3.zero;

        float minSqrtDistance = float.MaxValue;
        Transform closest = null;

        for (int i = 0, iMax = ScreensGrid.transform.childCount; i < iMax; i++)
        {
            Transform child = ScreensGrid.transform.GetChild(i);
            if (!child.gameObject.activeSelf)
                continue;

            float sqrtDistance = Vector3.SqrMagnitude((child.position - fakeTarget));
            if (sqrtDistance < minSqrtDistance)
            {
                minSqrtDistance = sqrtDistance;
                closest = child;
            }
        }

        if (closest != null)
        {
            // Snaps relative to the real target point, not the momentum-shifted one, so the spring
            // travels the exact distance to the chosen screen.
            SwitchTab(targetPoint, closest);

            if (OnTabChanged != null)
                OnTabChanged(closest);
        }
    }

    private void SwitchTab(Vector3 targetPoint, Transform closest, bool instant = false)
    {
        UIPanel panelInternal = PanelHorizontalScroll.panel;
        if (panelInternal == null)
        {
            panelInternal = PanelHorizontalScroll.GetComponent<UIPanel>();
        }

        // Both points are taken into panel space, so delta is the chosen screen's offset from the
        // current centre.
        Vector3 targetLocalPoint = panelInternal.cachedTransform.InverseTransformPoint(closest.position);
        Vector3 cvertedGlobalPosToPanel = panelInternal.cachedTransform.InverseTransformPoint(targetPoint);

        Vector3 delta = targetLocalPoint - cvertedGlobalPosToPanel;
        // An axis the panel does not scroll on, with scale 0, contributes no movement.
        if (PanelHorizontalScroll.scale.x == 0f) delta.x = 0f;
        if (PanelHorizontalScroll.scale.y == 0f) delta.y = 0f;
        if (PanelHorizontalScroll.scale.z == 0f) delta.z = 0f;

        // A spring strength of 100 makes the move near-instant; 8 animates it.
        SpringPanel.Begin(PanelHorizontalScroll.gameObject,
            panelInternal.cachedTransform.localPosition - delta, instant ? 100f : 8f, false);
        // Selection is made from the current position; Update keeps reselecting as the spring
        // moves.
        UpdateSelectedButton();
    }

    public void SwitchTab(Transform closest, bool instant = false)
    {
        var targetPoint = GetTargetPoint();
        SwitchTab(targetPoint, closest, instant);
    }

    /// <summary>
    /// Before the first initialisation the request is stored and replayed by OnGUISwitch. Only the
    /// latest request is kept.
    /// </summary>
    public void SwitchTab(ProfileTabButton button, bool instant = false)
    {
        if (!_isInitialized)
        {
            _lazySwitchTab = button;
            return;
        }
        SwitchTab(button.Tab, instant);
    }

    #endregion

    /// <summary>
    /// The last viewport rect that was applied, which Update compares against to decide whether to
    /// refresh.
    /// </summary>
    private Rect _prevCameraRect;
    private Vector3 _prevPanelPos;
    private bool _isInitialized;
    /// <summary>
    /// A tab requested before initialisation, held until OnGUISwitch runs.
    /// </summary>
    private ProfileTabButton _lazySwitchTab;
}
