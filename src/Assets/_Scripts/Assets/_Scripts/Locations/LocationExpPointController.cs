/*
 * Drives the arrow marker for one exploration point. Init binds the point, and ApplyState then
 * picks the arrow sprite, its flip or rotation, and a screen-plane direction from the point's
 * direction and the Enabled/Disabled state. While the state is Enabled, Update slides the arrow
 * along that direction by a curve sampled from global time. Disabling puts the arrow back at its
 * rest position. A click on a disabled point shows a message box; a click on an enabled point
 * starts exploration.
 */
using Evolution.GameModel;
using Evolution.GameModel.LocationExplorer;
using Evolution.Util;
using Assets.Plugins.TiledLocation;
using UnityEngine;

public class LocationExpPointController : MonoBehaviour {
    public UISprite Arrow;

    private StateE _state;

    public AnimationCurve AnimationCurve3;

    public ExpPoint ExpPoint { get; private set; }

    private Vector2 _dirVec;

    public StateE State {
        get { return _state; }
        set {
            // ApplyState runs only when the value changes. It reads ExpPoint.Direction, so Init
            // must have run before a changed state is assigned.
            if (_state == value)
                return;
            _state = value;
            ApplyState();
        }
    }

    public float ArrowOffset = 20;

    public float ArrowOffsetTime = 1;

    private float _showAnim = -1;

    private bool _startAnim2;

    public void Init(ExpPoint expPoint) {
        ExpPoint = expPoint;
        ApplyState();
    }

    private void ApplyState() {
        string spriteName = _state == StateE.Disabled ? "exp_iso_arrow_dis" : "exp_iso_arrow";
        string spriteName2 = _state == StateE.Disabled ? "exp_down_arrow_dis" : "exp_down_arrow";
        // Rotation is reset first so that the diagonal cases, which only flip by scale, do not
        // keep a rotation left over from a straight-direction case.
        Arrow.transform.localRotation = Quaternion.identity;

        switch (ExpPoint.Direction) {
            case ServerData.ExplorationPoint.DirectionE.NorthEast:
                Utils.SetSprite(Arrow, spriteName, true);
                // Taking Mathf.Abs before setting the sign makes the flip come out the same
                // whatever sign the scale already had.
                Arrow.transform.localScale = new Vector3(-Mathf.Abs(Arrow.transform.localScale.x), -Mathf.Abs(Arrow.transform.localScale.y), 1);
                // Diagonal directions use the isometric arrow, and the unit axis in iso space is
                // converted to the flat plane by MaskSpaceModel.
                _dirVec = MaskSpaceModel.ConvertIsoToDecart(new Vector3(-1, 0, 0));
                break;
            case ServerData.ExplorationPoint.DirectionE.NorthWest:
                Utils.SetSprite(Arrow, spriteName, true);
                Arrow.transform.localScale = new Vector3(Mathf.Abs(Arrow.transform.localScale.x), -Mathf.Abs(Arrow.transform.localScale.y), 1);
                _dirVec = MaskSpaceModel.ConvertIsoToDecart(new Vector3(0, 1, 0));
                break;
            case ServerData.ExplorationPoint.DirectionE.SouthEast:
                Utils.SetSprite(Arrow, spriteName, true);
                Arrow.transform.localScale = new Vector3(-Mathf.Abs(Arrow.transform.localScale.x), Mathf.Abs(Arrow.transform.localScale.y), 1);
                _dirVec = MaskSpaceModel.ConvertIsoToDecart(new Vector3(0, -1, 0));
                break;
            case ServerData.ExplorationPoint.DirectionE.SouthWest:
                Utils.SetSprite(Arrow, spriteName, true);
                Arrow.transform.localScale = new Vector3(Arrow.transform.localScale.x, Arrow.transform.localScale.y, 1);
                _dirVec = MaskSpaceModel.ConvertIsoToDecart(new Vector3(1, 0, 0));
                break;
            case ServerData.ExplorationPoint.DirectionE.East:
                Utils.SetSprite(Arrow, spriteName2, true);
                // Straight directions use the down-arrow sprite rotated about Z, and their _dirVec
                // is set directly in flat coordinates without conversion.
                Arrow.transform.localRotation = Quaternion.AngleAxis(90, new Vector3(0, 0, 1));
                _dirVec = new Vector2(1, 0);
                break;
            case ServerData.ExplorationPoint.DirectionE.North:
                Utils.SetSprite(Arrow, spriteName2, true);
                Arrow.transform.localRotation = Quaternion.AngleAxis(180, new Vector3(0, 0, 1));
                _dirVec = new Vector2(0, -1);
                break;
            case ServerData.ExplorationPoint.DirectionE.South:
                Utils.SetSprite(Arrow, spriteName2, true);
                Arrow.transform.localRotation = Quaternion.AngleAxis(0, new Vector3(0, 0, 1));
                _dirVec = new Vector2(0, 1);
                break;
            case ServerData.ExplorationPoint.DirectionE.West:
                Utils.SetSprite(Arrow, spriteName2, true);
                Arrow.transform.localRotation = Quaternion.AngleAxis(-90, new Vector3(0, 0, 1));
                _dirVec = new Vector2(-1, 0);
                break;
        }

        // The offset animation runs only for Enabled.
        StartAnim2(_state == StateE.Enabled);
    }

    private void Animate2(float alpha) {
        float z = Arrow.transform.localPosition.z;
        // For example, with _dirVec (1,0), ArrowOffset 20 and alpha 0.5, the arrow sits at (10,0).
        // The existing z is kept.
        Vector2 v = _dirVec * ArrowOffset * alpha;
        Arrow.transform.localPosition = new Vector3(v.x, v.y, z);
    }

    // Update is called once per frame
    void Update() {
        if (ExpPoint == null)
            return;
        if (_startAnim2) {
            // The curve is sampled at Time.time / ArrowOffsetTime rather than a per-object start
            // time, so all arrows move in phase. Any repetition comes from the curve's own wrap
            // mode.
            Animate2(AnimationCurve3.Evaluate(Time.time / ArrowOffsetTime));
        }

    }

    private void StartAnim2(bool value) {
        if (_startAnim2 == value) return;
        _startAnim2 = value;
        // When stopping, the arrow snaps back to offset zero instead of freezing mid-motion.
        if (!_startAnim2) {
            Animate2(0);
        }
    }

    private void OnFrameClick(GameObject sender) {
        if (_state == StateE.Disabled) {
            // The message box is anchored at this object's screen point, and its callback does
            // nothing.
            GUIController.I.ShowMessageBox("ExpPointNotAvailable", "OK", () => { }, false,
                GUIController.CalculateScreenPoint(gameObject));
            return;
        }

        ExpPoint.ExpStart();
    }

    public void Show(bool show) {
        // This changes only the arrow's visibility; state and the Update animation go on
        // unchanged.
        NguiUtil.ShowWidget(Arrow.gameObject, show);
    }

    public enum StateE {
        Enabled,
        Disabled,
    }
}
