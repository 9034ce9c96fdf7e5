/*
 * Drives one side of the battle arena. It turns battle model commands from CommandsStreams.Main
 * into unit animations, heals, damage, sounds and voice lines, and for the Left side it also
 * relays reload and ability events between the GUI and the model. Every controller subscribes to
 * the same stream, so most handlers return early unless the message's side matches ArenaSide or
 * its unit id belongs to Units. Start builds Slots from the arena pivots, and PlayVoice picks a
 * random active unit that can voice an event.
 */
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Plugins.Evolution.Protocols.Battle;
using Assets.Plugins.Evolution.Protocols.GUICommands;
using Evolution.GameModel;
using Evolution.Protocols.Battle;
using Evolution.Protocols.BattleOut;
using HutongGames.PlayMaker;
using ServerData;
using UnityEngine;
using Yarx;
using Random = UnityEngine.Random;

public class PlayerController : MonoBehaviour
{
    #region Fields

    /// <summary>
    /// Created in OnEnable and disposed in OnDisable; the handlers below run only while the
    /// component is enabled.
    /// </summary>
    private CompositeDisposable _subscriptions;
    /// <summary>
    /// Whether the near-victory voice has already fired during the current low-health stretch.
    /// </summary>
    private bool _nearVictory;
    /// <summary>
    /// Filled outside this class; the side checks, health ratio and voice selection all work from
    /// this list.
    /// </summary>
    public readonly List<UnitController> Units = new List<UnitController>();

    #endregion


    #region Properties

    public ArenaSideE ArenaSide { get; set; }
    /// <summary>
    /// Keyed by slot id, which equals insertion order 0, 1, 2 ... from Start.
    /// </summary>
    public Dictionary<int, ArenaSlot> Slots { get; private set; }
    /// <summary>
    /// Assigned in Start, so it is null for any command delivered after OnEnable but before Start.
    /// </summary>
    public PlayMakerFSM Fsm { get; private set; }

    #endregion

    #region Methods

    private void OnEnable()
    {
        _subscriptions = new CompositeDisposable();

        _subscriptions.Add(
            CommandsStreams.Main.Subscribe<GUIReloadCommand>(GUIReloadClickHandler));
        _subscriptions.Add(
            CommandsStreams.Main.Subscribe<GUIAbilityCommand>(GUIAbilityCommandHandler));
        _subscriptions.Add(
            CommandsStreams.Main.Subscribe<ReloadAmmo>(ModelReloadAmmoHandler));
        _subscriptions.Add(
            CommandsStreams.Main.Subscribe<ReloadAmmoTimeChanged>(ModelReloadAmmoTimeChanged));
        _subscriptions.Add(
            CommandsStreams.Main.Subscribe<StopReloadAmmo>(ModelStopReloadAmmoHandler));
        _subscriptions.Add(
            CommandsStreams.Main.Subscribe<ApplyHealthPotion>(ModelApplyHealthPotion));
        _subscriptions.Add(
            CommandsStreams.Main.Subscribe<ThrowGrenadeCommand>(ModelThrowGrenadeCommand));
        _subscriptions.Add(
            CommandsStreams.Main.Subscribe<AbilityAvailable>(ModelAbilityAvailable));
        _subscriptions.Add(
            CommandsStreams.Main.Subscribe<ApplyGrenadeDamage>(ModelApplyGrenadeDamage));
        _subscriptions.Add(
            CommandsStreams.Main.Subscribe<ApplyAmmo>(ModelApplyAmmo));

        _subscriptions.Add(
            CommandsStreams.Main.Subscribe<ShowAttackDamage>(ShowAttackDamageHandler));
        _subscriptions.Add(
            CommandsStreams.Main.Subscribe<StartIntro>(StartIntroHandler));
        _subscriptions.Add(
            CommandsStreams.Main.Subscribe<FinishBattle>(FinishBattleHandler));
        _subscriptions.Add(
            CommandsStreams.Main.Subscribe<BeginSniperShotMode>(OnBeginSniperShotMode));
    }

    private void OnBeginSniperShotMode(BeginSniperShotMode obj)
    {
        // Fires on this controller's FSM for both sides, because no side check is made here.
        Fsm.Fsm.Event("ReactOnSniperMode");
        
    }

    private void ModelApplyAmmo(ApplyAmmo obj)
    {
        if(obj.Side != ArenaSide)
            return;
        // Only living units receive the buff bullet.
        foreach (var unit in Units)
        {
            if(unit.Health > 0)
                unit.CastBuffBullet();
        }

        SoundController.I.PlayWeaponSound(null, "Gun");

        // Cooldown arrives in milliseconds: 3000 becomes 3 seconds for the GUI.
        CommandsStreams.Main.OnNext(new GUIAbilityStart(obj.Item, obj.Count, obj.Cooldown / 1000.0f));
    }

    private void ShowAttackDamageHandler(ShowAttackDamage msg)
    {
        int hp = 0;
        int maxHp = 0;
        foreach (var unit in Units)
        {
            hp += unit.Health;
            maxHp += unit.MaxHealth;
        }

        // Compares this side's remaining health fraction with the server percentage: with
        // SoundNearVictory 25, 20 of 100 HP gives 0.2 < 0.25. With no units, 0/0 is NaN and the
        // comparison is false.
        var nearVictory = hp / (float)maxHp < ModelGame.I.ServerData.SettingsBattle.SoundNearVictory / 100.0f;

        // Edge-triggered: the opponent's NearVictory voice plays once when the fraction first
        // drops below the threshold, and again only after the fraction has risen back to or above
        // it.
        if (!_nearVictory && nearVictory)
        {
            _nearVictory = true;
            var opponent = BattleController.I.GetOpponent(this);
            if(opponent)
                opponent.PlayVoice(ServerData.SoundProfileEntry.EventE.NearVictory);
        }
        else if (nearVictory == false)
        {
            _nearVictory = false;
        }
    }

    private void StartIntroHandler(StartIntro msg)
    {
        // The hello voice follows the intro 1.5 seconds later through PlayHelloDelay.
        StartCoroutine(PlayHelloDelay());
    }

    private void FinishBattleHandler(FinishBattle msg)
    {
        if(msg.IsWin)
            PlayVoice(ServerData.SoundProfileEntry.EventE.Win);
    }

    private IEnumerator PlayHelloDelay()
    {
        yield return new WaitForSeconds(1.5f);
        PlayVoice(ServerData.SoundProfileEntry.EventE.HelloInBattle);
    }


    private void ModelApplyGrenadeDamage(ApplyGrenadeDamage obj)
    {
        // Only the attacker's controller applies the damage, and only to opponent units listed in
        // HealthChange; the other units are left untouched.
        if (obj.AttackerSide != ArenaSide)
            return;
        var defender = BattleController.I.GetOpponent(this);


        foreach (var unit in defender.Units)
        {
            var changes = obj.HealthChange.FirstOrDefault(h => h.UnitId == unit.Id);
            if (changes != null)
                unit.StrongDamage(changes.HealthChange, obj.AttackerSide == ArenaSideE.Left);
        }
    }

    private void ModelAbilityAvailable(AbilityAvailable obj)
    {
        // Only the Left side tells the GUI that the ability is usable again.
        if (ArenaSide == ArenaSideE.Left)
            CommandsStreams.Main.OnNext(new GUIAbilityEnd(obj.AbilityType, obj.IsFreezeGrenade));
    }

    private void ModelThrowGrenadeCommand(ThrowGrenadeCommand obj)
    {
        // Only the controller that owns UnitId animates the throw; the other controller finds no
        // unit and skips this block.
        var unit = Units.FirstOrDefault(u => u.Id == obj.UnitId);
        if (unit != null)
        {
            const string commonType = "Weapons/Grenade/001_grenade/001_grenade";

            // Falls back to the 001_grenade prefab when the item has no non-empty Model skill.
            var gType = commonType;
            var model = obj.Item.GetSkillNT<Skill>("Model");
            if (model != null && !string.IsNullOrEmpty(model.Value))
                gType = Utils.F("Weapons/Grenade/{0}/{0}", model.Value);

            string effects;
            // Unknown grenade types use the common explosion effect.
            switch (obj.GrenadeType)
            {
                case ThrowGrenadeCommand.GrenadeTypeE.Common:
                    effects = "Effects/attack/expl_grenade/fx_grenade_expl";
                    break;
                case ThrowGrenadeCommand.GrenadeTypeE.Freeze:
                    effects = "Effects/attack/expl_grenade/fx_grenade_expl_freeze";
                    break;
                case ThrowGrenadeCommand.GrenadeTypeE.Combastion:
                    effects = "Effects/attack/expl_grenade/fx_grenade_expl_fire";
                    break;
                case ThrowGrenadeCommand.GrenadeTypeE.Nuke:
                    effects = "Effects/attack/expl_grenade/fx_grenade_expl_nuke";
                    break;
                default:
                    effects = "Effects/attack/expl_grenade/fx_grenade_expl";
                    break;
            }

            // These FSM variables are written before the AnimateThrow event, so the throw sequence
            // reads this grenade's prefab, flight time in seconds, effect, id and sound.
            unit.Fsm.Fsm.Variables.GetFsmString("GrenadePrefabPath").Value = gType;
            unit.Fsm.Fsm.Variables.GetFsmFloat("GrenadeFlyTime").Value = obj.ApplyDamageTimeout / 1000f;
            unit.Fsm.Fsm.Variables.GetFsmString("GrenadeExplosionPrefabPath").Value = effects;
            unit.Fsm.Fsm.Variables.GetFsmInt("GrenadeId").Value = obj.GrenadeId;
            unit.Fsm.Fsm.Variables.GetFsmString("ExplosionSound").Value = obj.GrenadeType == ThrowGrenadeCommand.GrenadeTypeE.Freeze
                ? "grenade_freeze"
                : "granata";

            unit.Fsm.Fsm.Event("AnimateThrow");
            SoundController.I.PlayWeaponSound(unit.gameObject, "granata_throw");

            // Allies add a throw voice line on top of the weapon sound.
            if (unit.Role == ModelUnit.RoleE.Ally)
                unit.PlayVoice(ServerData.SoundProfileEntry.EventE.AllyThrowGrenade);
        }

        if (obj.Side == ArenaSideE.Left)
        {
            CommandsStreams.Main.OnNext(new GUIAbilityStart(obj.Item, obj.Count, obj.Cooldown));
            CommandsStreams.Main.OnNext(new GUIReloadEnd(obj.UnitId));
        }
        if (obj.Side == ArenaSideE.Right)
        {
            PlayVoice(ServerData.SoundProfileEntry.EventE.Grenade);
        }
    }

    private UnitController GetRandomVoiceUnit(ServerData.SoundProfileEntry.EventE type)
    {
        List<UnitController> units = new List<UnitController>();
        foreach (var unit in Units)
        {
            if (unit.gameObject.activeSelf && unit.HasVoice(type))
                units.Add(unit);
        }

        // Random.Range with ints excludes the upper bound, so each eligible unit has an equal
        // chance; returns null when no active unit has the voice.
        return units.Count <= 0 ? null : units[Random.Range(0, units.Count)];
    }

    private void ModelApplyHealthPotion(ApplyHealthPotion obj)
    {
        if (obj.Side != ArenaSide)
            return;

        foreach (var unit in Units)
        {
            // Units without a matching entry are not healed.
            var changes = obj.HealthChange.FirstOrDefault(p => p.UnitId == unit.Id);
            if (changes == null)
                continue;
            unit.Heal(changes.HealthChange);
        }

        // The GUI cooldown starts only for Left and only when an item caused the heal.
        if (obj.Side == ArenaSideE.Left && obj.Item != null)
        {
            CommandsStreams.Main.OnNext(new GUIAbilityStart(obj.Item, obj.Count, obj.Cooldown / 1000.0f));
        }

        // Left and Right play different heal sounds, both at the world origin.
        if (obj.Side == ArenaSideE.Left)
            SoundController.I.PlayWeaponSound(Vector3.zero, "grenade_heal");
        else
            SoundController.I.PlayWeaponSound(Vector3.zero, "medicheal");
    }

    

    private void GUIAbilityCommandHandler(GUIAbilityCommand obj)
    {
        // Only the Left side's ability buttons are handled.
        if (ArenaSide != ArenaSideE.Left)
            return;

        // The four ability item types are forwarded to the model as AbilityButtonPressed; any
        // other type is logged and ignored.
        switch (obj.AbilityItem.Type)
        {
            case Item.TypeE.Grenade:
            case Item.TypeE.HealPotion:
            case Item.TypeE.Airstrike:
            case Item.TypeE.Ammo:
                CommandsStreams.Main.OnNext(new AbilityButtonPressed(obj.AbilityItem));
                break;
            default:
                Utils.LogForce("ERROR:", obj.AbilityItem, "is not ability");
                break;
        }
    }
    private void ModelStopReloadAmmoHandler(StopReloadAmmo obj)
    {
        // Units.All(u => u.Id != id) is true when no unit here matches, including when the list is
        // empty, so only the Left controller that owns the unit replies.
        if (ArenaSide != ArenaSideE.Left || Units.All(u => u.Id != obj.UnitId))
            return;
        CommandsStreams.Main.OnNext(new GUIReloadEnd(obj.UnitId));
    }
    
    private void ModelReloadAmmoTimeChanged(ReloadAmmoTimeChanged obj)
    {
        if (ArenaSide != ArenaSideE.Left || Units.All(u => u.Id != obj.UnitId))
            return;
        // Milliseconds to seconds: a DeltaTime of 500 becomes 0.5.
        CommandsStreams.Main.OnNext(new GUIReloadCooldown(obj.UnitId, obj.DeltaTime / 1000.0f));
    }
    
    private void ModelReloadAmmoHandler(ReloadAmmo obj)
    {
        if (ArenaSide != ArenaSideE.Left || Units.All(u => u.Id != obj.UnitId))
            return;
        Utils.Log("PlayerController Reload handler");
        // Timeout and TotalTime are both converted from milliseconds to seconds.
        CommandsStreams.Main.OnNext(new GUIReloadStart(obj.UnitId, obj.Timeout / 1000.0f, obj.TotalTime / 1000.0f));
    }
    private void GUIReloadClickHandler(GUIReloadCommand obj)
    {
        if (ArenaSide != ArenaSideE.Left || Units.All(u => u.Id != obj.UnitId))
            return;
        // Forwards a reload-button click on a Left unit to the model as FastReloadClicked.
        CommandsStreams.Main.OnNext(new FastReloadClicked(obj.UnitId));
    }

    private void OnDisable()
    {
        _subscriptions.Dispose();
    }

    private void Start()
    {
        Fsm = GetComponent<PlayMakerFSM>();
        // ArenaSide must be set before Start; any side other than Left or Right leaves Slots
        // empty.
        Slots = new Dictionary<int, ArenaSlot>();

        switch (ArenaSide)
        {
            case ArenaSideE.Left:
                foreach (var t in BattleController.I.UnitedArenaPivots.PlayerSlots)
                {
                    
                    // Ids come from Slots.Count, so they run 0, 1, 2 in pivot order.
                    var slot = new ArenaSlot(Slots.Count)
                    {
                        Position = t.transform.position
                    };
                    Slots.Add(slot.Id, slot);
                }
                break;
            case ArenaSideE.Right:
                // Index i also reads the Middle and Near arrays, so each must be at least as long
                // as EnemySlotsFar.
                for (var i = 0; i < BattleController.I.UnitedArenaPivots.EnemySlotsFar.Length; i++)
                {
                    var slot = new ArenaSlot(Slots.Count)
                    {
                        FarPosition = BattleController.I.UnitedArenaPivots.EnemySlotsFar[i].transform.position,
                        MiddlePosition =
                            BattleController.I.UnitedArenaPivots.EnemySlotsMiddle[i].transform.position,
                        NearPosition = BattleController.I.UnitedArenaPivots.EnemySlotsNear[i].transform.position
                    };
                    Slots.Add(slot.Id, slot);
                }
                break;
        }
    }

    public void PlayVoice(ServerData.SoundProfileEntry.EventE type)
    {
        // No sound plays when no active unit has a voice for this event.
        var unit = GetRandomVoiceUnit(type);
        if (unit)
            unit.PlayVoice(type);
    }

    #endregion
}
