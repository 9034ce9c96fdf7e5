/*
 * Drives one unit entry in a squad list: it shows the unit's name, icon, rank, health, main damage
 * and bonus damage, a status plate and a button that moves the unit into or out of the squad. Init
 * fills the visuals from a ModelUnit and its server record, and Select highlights the entry
 * through a static reference shared by all instances. ClickHandler changes the unit's SquadStatus
 * and publishes GUISquadStateChanged. Handlers subscribed in Start keep the entry in step when a
 * rank is bought or another unit joins the squad.
 */
using System;
using Assets.Plugins.GameModel;
using Evolution.GameModel;
using Evolution.Protocols;
using Evolution.Protocols.Game;
using ServerData;
using UnityEngine;
using Yarx;
using ColorsNames = Assets.Plugins.GameModel.Constants.ColorsNames;

public class SquadItemController : MonoBehaviour
{
    /// <summary>
    /// Phrase keys passed to ServerData.GetPhrase in Init for the left-hand captions of the three
    /// stat lines.
    /// </summary>
    public const string LiteralHealth = "ProfileSquadHealth";
    public const string LiteralDamage = "ProfileSquadDamage";
    public const string LiteralBonus = "ProfileSquadBonus";

    private const string LiteralPlateNew = "small_button_lime";
    private const string LiteralPlateInSqaud = "small_button_olive";
    private const string LiteralBgLineOlive = "hr";
    private const string LiteralBgLineOrange = "hr_orange";
    private const string LiteralPhraseNew = "ProfileSquadStatusNew";
    private const string LiteralPhraseInSquad = "ProfileSquadStatusInSquad";
    private const string LiteralFrame = "frame_square";
    private const string LiteralFrameOrange = "frame_square_orange";
    private const string LiteralPhraseButtonExclude = "ProfileSquadButtonExclude";
    private const string LiteralPhraseButtonInclude = "ProfileSquadButtonInclude";
    private const string LiteralButtonBgGreen = "button_green";
    private const string LiteralButtonBgGray = "button_gray";
    private const string LiteralButtonBgOrange = "button_orange";
    private static readonly string[] DownUp = new[] {"down_small", "up_small"};

    /// <summary>
    /// Shared by every instance, so at most one entry holds the orange highlight; Select restores
    /// the previous entry before it claims this field.
    /// </summary>
    private static SquadItemController _selectedItem;
    /// <summary>
    /// Created in Start and disposed in OnDestroy, so the two message handlers stay live only for
    /// the component's lifetime.
    /// </summary>
    private CompositeDisposable _subscriptions;
    public GameObject ButtonSquadSwitch;
    public UIButtonMessage ButtonSquadSwitchButton;
    public GameObject LinesRoot;
    public ItemDescriptionLine LineHealth;
    public ItemDescriptionLine LineDamage;
    public ItemDescriptionLine LineBonus;
    public UILabel UnitName;
    public UISprite UnitIcon;
    public UISprite UnitFrame;
    public UISprite UnitRank;

    public UISlicedSprite[] BgLines;
    public UISlicedSprite StatusPlate;
    public PhraseLabel StatusPhrase;

    public PhraseLabel ButtonText;
    public UISlicedSprite ButtonBg;

    public bool IsSelected { get; private set;}
    public ModelUnit Unit { get; private set;}

    public ServerData.Player Proto { get; private set; }

    private void Start()
    {
        _subscriptions = new CompositeDisposable();
	    _subscriptions.Add(CommandsStreams.Main.Subscribe<UnitInSquadStatusChanged>(OnUnitInSquadStatusChanged));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<UnitRankBuyed>(OnUnitRankBuyed));
    }

    private void OnDestroy()
    {
        // Отписываемся от всех подписок
        Utils.DisposeAndSetNull(ref _subscriptions);

    }

    /// <summary>
    /// Acts only when the bought rank belongs to this entry's unit. It copies the new rank and
    /// pushes 0 into Valour, which requires Valour to be a Yarx.Subjects.UnityBehavior&lt;int&gt;.
    /// It then refreshes the rank icon, health and damage text; the bonus line is not recomputed.
    /// </summary>
    private void OnUnitRankBuyed(UnitRankBuyed msg)
    {
        if (msg.Unit.Id == Unit.Id)
        {
            Unit.Rank = msg.Unit.Rank;
            ((Yarx.Subjects.UnityBehavior<int>)Unit.Valour).OnNext(0);

            UnitRank.spriteName = Unit.Rank.Icon;
            UnitRank.MakePixelPerfect();

            LineHealth.Col02.text = Utils.F("{0}{1}", Constants.IconLife, Unit.MaxHealth.CurrentValue);
            LineDamage.Col02.text = GetDamage(Unit);
        }
    }

    /// <summary>
    /// When a different unit enters the squad while this unit is InSquad, this unit drops to None
    /// and its plate is redrawn, so a new squad member displaces the one shown here.
    /// </summary>
    private void OnUnitInSquadStatusChanged(UnitInSquadStatusChanged msg)
    {
        if (msg.Unit.Id != Unit.Id && msg.Unit.SquadStatus == SquadMemberStatus.InSquad && Unit.SquadStatus == SquadMemberStatus.InSquad)
        {
            Unit.SquadStatus = SquadMemberStatus.None;
            SetStatusPlate();
        }
    }

    /// <summary>
    /// Must run before Select or any message handler, because those read Unit and Proto.
    /// </summary>
    internal void Init(ModelUnit unit, ServerData.Player proto)
    {
        Unit = unit;
        Proto = proto;

        LineHealth.Col01.text = ModelGame.I.ServerData.GetPhrase(LiteralHealth);
        LineDamage.Col01.text = ModelGame.I.ServerData.GetPhrase(LiteralDamage);
        LineBonus.Col01.text = ModelGame.I.ServerData.GetPhrase(LiteralBonus);

        // Squad membership comes from ModelGame.I.Allies and is independent of Unit.SquadStatus.
        // Grayed out means not in the squad and the record's level is above the player's: record
        // level 5 with player level 3 grays out, and level 3 with level 3 does not.
        var inSquad = ModelGame.I.Allies.IsIn(unit.Id);
        var grayOut = false;

        if (!inSquad)
            grayOut = Proto.Level > ModelGame.I.Player.Level.CurrentValue;

        LineHealth.Col02.text = Utils.F("{0}{1}", Constants.IconLife, unit.MaxHealth.CurrentValue);
        LineDamage.Col02.text = GetDamage(Unit);
        // A null or empty bonus hides the whole bonus line instead of showing an empty value.
        var bonus = GetBonus(Unit);

        if (string.IsNullOrEmpty(bonus))
            LineBonus.gameObject.SetActive(false);
        else
        {
            LineBonus.Col02.text = bonus;
            LineBonus.gameObject.SetActive(true);
        }

        // Stat lines appear only for squad members that are not selected; Select hides them on the
        // selected entry.
        LinesRoot.SetActive(inSquad && !IsSelected);

        UnitName.text = Unit.Title;
        // A grayed-out unit uses the same picture name with "_sepia" appended.
        UnitIcon.spriteName = Unit.Picture + (!grayOut ? string.Empty : "_sepia");
        UnitIcon.MakePixelPerfect();

        UnitRank.spriteName = Unit.Rank.Icon;
        UnitRank.MakePixelPerfect();
        UnitRank.enabled = inSquad;

        ButtonSquadSwitch.SetActive(inSquad && IsSelected);

        SetStatusPlate();
    }

    /// <summary>
    /// Only the plate is redrawn here, from Unit.SquadStatus: None hides it, InSquad shows the
    /// olive plate, and New depends on membership and level.
    /// </summary>
    private void SetStatusPlate()
    {
        switch (Unit.SquadStatus)
        {
            case SquadMemberStatus.None:
                StatusPlate.enabled = false;
                StatusPhrase.enabled = false;
                break;
            // A New unit gets the lime "new" plate only while it is outside the squad and the
            // player's level has reached the record's level; otherwise the plate stays hidden.
            case SquadMemberStatus.New:
                var inSquad = ModelGame.I.Allies.IsIn(Unit.Id);
                if (!inSquad)
                {
                    if (Proto.Level > ModelGame.I.Player.Level.CurrentValue)
                    {
                        StatusPlate.enabled = false;
                        StatusPhrase.enabled = false;
                    }
                    else
                    {
                        StatusPlate.enabled = true;
                        StatusPhrase.enabled = true;
                        StatusPlate.spriteName = LiteralPlateNew;
                        StatusPhrase.Phrase_ = LiteralPhraseNew;
                    }
                }
                else
                {
                    StatusPlate.enabled = false;
                    StatusPhrase.enabled = false;                    
                }
                break;
            case SquadMemberStatus.InSquad:
                StatusPlate.enabled = true;
                StatusPhrase.enabled = true;
                StatusPlate.spriteName = LiteralPlateInSqaud;
                StatusPhrase.Phrase_ = LiteralPhraseInSquad;
                break;
        }
    }

    /// <summary>
    /// Checks the bonus types in a fixed order and uses the first one above zero: Normal, Fire,
    /// Energy, Chemical, Combastion. With Normal 0 and Fire 5, the result is the explosion-fire
    /// symbol followed by 5. When no bonus is positive, the result is null, which Init and Select
    /// read as "hide the line".
    /// </summary>
    internal static string GetBonus(ModelUnit unit)
    {
        var format = "{0}{1}";
        var damageInt = GetBonusInt(unit);
        
        if (unit.DamageBonusNormal > 0)
            return Utils.F(format, Constants.BulletSymbol, damageInt);

        if (unit.DamageBonusFire > 0)
            return Utils.F(format, Constants.ExplosionFireSymbol, damageInt);

        if (unit.DamageBonusEnergy > 0)
            return Utils.F(format, Constants.EnergySymbol, damageInt);

        if (unit.DamageBonusChemical > 0)
            return Utils.F(format, Constants.CorrosionSymbol, damageInt);

        if (unit.DamageBonusCombastion > 0)
            return Utils.F(format, Constants.CombustionFireSymbol, damageInt);

        return null;
    }
    
    /// <summary>
    /// Uses the same priority order as GetBonus, so the number always matches the symbol chosen
    /// there; if no bonus is positive, it returns 0.
    /// </summary>
    internal static int GetBonusInt(ModelUnit unit)
    {
        if (unit.DamageBonusNormal > 0)
            return unit.DamageBonusNormal;

        if (unit.DamageBonusFire > 0)
            return unit.DamageBonusFire;

        if (unit.DamageBonusEnergy > 0)
            return unit.DamageBonusEnergy;

        if (unit.DamageBonusChemical > 0)
            return unit.DamageBonusChemical;

        if (unit.DamageBonusCombastion > 0)
            return unit.DamageBonusCombastion;

        return 0;
    }


    /// <summary>
    /// Main damage follows the bonus rule: the first positive main-damage type in the order Normal,
    /// Fire, Energy, Chemical, Combastion picks the symbol, and null means none is positive.
    /// </summary>
    internal static string GetDamage(ModelUnit unit)
    {
        var format = "{0}{1}";
        var damageInt = GetDamageInt(unit);

        if (unit.DamageMainNormal > 0)
            return Utils.F(format, Constants.BulletSymbol, damageInt);

        if (unit.DamageMainFire > 0)
            return Utils.F(format, Constants.ExplosionFireSymbol, damageInt);

        if (unit.DamageMainEnergy > 0)
            return Utils.F(format, Constants.EnergySymbol, damageInt);

        if (unit.DamageMainChemical > 0)
            return Utils.F(format, Constants.CorrosionSymbol, damageInt);

        if (unit.DamageMainCombastion > 0)
            return Utils.F(format, Constants.CombustionFireSymbol, damageInt);

        return null;
    }

    /// <summary>
    /// Its order matches GetDamage, so the number and the symbol come from the same damage type.
    /// </summary>
    internal static int GetDamageInt(ModelUnit unit)
    {
        if (unit.DamageMainNormal > 0)
            return unit.DamageMainNormal;

        if (unit.DamageMainFire > 0)
            return unit.DamageMainFire;

        if (unit.DamageMainEnergy > 0)
            return unit.DamageMainEnergy;

        if (unit.DamageMainChemical > 0)
            return unit.DamageMainChemical;

        if (unit.DamageMainCombastion > 0)
            return unit.DamageMainCombastion;

        return 0;
    }
    
    /// <summary>
    /// Membership is read before the previous entry is reset, because the switch button shows only
    /// for squad members.
    /// </summary>
    internal void Select()
    {
        var inSquad = ModelGame.I.Allies.IsIn(Unit.Id);
        
        // Restores the previous entry's olive frame and lines and hides its button. Its stat lines
        // show again only if it is in the squad, and the bonus line stays hidden when it has no
        // bonus.
        if (_selectedItem != null)
        {
            _selectedItem.UnitFrame.spriteName = LiteralFrame;
            foreach (var line in _selectedItem.BgLines)
                line.spriteName = LiteralBgLineOlive;

            var prevInSquad = ModelGame.I.Allies.IsIn(_selectedItem.Unit.Id);

            _selectedItem.ButtonSquadSwitch.SetActive(false);
            var bonus = GetBonus(_selectedItem.Unit);
            _selectedItem.LineBonus.gameObject.SetActive(!string.IsNullOrEmpty(bonus));
            _selectedItem.LinesRoot.SetActive(prevInSquad);

            _selectedItem.IsSelected = false;
        }

        LinesRoot.SetActive(false);
        UnitFrame.spriteName = LiteralFrameOrange;

        foreach (var line in BgLines)
            line.spriteName = LiteralBgLineOrange;

        ButtonSquadSwitch.SetActive(inSquad);
        
        switch (Unit.SquadStatus)
        {
            case SquadMemberStatus.None:
                SetButtonState(ColorsNames.ButtonGreenText);
                break;
            // Selecting a New unit acknowledges it: the status drops to None and
            // GUISquadStateChanged announces the change before the plate is redrawn.
            case SquadMemberStatus.New:
                Unit.SquadStatus = SquadMemberStatus.None;
                CommandsStreams.Main.OnNext(new GUISquadStateChanged());
                SetButtonState(ColorsNames.ButtonGreenText);
                break;
            case SquadMemberStatus.InSquad:
                SetButtonState(ColorsNames.ButtonOrangeText);
                break;
        }

    SetStatusPlate();
        IsSelected = true;

        // Raised before _selectedItem is reassigned, so the message carries the previously
        // selected unit, or null on the first selection, followed by the new one. Selecting the
        // same entry again reports that unit as both.
        CommandsStreams.Main.OnNext(new GUISquadSelectedUnitChanged(_selectedItem == null ? null : _selectedItem.Unit, Unit));

        _selectedItem = this;
    }

    /// <summary>
    /// Gray shows the include text and disables the button, green shows include and enables it, and
    /// orange shows exclude and enables it; any other colour leaves the button unchanged.
    /// </summary>
    private void SetButtonState(ColorsNames color)
    {
        switch (color)
        {
            case ColorsNames.ButtonGrayText:
                ButtonText.Phrase_ = LiteralPhraseButtonInclude;
                ButtonBg.spriteName = LiteralButtonBgGray;
                ButtonText.color = Constants.ColorsValues[ColorsNames.ButtonGrayText];
                ButtonSquadSwitchButton.enabled = false;
                break;
            case ColorsNames.ButtonGreenText:
                ButtonText.Phrase_ = LiteralPhraseButtonInclude;
                ButtonBg.spriteName = LiteralButtonBgGreen;
                ButtonText.color = Constants.ColorsValues[ColorsNames.ButtonGreenText];
                ButtonSquadSwitchButton.enabled = true;
                break;
            case ColorsNames.ButtonOrangeText:
                ButtonText.Phrase_ = LiteralPhraseButtonExclude;
                ButtonBg.spriteName = LiteralButtonBgOrange;
                ButtonText.color = Constants.ColorsValues[ColorsNames.ButtonOrangeText];
                ButtonSquadSwitchButton.enabled = true;
                break;
        }

    }

    /// <summary>
    /// Reacts only to the squad switch button. None and New both become InSquad with an orange
    /// exclude button, and InSquad becomes None with a green include button.
    /// </summary>
    private void ClickHandler(GameObject button)
    {
        if (button == ButtonSquadSwitch)
        {
            // Health is read as an int before the status change and written back through SetHealth
            // afterwards.
            var health = (int)ModelGame.I.Health.CurrentValue;

            switch (Unit.SquadStatus)
            {
                case SquadMemberStatus.None:
                    Unit.SquadStatus = SquadMemberStatus.InSquad;
                    SetButtonState(ColorsNames.ButtonOrangeText);
                    break;
                case SquadMemberStatus.New:
                    Unit.SquadStatus = SquadMemberStatus.InSquad;
                    SetButtonState(ColorsNames.ButtonOrangeText);
                    break;
                case SquadMemberStatus.InSquad:
                    Unit.SquadStatus = SquadMemberStatus.None;
                    SetButtonState(ColorsNames.ButtonGreenText);
                    break;
            }

            ModelGame.I.SetHealth(health);

            // Only GUISquadStateChanged is published here; this class does not raise
            // UnitInSquadStatusChanged itself.
            CommandsStreams.Main.OnNext(new GUISquadStateChanged());

            SetStatusPlate();
        }
    }
}
