/*
 * Drives a window that offers a payoff-or-attack choice against one of four kinds of location
 * model: sabotage, dominion, trader or overlord. A static Show overload stores the chosen model in
 * static fields and pushes the window. It clears the other three fields first. OnEnable hands
 * those statics to Init, which copies them into the properties, fills the UI through Invalidate
 * and subscribes to model and resource events. Update scrolls the background and ticks the timers
 * each frame, the event handlers close the window when the shown model's mission ends, and
 * OnDisable releases the subscriptions.
 */
using System;
using System.Collections.Generic;
using static Assets.Plugins.GameModel.Constants;
using Assets.Plugins.ServerData;
using Evolution;
using Evolution.GameModel;
using Evolution.Protocols.Locations;
using Evolution.Util;
using UnityEngine;
using Yarx;
using Yarx.Collections;
using Assets.Scripts.GUI;

public class CaptureWindow : MonoBehaviour
{
    /// <summary>
    /// UV x offset change per second for the background texture; at -1 the offset shrinks by one
    /// full texture width each second.
    /// </summary>
    public const float cScrollSpeed = -1f;

    internal ModelSabotage Sabotage { get; private set; }

    public ModelDominion Dominion { get; private set; }

    public ModelTrader Trader { get; private set; }

    public ModelOverlord Overlord { get; private set; }

    /// <summary>
    /// Model chosen by the last Show call, kept static so the window instance can read it in
    /// OnEnable; the Show overloads leave at most one of these four non-null.
    /// </summary>
    private static ModelSabotage _sabotage;

    private static ModelDominion _dominion;

    private static ModelTrader _trader;

    private static ModelOverlord _overlord;

    /// <summary>
    /// Attack button's local position as laid out in the scene, restored whenever no overlord is
    /// shown.
    /// </summary>
    private Vector3 _attackPos;

    private CompositeDisposable _subscriptions;

    public UILabel QuestDesc;

    public Transform PayoffButton;

    public PhraseLabel PayoffLabel;

    public Transform AttackButton;

    public PhraseLabel AttackLabel;

    public UITexture BackTexture;

    public Transform QuestBlock;

    public GameObject SummPayOff;

    public UISprite PayoffIcon;

    public Transform MissionBlock;

    public UILabel MissionTime;

    public UILabel MissionDesc;

    public Transform TraderBlock;

    public UILabel TraderReputation;

    public UILabel TraderTimer;

    public Transform TraderDiscountChild;

    public UILabel TraderDiscount;

    public Transform TraderBonusChild;

    public UILabel TraderBonusDiscount;

    public UILabel TraderBonusDiscountAdd;

    public Transform OverlordBlock;

    public UILabel OverlordTimer;

    public Texture2D RedTexture;

    public Texture2D OrangeTexture;

    private void Awake()
    {
        // Awake runs before the first OnEnable, so this captures the position before Invalidate
        // can move the button.
        _attackPos = AttackButton.transform.localPosition;
    }

    /// <summary>
    /// Called from OnEnable on every activation, so each activation builds a fresh subscription set
    /// that OnDisable disposes.
    /// </summary>
    internal void Init(
        ModelSabotage sabotage,
        ModelDominion dominion,
        ModelTrader trader,
        ModelOverlord overlord)
    {
        Sabotage = sabotage;
        Dominion = dominion;
        Trader = trader;
        Overlord = overlord;
        Invalidate();

        // Subscriptions are gathered in one CompositeDisposable so OnDisable can release them all
        // with one call.
        _subscriptions = new CompositeDisposable();
        _subscriptions.Add(CommandsStreams.Main.Subscribe<LocationSabotageEvent>(OnLocationSabotageEvent));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<DominionEvent>(OnDominionEvent));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<TraderEvent>(OnModelTraderEvent));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<OverlordEvent>(OnModelOverlordEvent));
        _subscriptions.Add(CommandsStreams.ResChan.Subscribe(OnResourceChange));
    }

    private void OnEnable()
    {
        Init(_sabotage, _dominion, _trader, _overlord);
    }

    private void OnDisable()
    {
        Utils.DisposeAndSetNull(ref _subscriptions);
    }

    private void Update()
    {
        var d = Time.deltaTime;

        var r = BackTexture.uvRect;
        // The % operator keeps the sign in C#, so x stays in (-1, 0] once it goes negative: 0
        // minus 0.02 gives -0.02, and -0.99 minus 0.02 gives -1.01 % 1 = -0.01.
        r.x = (r.x + cScrollSpeed * d) % 1;
        BackTexture.uvRect = r;

        if (Dominion != null)
        {
            // Hours come from TotalHours cast to int, so they don't wrap at a day: 26 h 5 min 3 s
            // shows as 26:05:03.
            MissionTime.text = "{0:D2}:{1:D2}:{2:D2}".F((int)Dominion.Timer.TimeLeft.TotalHours, Dominion.Timer.TimeLeft.Minutes, Dominion.Timer.TimeLeft.Seconds);
            var pos = MissionTime.transform.localPosition;
            // Places the timer 20 units past the description's right edge, taking the
            // description's x as the text centre: x 0 and width 300 give 170.
            pos.x = MissionDesc.transform.localPosition.x + MissionDesc.TextWidth / 2 + 20;
            MissionTime.transform.localPosition = pos;
        }

        if (Trader != null)
        {
            TraderTimer.text = "{0:D2}:{1:D2}:{2:D2}".F((int)Trader.Timer.TimeLeft.TotalHours, Trader.Timer.TimeLeft.Minutes, Trader.Timer.TimeLeft.Seconds);
        }

        if (Overlord != null)
        {
            OverlordTimer.text = "{0:D2}:{1:D2}:{2:D2}".F((int)Overlord.Timer.TimeLeft.TotalHours, Overlord.Timer.TimeLeft.Minutes, Overlord.Timer.TimeLeft.Seconds);
        }
    }

    /// <summary>
    /// The four model branches below run in order and are not exclusive, so if several models were
    /// set the later ones would overwrite the NPC, text, labels and background.
    /// </summary>
    public void Invalidate()
    {
        QuestBlock.gameObject.SetActive(Sabotage != null);
        MissionBlock.gameObject.SetActive(Dominion != null);
        TraderBlock.gameObject.SetActive(Trader != null);
        OverlordBlock.gameObject.SetActive(Overlord != null);
        PayoffButton.gameObject.SetActive(Sabotage != null || Dominion != null || Trader != null);

        // With an overlord the payoff button is hidden, so the attack button moves to x 0;
        // otherwise it returns to the position saved in Awake.
        if (Overlord != null)
        {
            var newPos = AttackButton.transform.localPosition;
            newPos.x = 0;
            AttackButton.transform.localPosition = newPos;
        }
        else
        {
            AttackButton.transform.localPosition = _attackPos;
        }

        if (Sabotage != null)
        {
            NpcController.Left.Init(Sabotage.Quest.Npc);
            QuestDesc.text = Sabotage.Quest.Info;
            BuildingItemController.SetResCellData(SummPayOff, Sabotage.PricePayoff.Item1.Type,
                                                  Sabotage.PricePayoff.Item2, string.Empty);

            Utils.SetSprite(PayoffIcon, Sabotage.Model.IconName);
            NguiUtil.SetButtonEnabled(PayoffButton, ColorsNames.ButtonOrangeText);
            PayoffLabel.SetPhrase("Payoff");
            AttackLabel.SetPhrase("Attack2");
            // Sabotage, dominion and overlord use the red background; only the trader switches to
            // orange.
            BackTexture.mainTexture = RedTexture;
        }

        if (Dominion != null)
        {
            NpcController.Left.Init(Dominion.Npc);
            QuestDesc.text = Dominion.Replica;
            NguiUtil.SetButtonEnabled(PayoffButton, ColorsNames.ButtonOrangeText);
            PayoffLabel.SetPhrase("BreakLabel2");
            AttackLabel.SetPhrase("Attack2");
            BackTexture.mainTexture = RedTexture;
        }

        if (Trader != null)
        {
            NpcController.Left.Init(Trader.Npc);
            QuestDesc.text = Trader.Replica;
            NguiUtil.SetButtonEnabled(PayoffButton, ColorsNames.ButtonGreenText);
            PayoffLabel.SetPhrase("Trade");
            AttackLabel.SetPhrase("Raid");

            // discounts
            var trDiscBase = Trader.Reputation;
            var trDiscNext = Trader.ReputationNextLevel;
            // Reputation reads as current over next level, e.g. 40/100.
            TraderReputation.text = "{0}/{1}".F(trDiscBase, trDiscNext);

            var discBonus = Trader.ReputationDiscountBonus;
            // A nonzero bonus switches to the bonus layout: the base percent followed by a plus
            // sign styled with the orange text colour, and the bonus phrase formatted with the
            // bonus value. Zero shows only the base percent.
            if (discBonus != 0)
            {
                TraderDiscountChild.transform.gameObject.SetActive(false);
                TraderBonusChild.transform.gameObject.SetActive(true);
                TraderBonusDiscount.text = "{0}% {1} ".F(Trader.ReputationDiscountBase, MakeSymbol("+", ColorsNames.ButtonOrangeText));
                TraderBonusDiscountAdd.text = Utils.F(ModelGame.I.ServerData.GetPhrase("TraderDiscountBonus"), discBonus);
            }
            else
            {
                TraderDiscountChild.transform.gameObject.SetActive(true);
                TraderBonusChild.transform.gameObject.SetActive(false);
                TraderDiscount.text = "{0}%".F(Trader.ReputationDiscountBase);
            }

            BackTexture.mainTexture = OrangeTexture;
        }

        if (Overlord != null)
        {
            NpcController.Left.Init(Overlord.Npc);
            QuestDesc.text = Overlord.Replica;
            AttackLabel.SetPhrase("Attack2");
            BackTexture.mainTexture = RedTexture;
        }
    }

    /// <summary>
    /// Acts on the first set model in sabotage, dominion, trader, overlord order. Sabotage, trader
    /// and overlord attacks close the window only when Attack returns true, while a dominion just
    /// gets the DominionTryAttack message box with an empty callback.
    /// </summary>
    private void OnAttackClick(GameObject sender)
    {
        Utils.LogForce("OnAttackClick");
        if (Sabotage != null)
        {
            if (Sabotage.Attack())
            {
                GUIController.I.Back();
            }
        }
        else if (Dominion != null)
        {
            GUIController.I.ShowMessageBox("DominionTryAttack", "OK", () => { }, false, GUIController.CalculateScreenPoint(sender));
        }
        else if (Trader != null)
        {
            if (Trader.Attack())
            {
                GUIController.I.Back();
            }
        }
        else if (Overlord != null)
        {
            if (Overlord.Attack())
            {
                GUIController.I.Back();
            }
        }
    }

    /// <summary>
    /// Pays the sabotage price, opens the BreakingGame screen for a dominion, or opens the shop for
    /// a trader. An overlord has no branch here, matching its hidden payoff button.
    /// </summary>
    private void OnPayoffClick(GameObject sender)
    {
        Utils.LogForce("OnPayoffClick");
        if (Sabotage != null)
        {
            Sabotage.Payoff(sender.transform);
        }
        else if (Dominion != null)
        {
            // The statics are set before Switch so they are in place when the BreakingGame screen
            // opens, with ExpContext cleared and IsManualSettings off.
            BreakingGameController.Dominion = Dominion;
            BreakingGameController.ExpContext = null;
            BreakingGameController.IsManualSettings = false;
            GUIController.I.Switch(GUIType.BreakingGame);
        }
        else if (Trader != null)
        {
            ShopController.Show(Trader);
        }
    }

    /// <summary>
    /// Like the three handlers below, reacts only to events about the exact model instance shown,
    /// compared by reference, and goes back from the window once that model's capture ends; here
    /// that is the sabotage being released.
    /// </summary>
    private void OnLocationSabotageEvent(LocationSabotageEvent msg)
    {
        if (Sabotage == null)
        {
            return;
        }
        if (!ReferenceEquals(Sabotage, msg.Sabotage))
        {
            return;
        }

        if (msg.EventType == LocationSabotageEvent.EventE.Released)
        {
            GUIController.I.Back();
        }
    }

    private void OnDominionEvent(DominionEvent msg)
    {
        if (Dominion == null)
        {
            return;
        }
        if (!ReferenceEquals(Dominion, msg.Model))
        {
            return;
        }

        // A dominion that is no longer captured closes the window.
        if (!msg.Model.IsCaptured)
        {
            GUIController.I.Back();
        }
    }

    private void OnModelTraderEvent(TraderEvent msg)
    {
        if (Trader == null)
        {
            return;
        }
        if (!ReferenceEquals(Trader, msg.Model))
        {
            return;
        }

        // The window closes once the trader mission is no longer started; the overlord handler
        // below follows the same rule.
        if (!Trader.IsStartMission)
        {
            GUIController.I.Back();
        }
    }

    private void OnModelOverlordEvent(OverlordEvent msg)
    {
        if (Overlord == null)
        {
            return;
        }
        if (!ReferenceEquals(Overlord, msg.Model))
        {
            return;
        }

        if (!Overlord.IsStartMission)
        {
            GUIController.I.Back();
        }
    }

    /// <summary>
    /// Any resource change rebuilds the whole window through Invalidate.
    /// </summary>
    private void OnResourceChange(Dictionary<Tuple<ServerData.Item.TypeE>, Tuple<int, int>> obj)
    {
        Invalidate();
    }

    /// <summary>
    /// Each Show overload stores its model and nulls the other three statics before pushing the
    /// window, so OnEnable sees only that model.
    /// </summary>
    internal static void Show(ModelSabotage sabotage)
    {
        _sabotage = sabotage;
        _dominion = null;
        _trader = null;
        _overlord = null;
        GUIController.I.Push(GUIType.CaptureWindow);
    }

    public static void Show(ModelDominion dominion, Transform target)
    {
        _sabotage = null;
        _dominion = dominion;
        _trader = null;
        _overlord = null;
        GUIController.I.Push(GUIType.CaptureWindow);
    }

    public static void Show(ModelTrader trader, Transform target)
    {
        _sabotage = null;
        _dominion = null;
        _trader = trader;
        _overlord = null;
        GUIController.I.Push(GUIType.CaptureWindow);
    }

    public static void Show(ModelOverlord overlord, Transform target)
    {
        _sabotage = null;
        _dominion = null;
        _trader = null;
        _overlord = overlord;
        GUIController.I.Push(GUIType.CaptureWindow);
    }
}
