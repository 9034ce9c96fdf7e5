/*
 * Shows the HUD divider when the player is ready and hides it when the battle finishes, listening
 * only while enabled.
 */
using Assets.Plugins.Evolution.Protocols.Battle;
using Assets.Plugins.Evolution.Protocols.GUICommands;
using Evolution.Protocols.Battle;
using Yarx;
using UnityEngine;

public class HUDVerticalDivider : MonoBehaviour
{
    private CompositeDisposable _subscriptions;
    public UITiledSprite Divider;

    void OnEnable() {
        _subscriptions = new CompositeDisposable
                             {
            CommandsStreams.Main.Subscribe<GUIPlayerReady>(OnPlayerReady),
            CommandsStreams.Main.Subscribe<FinishBattle>(OnBattleFinish)                
                             };
    }

    void OnDisable() {
        _subscriptions.Dispose();
    }

    void OnBattleFinish(FinishBattle finishBattle) {
        ShowInterface(false);
    }

    void OnPlayerReady(GUIPlayerReady guiPlayerReady) {
        ShowInterface(true);
    }

    public void ShowInterface(bool show) {
        // Hiding keeps the white tint but sets alpha to zero, so the sprite stays in place but
        // cannot be seen.
        Divider.color = show ? Color.white : new Color(1f, 1f, 1f, 0f);
    }

}
