/*
 * Reload button for one unit, with a fill countdown and a press animation. Setting UnitId replaces
 * the subscriptions with reload start, end and cooldown listeners filtered by that id, hides the
 * button and shows a random avatar. A reload start shows the button and starts the timer that
 * Update counts down into the fill. Cooldown messages subtract time directly, and a reload end
 * hides the button again. A click publishes a reload command for the unit.
 */
using Assets.Plugins.Evolution.Protocols.GUICommands;
using Yarx;
using UnityEngine;

public class ReloadButton: MonoBehaviour
{
    public UIFilledSprite ReloadSector;
    public Transform tweenTarget;
    public GameObject ButtonReload;
    public GameObject Bg;

    public UISprite UnitIco;

    private int _unitId;
    private float _reloadTime;
    private float _timer;

    private float _buttonPositionFromDown;

    /// <summary>
    /// Created here so that the first UnitId assignment and OnDisable have something to dispose
    /// even if no unit was ever assigned.
    /// </summary>
    private CompositeDisposable _subscriptions = new CompositeDisposable();

    public float ButtonPositionFromDown {
        get { return _buttonPositionFromDown; }
        set {
            _buttonPositionFromDown = value;
            var i = Mathf.RoundToInt(value);
            // The rounded value lifts the sector and stretches the tween target; at 15 the sector
            // sits at y=18 and the height is 109.
            ReloadSector.transform.localPosition = new Vector3(0, 3 + i, 0);
            tweenTarget.localScale = new Vector3(112, 94 + i, 0);
        }
    }

    public int UnitId {
        get { return _unitId; }
        set {
            _unitId = value;
            _subscriptions.Dispose();
            var hub = CommandsStreams.Main;
            _subscriptions = new CompositeDisposable {
                                 hub.Subscribe<GUIReloadStart>(OnReloadStart),
                                 hub.Subscribe<GUIReloadEnd>(OnGUIReloadEnd),
                                 hub.Subscribe<GUIReloadCooldown>(OnGUIReloadCooldown)
                                                     };
            EnableButton(false);
            UnitIco.enabled = true;
            // Random.Range with int arguments excludes the upper bound, so the name is "avatar_01"
            // or "avatar_02".
            UnitIco.spriteName = "avatar_0" + UnityEngine.Random.Range(1, 3);
        }
    }


    void OnReloadStart(GUIReloadStart guiReloadStart) {
        if (guiReloadStart.UnitId == UnitId)
        {
            _reloadTime = guiReloadStart.TotalTime;
            _timer = guiReloadStart.ReloadTime;
            EnableButton(true);
        }
    }

    // ReSharper disable once UnusedMember.Local
    void ClickHandler(GameObject o) {
        CommandsStreams.Main.OnNext(new GUIReloadCommand(UnitId));
        Offset(false);
    }

    // ReSharper disable once UnusedMember.Local
    void PressHandler(GameObject o) {
        Offset(true);
    }

    void Update() {
        if (_timer > 0)
        {
            _timer -= Time.deltaTime;
            // Fill is the fraction of time remaining, clamped to 0..1; with a 4 s total and 1 s
            // left it shows 0.25.
            var tfill = Mathf.Clamp01(_timer / _reloadTime);
            ReloadSector.fillAmount = tfill;
        }
    }

    // ReSharper disable once UnusedMember.Local
    void OnGUIReloadCooldown(GUIReloadCooldown guiReloadCooldown) {
        if (guiReloadCooldown.UnitId == UnitId)
        {
            // A cooldown shortens the remaining time at once; if it drops to zero or below, the
            // fill clamps to 0 and Update stops counting.
            _timer -= guiReloadCooldown.Cooldown;
            var tfill = Mathf.Clamp01(_timer / _reloadTime);
            ReloadSector.fillAmount = tfill;
        }        
    }

    // ReSharper disable once UnusedMember.Local
    void OnGUIReloadEnd(GUIReloadEnd guiReloadEnd) {
        if (guiReloadEnd.UnitId == UnitId)
        {
            EnableButton(false);
            return;
        }
    }

    void Offset(bool isPressed) {
        if (Application.isPlaying)
        {
            Go.killAllTweensWithTarget(this);
            // Tweens ButtonPositionFromDown by name, to 0 while pressed and back to 15 on click,
            // after cancelling any tween already running.
            Go.to(this, 0.2f, new TweenConfig().floatProp("ButtonPositionFromDown", isPressed ? 0 : 15, false)
                  );
        }
    }

    void Awake() {
    }

    void OnEnable() {
    }

    void OnDisable() {
        _subscriptions.Dispose();
    }

    void Start() {
        EnableButton(false);
        
    }

    void EnableButton(bool visible) {
        NGUITools.SetActive(Bg, !visible);
        NGUITools.SetActive(ButtonReload, visible);

        // Every widget under ButtonReload is enabled or disabled along with its active state.
        var cards = ButtonReload.GetComponentsInChildren<UIWidget>();
        foreach (var card in cards)
        {
            card.enabled = visible;
        }
        if (visible)
        {
            Go.killAllTweensWithTarget(this);
            ButtonPositionFromDown = 15;
        }
    }
}
