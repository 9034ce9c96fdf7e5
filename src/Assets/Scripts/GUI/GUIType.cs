/*
 * Shows and hides the panel by switching its own GameObject on and off as battle messages arrive
 * on the main command stream. It hides on a successful sniper shot mode, boss arrival, the
 * player's death, the resurrection window and a switch to the Bank GUI. It shows again on
 * resurrection, the end of the boss intro, or when the sniper target is hidden.
 */
using System;
using UnityEngine;

using ServerData;
using Evolution.Protocols.Game;
using Evolution.Protocols.Battle;

using Yarx;

/// <summary>
/// Данный класс отвечает за показ и скрытие верхней левой панели боя.
/// </summary>
public class BattleTopLeftController : MonoBehaviour
{
    private CompositeDisposable _subscriptions;
    // Use this for initialization
    void Start()
    {
        // These subscriptions stay alive while the object is inactive, so the show messages can
        // turn the panel back on; only OnDestroy ends them.
        _subscriptions = new CompositeDisposable();
        _subscriptions.Add(CommandsStreams.Main.Subscribe<BeginSniperShotMode>(OnBeginSniperShotMode));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<GUIHideSniperTarget>(OnGUIHideSniperTarget));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<UnitDie>(OnUnitDie));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<BossIncome>(OnBossIncome));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<BossIntroFinished>(OnBossIntroFinished));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<Ressurection>(OnRessurection));

        _subscriptions.Add(CommandsStreams.Main.Subscribe<GUISwitch>(OnGUISwitch));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<ShowRessurectionWindow>(OnShowRessurectionWindow));
    }

    private void OnDestroy()
    {
        _subscriptions.Dispose();
    }

    private void OnGUISwitch(GUISwitch obj)
    {
        // Only Bank hides the panel; a switch to any other GUI type leaves the current state as it
        // is.
        if (obj.Current == GUIType.Bank)
            gameObject.SetActive(false);
    }

    private void OnRessurection(Ressurection obj)
    {
        gameObject.SetActive(true);
    }

    private void OnBossIntroFinished(BossIntroFinished obj)
    {
        gameObject.SetActive(true);
    }

    private void OnBossIncome(BossIncome obj)
    {
        gameObject.SetActive(false);
    }

    private void OnBeginSniperShotMode(BeginSniperShotMode obj)
    {
        if (obj.Type == BeginSniperShotMode.TypeE.Success)
        {
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Called when [GUI hide sniper target].
    /// </summary>
    /// <param name="obj">The obj.</param>
    void OnGUIHideSniperTarget(GUIHideSniperTarget obj)
    {
        // While the player is resurrecting, the panel stays hidden and OnRessurection shows it
        // instead.
        var playerUnitContr = (BattleController.I.Player as UnitController);
        if (!playerUnitContr.IsPlayerInRessurection)
        {
            gameObject.SetActive(true);
        }
    }

    private void OnUnitDie(UnitDie obj)
    {
        // Only the player's own death hides the panel; deaths of other units are ignored.
        if (obj.MyId == ModelGame.I.BattleData.PlayerUnit.Id)
        {
            gameObject.SetActive(false);
        }
    }

    private void OnShowRessurectionWindow(ShowRessurectionWindow obj)
    {
        gameObject.SetActive(false);
    }
}
