/*
 * Drives the on-screen view of one bonus drop: an arcing drop onto its tile, a pulse warning
 * before its life runs out, a shrink-out on removal, and collection by click. Init binds a
 * ModelBonus and links it back to this transform, and DropAnim starts the arc. Update advances
 * each timed animation, each kept in a float that stays at -1 while inactive. Clicks are passed to
 * the bonus's generator, while Collect and Remove end the object's life.
 */
using Assets.Plugins.Evolution.Util;
using static Assets.Plugins.TiledLocation.MaskSpaceModel;
using Evolution.GameModel;
using UnityEngine;
using static Evolution.GameModel.BonusGenerator;

public class BonusController : MonoBehaviour {
    private const string fxDropAuraPath = "Effects/UI/fx_drop_aura";
    private const string GUIPath = "GUI/Location/";
    private const float cDropTime = 1f;
    private ZonePoint _dropPoint;
    private Vector3 _iconSize;
    public UISprite Icon;
    public Collider IconCollider;

    public Transform Child;
    public AnimationCurve animDropHeight;
    public AnimationCurve animDropPulse;

    /// <summary>
    /// Seconds into the pulse curve; -1 means no pulse.
    /// </summary>
    private float _pulseTime = -1;
    private float _dropTime = -1;
    /// <summary>
    /// Seconds left before pulsing begins; negative means no countdown.
    /// </summary>
    private float _pulseStart = -1;
    private float _removeTime = -1;

    public float dropHeight = 1f;
    public float pulseHeight = 1.5f;
    
    private void Awake() {
        _iconSize = Icon.transform.localScale;
    }

    internal void Init(ModelBonus bonus) {
        Bonus = bonus;
        _pulseTime = -1;
        _dropTime = -1;
        _removeTime = -1;
        Bonus.Link = transform;
        SetLook(bonus.Item);

        if (!bonus.AutoTake) {
            // Pulsing begins once the remaining life reaches the critical window, e.g. LifeTime 30
            // and DropLifeCritTime 5 start it after 25 seconds; a life shorter than the window
            // starts it at once.
            _pulseStart = Mathf.Max(bonus.LifeTime - ModelGame.I.ServerData.Settings.DropLifeCritTime, 0f);
        }
    }


    private void OnDisable() {
        if (Bonus != null) {
            Bonus.Link = null;
            Bonus = null;
        }
        // A shrink-out still running when the object is disabled ends with immediate destruction.
        if (_removeTime > 0f) {
            Remove(true);
        }
    }

    private void SetLook(ServerData.Item item) {
        Utils.SetSprite(Icon, item.IconName());
        _iconSize = Icon.transform.localScale;

        // Depth grows as the item sits lower, e.g. y = -120 adds 120, so lower drops draw over
        // higher ones.
        int depth = -MathUtil.RoundToInt(transform.localPosition.y);
        Icon.depth += depth;

        Icon.alpha = 1;
        IconCollider.enabled = true;

        transform.BroadcastMessage("MarkAsChanged", null, SendMessageOptions.DontRequireReceiver);
    }

    private void AnimatePulse(float alpha) {
        Child.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.one*pulseHeight, alpha);
    }

    private void StartPulseAnim(bool start) {
        bool pulsed = _pulseTime != -1f;
        // Asking for the state already in effect does nothing, so a running pulse is not
        // restarted.
        if (start == pulsed) {
            return;
        }
        _pulseTime = start ? 0 : -1;
        Icon.alpha = start ? 0.5f : 1;
        if (!start) {
            AnimatePulse(0);
        }
    }

    internal void DropAnim(ZonePoint zonePoint) {
        transform.localPosition = Location.TileToViewport(zonePoint.DropCenter);
        _dropTime = 0;
        _dropPoint = zonePoint;
    }

    public void ShowAnim(float time = 0.25f) {
        StartPulseAnim(false);
        Child.transform.localScale = Vector3.zero;
        TweenScale.Begin(gameObject, time, Vector3.one);
    }

    private void Update() {
        if (_dropTime != -1f) {
            float alpha = Mathf.Clamp(_dropTime/cDropTime, 0f, 1f);
            
            Vector3 pos1 = Location.TileCenterToMask(_dropPoint.DropCenter);
            Vector3 pos2 = Location.TileCenterToMask(_dropPoint.Coord);
            // Vector2.Lerp discards z, which is then set from the height curve; e.g. at half time
            // the bonus is midway between the two tile points, raised by animDropHeight(0.5) times
            // dropHeight.
            Vector3 pos = Vector2.Lerp(pos1, pos2, alpha);

            pos.z = animDropHeight.Evaluate(alpha)*dropHeight;

            Vector3 posScreen = Location.MaskToViewport(pos);
            posScreen.z = 0;

            transform.localPosition = posScreen;

            _dropTime += Time.deltaTime;
            if (_dropTime > cDropTime) {
                Utils.MakeGameObj(fxDropAuraPath, transform, string.Empty);
                _dropTime = -1;
            }
        }
        if (_pulseTime >= 0f) {
            // Vector3.Lerp clamps its factor, so curve values above 1 cap the scale at
            // pulseHeight.
            AnimatePulse(animDropPulse.Evaluate(_pulseTime += Time.deltaTime));
        }
        if (_pulseStart >= 0) {
            if ((_pulseStart -= Time.deltaTime) <= 0) {
                StartPulseAnim(true);
                _pulseStart = -1;
            }
        }
        if (_removeTime >= 0) {
            _removeTime += Time.deltaTime;
            // Shrinks over 0.3 seconds; at 0.15 seconds the scale is halved.
            float alpha = Mathf.Clamp(_removeTime/0.3f, 0f, 1f);
            Child.transform.localScale = Vector3.Lerp(Vector3.one, Vector3.zero, alpha);
            if (alpha == 1) {
                Remove(true);
            }
        }
    }

    private void OnClick() {
        if (IconCollider.enabled) {
            Bonus.Generator.CollectBonus(Bonus);
        }
    }

    public void Collect() {
        if (!IconCollider.enabled) {
            return;
        }
        // Disabling the collider first makes any repeat Collect call return early.
        IconCollider.enabled = false;
        LocationDropAnim.Make(transform.parent, transform.localPosition, Bonus.Item, Bonus.Amount);
        Destroy(gameObject);
    }

    public void Remove(bool instant) {
        if (instant) {
            _removeTime = -1;
            Destroy(gameObject);
        } else {
            StartPulseAnim(false);
            _removeTime = 0f;
            Icon.alpha = 0.5f;
        }
    }

    internal ModelBonus Bonus { get; private set; }
}
