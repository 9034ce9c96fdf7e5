/*
 * Button that requests a pause and shows the pause or play sprite according to the last
 * PauseCommand received. Clicks publish PauseClicked only while the component is enabled, which
 * PauseController switches off during its slide transitions. The subscription exists only between
 * OnEnable and OnDisable.
 */
using Assets.Plugins.Evolution.Protocols.Battle;
using Evolution.Protocols.BattleOut;
using Yarx;
using UnityEngine;

public class PauseButton: MonoBehaviour
{
    private CompositeDisposable _subscriptions;
    public UISlicedSprite PauseButtonBg;
    private int _fake;

    // ReSharper disable once UnusedMember.Local
    void OnClick()
    {
        if (enabled)
        {
            CommandsStreams.Main.OnNext(new PauseClicked(true));
        }
    }

    void Awake() {
    }

    void OnEnable() {
        _subscriptions = new CompositeDisposable {
            CommandsStreams.Main.Subscribe<PauseCommand>(Observer)};

    }

    public int ButtonState
    {
        set
        {
            // 0 shows the pause sprite, and any other value shows the play sprite.
            PauseButtonBg.spriteName = value==0 ? "pause_fg" : "play_fg";
            _fake = value;
        }
        get { return _fake; }
    }

    void Observer(PauseCommand bmc) {
        ButtonState = bmc.PauseOn ? 1 : 0;
    }

    void OnDisable() {
        _subscriptions.Dispose();
    }

    void Start() {
        
    }
}
