/*
 * Builds a tutorial overlay that frames one target object with four edge sprites and points at it
 * with a hand arrow, or in swipe mode shows only a swipe hint. SetTutorialElement initializes
 * lazily and picks the mode. In highlight mode it attaches ClickReroute components to the target's
 * box colliders, aimed at this object; HideTutorialWindow removes them again. While CurrentTarget
 * is set, Update recomputes each frame the screen rectangle spanned by the target and its
 * children. When that rectangle changes, it resizes the sprites around it and places the arrow.
 * Rectangles are measured in UICamera's 2D screen units, centred on the screen with y pointing up.
 */
using System.Collections.Generic;
using Evolution.Util;
using UnityEngine;

public class TutorialWindowController : MonoBehaviour
{
    public Transform LeftSprite;
    public Transform RightSprite;
    public Transform TopSprite;
    public Transform BottomSprite;
    public GestureManager.GestureType Direction { get; private set; }

    //rendering parameters

    public GameObject CurrentTarget;
    /// <summary>
    /// Half of UICamera's 2D screen size, cached by Init.
    /// </summary>
    private float _halfScreenWidth;
    private float _halfScreenHeight;
    private bool _isInit;
    private WidgetBounds _targetBounds;
    private WidgetBounds _prevWidgetBounds = new WidgetBounds();
    private WidgetBounds _prevWidgetResult = new WidgetBounds();
    /// <summary>
    /// Caches a camera per layer, so FindCameraForLayer runs only for a new layer or when the
    /// cached camera compares equal to null.
    /// </summary>
    private readonly Dictionary<int, Camera> _camHash = new Dictionary<int, Camera>();
    /// <summary>
    /// GetObjectBounds stores the target's own last bounds here and its union in _prevWidgetResult;
    /// UpdateElementPosition also writes this field, so both methods use it for their change
    /// checks.
    /// </summary>
    private WidgetBounds _prevBounds = new WidgetBounds();

    private bool _useColliders;

    public void Update()
    {
        if (CurrentTarget != null)
        {
            UpdateElementPosition(_useColliders);
        }
    }

    /// <summary>
    /// Position holds x, y, width and height; Bounds holds the left, right, top and bottom margins
    /// from the screen edges to the rectangle.
    /// </summary>
    private struct WidgetBounds
    {
        public Vector4 Position;
        public Vector4 Bounds;
    }

    public void Init()
    {
        // Starts hidden and parks each edge sprite on its screen edge; UpdateElementPosition later
        // rescales them.
        NguiUtil.ShowWidgetsRecursively(gameObject, false);
        _halfScreenWidth = UICamera.HalfScreenWidth2D;
        _halfScreenHeight = UICamera.HalfScreenHeight2D;
        LeftSprite.localPosition = new Vector3(-_halfScreenWidth, 0, 0);
        RightSprite.localPosition = new Vector3(_halfScreenWidth, 0, 0);
        TopSprite.localPosition = new Vector3(0, _halfScreenHeight, 0);
        BottomSprite.localPosition = new Vector3(0, -_halfScreenHeight, 0);
        _isInit = true;
    }

    /// <param name="includeColliders">С этим флагом работает не во всех случаях</param>
    private WidgetBounds GetTargetBounds(GameObject target, bool includeColliders = false)
    {
        Camera cam;
        bool useTargetCam = _camHash.ContainsKey(target.layer);
        if (!useTargetCam || (useTargetCam && _camHash[target.layer] == null))
        {
            cam = NGUITools.FindCameraForLayer(target.layer);
            _camHash[target.layer] = cam;
        }
        else
        {
            cam = _camHash[target.layer];
        }

        var calculatedPoint = GUIController.CalculateScreenPoint(cam, target.transform);
        float x = calculatedPoint.x;
        float y = calculatedPoint.y;

        // Size starts from the absolute local scale; a BoxCollider size replaces it only when
        // colliders are requested and the object has no UIWidget.
        float w = Mathf.Abs(target.transform.localScale.x);
        float h = Mathf.Abs(target.transform.localScale.y);
        var collider = includeColliders ? target.GetComponent<BoxCollider>() : null;
        var widget = target.GetComponent<UIWidget>();
        if (collider != null && widget == null)
        {
            w = collider.size.x;
            h = collider.size.y;
        }

        if (widget != null)
        {
            w = Mathf.Abs(target.transform.localScale.x);
            h = Mathf.Abs(target.transform.localScale.y);

            if (widget is UILabel)
            {
                var label = widget as UILabel;
                // Labels use the printed size of their text times their scale.
                Vector2 size = label.font.CalculatePrintedSize(label.text, true, UIFont.SymbolStyle.Colored);
                w = size.x * Mathf.Abs(label.transform.localScale.x);
                h = size.y * Mathf.Abs(label.transform.localScale.y);
            }

            // Shifts the point from the pivot to the top-left corner. For example, a Center pivot
            // at (0,0) with size 100x40 gives a corner of (-50, 20).
            switch (widget.pivot)
            {
                case UIWidget.Pivot.Center:
                    x -= (w * 0.5f);
                    y += (h * 0.5f);
                    break;
                case UIWidget.Pivot.Bottom:
                    x -= (w * 0.5f);
                    y += h;
                    break;
                case UIWidget.Pivot.Top:
                    x -= (w * 0.5f);
                    break;
                case UIWidget.Pivot.Left:
                    // With a negative x scale, a left-pivoted widget extends leftward, so the
                    // corner is a full width to the left.
                    if (target.transform.localScale.x < 0)
                    {
                        x -= w;
                    }
                    y += (h * 0.5f);
                    break;
                case UIWidget.Pivot.Right:
                    x -= w;
                    y += (h * 0.5f);
                    break;
                case UIWidget.Pivot.TopLeft:
                    break;
                case UIWidget.Pivot.TopRight:
                    x -= w;
                    break;
                case UIWidget.Pivot.BottomLeft:
                    y += h;
                    break;
                case UIWidget.Pivot.BottomRight:
                    y += h;
                    x -= w;
                    break;
            }
        }

        // Margins from each screen edge: on an 800-wide screen, x = -50 and w = 100 give left =
        // 350 and right = 800 - 350 - 100 = 350.
        float left = _halfScreenWidth + x;
        float right = UICamera.ScreenWidth2D - left - w;

        float top = _halfScreenHeight - y;

        float bottom = _halfScreenHeight + y - h;

        WidgetBounds rect;
        rect.Position = new Vector4(x, y, w, h);
        rect.Bounds = new Vector4(left, right, top, bottom);

        return rect;
    }

    private WidgetBounds GetObjectBounds(GameObject target, bool includeColliders = false)
    {
        var targetBounds = GetTargetBounds(target, includeColliders);
        // When the target's own bounds equal the last ones, the child walk is skipped and the
        // stored union is returned.
        if (_prevBounds.Equals(targetBounds))
        {
            return _prevWidgetResult;
        }
        else
        {
            _prevBounds = targetBounds;
        }
        // Passing true includes inactive children, and the result also contains the target itself.
        Transform[] childs = target.GetComponentsInChildren<Transform>(true);
        WidgetBounds[] widgetBounds = new WidgetBounds[childs.Length];
        //0 - left, 1 - right, 2 - top, 3 - bottom
        float left = targetBounds.Bounds.x;

        float right = targetBounds.Bounds.y;

        float top = targetBounds.Bounds.z;

        float bottom = targetBounds.Bounds.w;

        for (int i = 0; i < childs.Length; i++)
        {
            widgetBounds[i] = GetTargetBounds(childs[i].gameObject, includeColliders);
            // Keeping the smallest margin on each side yields the union of all the rectangles.
            if (widgetBounds[i].Bounds.x < left) left = widgetBounds[i].Bounds.x;
            if (widgetBounds[i].Bounds.y < right) right = widgetBounds[i].Bounds.y;
            if (widgetBounds[i].Bounds.z < top) top = widgetBounds[i].Bounds.z;
            if (widgetBounds[i].Bounds.w < bottom) bottom = widgetBounds[i].Bounds.w;
        }
        WidgetBounds pos = new WidgetBounds();
        pos.Bounds = new Vector4(left, right, top, bottom);

        // Rebuilds size and position from the margins: left 350 and right 350 on an 800 screen
        // give width 100 and x = 400 - 350 - 50 = 0.
        float width = UICamera.ScreenWidth2D - left - right;
        float height = UICamera.ScreenHeight2D - top - bottom;

        float x = _halfScreenWidth - right - width * 0.5f;
        float y = _halfScreenHeight - top + height * 0.5f;

        pos.Position = new Vector4(x, y, width, height);
        _prevWidgetResult = pos;
        return pos;
    }

    public void SetTutorialElement(Transform target)
    {
        SetTutorialElement(target.gameObject);
    }

    private void UpdateElementPosition(bool useColliders)
    {
        Arrow.Direction = ArrowHandController.ArrowDirection.Down;
        _targetBounds = GetObjectBounds(CurrentTarget, useColliders);
        // Resizes the sprites and moves the arrow only when the union differs from _prevBounds.
        if (!_prevBounds.Equals(_targetBounds))
        {
            _prevBounds = _targetBounds;
            float left = _targetBounds.Bounds.x;
            float right = _targetBounds.Bounds.y;
            float top = _targetBounds.Bounds.z;
            float bottom = _targetBounds.Bounds.w;

            // The side sprites take the left and right margins as width and the full screen
            // height; the top and bottom sprites fill only the column above and below the target.
            LeftSprite.localScale = new Vector3(left, (float) UICamera.ScreenHeight2D);
            RightSprite.localScale = new Vector3(right, (float) UICamera.ScreenHeight2D);

            float x1 = _targetBounds.Position.x;
            float y1 = _targetBounds.Position.y;
            float w1 = _targetBounds.Position.z;
            float h1 = _targetBounds.Position.w;

            if (useColliders)
            {
                // With colliders on, the arrow and the top and bottom column use bounds recomputed
                // without colliders, while the side sprites keep the collider-based margins.
                var res = GetObjectBounds(CurrentTarget);
                x1 = res.Position.x;
                y1 = res.Position.y;
                w1 = res.Position.z;
                h1 = res.Position.w;
            }

            // x1 - w1 * 0.5 works out to left - halfScreenWidth, the left edge of the union.
            TopSprite.localPosition = new Vector3(x1 - w1 * 0.5f, _halfScreenHeight);
            BottomSprite.localPosition = new Vector3(x1 - w1 * 0.5f, -_halfScreenHeight);

            TopSprite.localScale = new Vector3(w1, top);
            BottomSprite.localScale = new Vector3(w1, bottom);

            //arrow calculation
            float arrowX1 = x1;
            // y1 - h1 * 0.5 equals halfScreenHeight - top, the upper edge of the union, so the
            // arrow sits on top of the target.
            float arrowY1 = y1 - h1 * 0.5f;

            float arr = Arrow.ArrowSprite.transform.localScale.y;

            // If the arrow's height would reach past the top of the screen, it points up instead
            // and moves down by h1 to the lower edge.
            if (arrowY1 + arr > _halfScreenHeight)
            {
                Arrow.Direction = ArrowHandController.ArrowDirection.Up;
                arrowY1 -= h1;
            }

            else
            {
                Arrow.Direction = ArrowHandController.ArrowDirection.Down;
            }

            Arrow.transform.localPosition = new Vector3(arrowX1, arrowY1, -5);
        }
    }

    public void SetTutorialElement(GameObject target, bool showHand = true, bool isSweeppe = false, GestureManager.GestureType direction = GestureManager.GestureType.SwipeDown, bool useColliders = false)
    {
        _useColliders = useColliders;
        // Initialization happens on the first call, so Init need not be called separately.
        if (!_isInit)
        {
            Init();
        }
        Direction = direction;

        // Direction is stored even on this early return; a null target is accepted only in swipe
        // mode.
        if (target == null && !isSweeppe)
        {
            return;
        }

        if (!isSweeppe)
        {
            bool showRect = true;
            TopSprite.gameObject.SetActive(showRect);
            BottomSprite.gameObject.SetActive(showRect);
            LeftSprite.gameObject.SetActive(showRect);
            RightSprite.gameObject.SetActive(showRect);
            SweepeArrow.SetActive(false);
            CurrentTarget = target;

            UpdateElementPosition(_useColliders);
            // Each BoxCollider under the target gets a ClickReroute aimed at this transform, kept
            // in clicks so HideTutorialWindow can destroy them.
            BoxCollider[] childs = CurrentTarget.GetComponentsInChildren<BoxCollider>();
            clicks = new ClickReroute[childs.Length];
            for (int i = 0; i < childs.Length; i++)
            {
                clicks[i] = childs[i].gameObject.AddComponent<ClickReroute>();
                clicks[i].ClickReceiver = new[] { transform };
            }

            NguiUtil.ShowWidgetsRecursively(gameObject, true);
            Arrow.gameObject.SetActive(true);
            // The arrow object is always activated, but its widgets are shown only when showHand
            // is true.
            NguiUtil.ShowWidgetsRecursively(Arrow.gameObject, showHand);

            
        }
        else
        {
            TopSprite.gameObject.SetActive(false);
            BottomSprite.gameObject.SetActive(false);
            LeftSprite.gameObject.SetActive(false);
            RightSprite.gameObject.SetActive(false);
            // Direction is set before Setup, which resets the hand to that direction's start
            // point.
            Sweepe.Direction = direction;
            Sweepe.Setup();
            SweepeArrow.SetActive(true);
            Arrow.gameObject.SetActive(false);
            NguiUtil.ShowWidgetsRecursively(gameObject, true);
        }

    }

    private ClickReroute[] clicks = {};

    public void HideTutorialWindow()
    {
        NguiUtil.ShowWidgetsRecursively(gameObject, false);
        // Destroys the added ClickReroute components and clears CurrentTarget, so Update stops
        // tracking.
        if (clicks != null)
        {
            for (int i = 0; i < clicks.Length; i++)
            {
                Destroy(clicks[i]);
                clicks[i] = null;
            }
        }
        CurrentTarget = null;
    }

    private void ClickHandler(GameObject sender)
    {
        // Hides the window first, then reports the clicked object to TutorialsController.
        HideTutorialWindow();
        TutorialsController.I.OnCurrentTutorialElementClick(sender);
    }

    public GameObject SweepeArrow;

    public ArrowHandController Arrow;
    public SweepeHandController Sweepe;
}
