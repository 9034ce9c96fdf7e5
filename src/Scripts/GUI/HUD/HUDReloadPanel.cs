/*
 * Slides the reload and ability panels into view when the player is ready, and back down when the
 * battle finishes. When the player is ready it also gives each of the player's units a reload
 * button. Awake stores the panels' scene positions as the shown positions. Start clears the unit
 * icons and hides both panels, and a LoadContent message clears the icons again. Subscriptions
 * exist only while the component is enabled.
 */
using Assets.Plugins.Evolution.Protocols.Battle;
using Assets.Plugins.Evolution.Protocols.GUICommands;
using Evolution.Protocols.Battle;
using Yarx;
using UnityEngine;

public class HUDReloadPanel: MonoBehaviour
{
    private CompositeDisposable _subscriptions;
    public ReloadButton[] ReloadButtons;
    public Transform ReloadPanel;
    public Transform AbilityPanel;
    private Vector3 _reloadPanel;
    private Vector3 _abilityPanel;

    public void Init(PlayerController player) {
        // Units beyond the number of buttons get no button.
        for (int i = 0; i < (player.Units.Count); i++)
        {
            if (i >= ReloadButtons.Length)
            {
                break;
            }
            var unit = player.Units[i];
            // Buttons are filled from the end of the array: with 4 buttons, unit 0 gets
            // ReloadButtons[3] and unit 1 gets ReloadButtons[2].
            var reload = ReloadButtons[ReloadButtons.Length-i-1];

            reload.UnitId = unit.Id;
        }
    }

    void Awake() {
        _reloadPanel = ReloadPanel.localPosition;
        _abilityPanel = AbilityPanel.localPosition;
    }

    void OnEnable() {
        _subscriptions = new CompositeDisposable
                                 {
            CommandsStreams.Main.Subscribe<GUIPlayerReady>(OnPlayerReady),
            CommandsStreams.Main.Subscribe<LoadContent>(OnLoadContent),
            CommandsStreams.Main.Subscribe<FinishBattle>(OnBattleFinish)
            };


    }

    void OnBattleFinish(FinishBattle finishBattle) {
        ShowInterface(false);
    }

    void OnLoadContent(LoadContent loadContent) {
        CleanupIcons();

    }

    void CleanupIcons() {
        foreach (var reloadButton in ReloadButtons)
        {
            reloadButton.UnitIco.enabled = false;
        }
    }

    void OnPlayerReady(GUIPlayerReady guiPlayerReady) {

        Init(guiPlayerReady.Player);
        ShowInterface(true);
    }

    private void ShowInterface(bool show)
    {
        // Running tweens on both panels are stopped first, so a hide and a show cannot fight over
        // the position.
        Go.killAllTweensWithTarget(ReloadPanel);
        Go.killAllTweensWithTarget(AbilityPanel);
        if (!show)
        {
            // Hiding moves each panel 200 units below its shown position in 0.05 s, and showing
            // brings it back over 0.5 s.
            Go.to(ReloadPanel, 0.05f, new TweenConfig().localPosition(_reloadPanel + 200*Vector3.down, false));
            Go.to(AbilityPanel, 0.05f, new TweenConfig().localPosition(_abilityPanel + 200*Vector3.down, false));
        }
        else
        {
            Go.to(ReloadPanel, 0.5f, new TweenConfig().localPosition(_reloadPanel, false));
            Go.to(AbilityPanel, 0.5f, new TweenConfig().localPosition(_abilityPanel, false));
        }
    }

    void OnDisable() {
        _subscriptions.Dispose();
    }

    void Start() {
        CleanupIcons();
        ShowInterface(false);
    }

}
