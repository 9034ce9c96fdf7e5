/*
 * Runs the player's grenade throws within one battle. ThrowGrenade checks a per-type cooldown and
 * the player unit's state, queues a flying grenade whose damage lands after a timeout, and
 * publishes reload-stop and throw commands on the main command stream. ThrowSecondAbilityGrenade
 * queues a weapon-ability grenade the same way but sends no throw command and starts no cooldown.
 * Update must be called every frame: it ticks the flying grenades, applies their damage to
 * opponent units when their timers expire, and announces when a cooldown ends. Clear disposes the
 * cooldown timers and all pending grenades.
 */
using System;
using System.Collections.Generic;
using Evolution.Battle.LocalServer;
using Evolution.GameModel;
using Evolution.Protocols;
using Evolution.Protocols.Battle;
using ServerData;


namespace Assets.Plugins.GameModel {
    internal class PlayerGrenadesManager {
        BattleData _battleData;

        /// <summary>
        /// Freeze grenades and other grenades each have their own cooldown, so one kind can be
        /// thrown while the other is locked.
        /// </summary>
        TimerWithAction _lockThrowGrenade = new TimerWithAction();
        TimerWithAction _lockThrowFreezeGrenade = new TimerWithAction();

        List<FlyingGrenadeInfo> _grenades = new List<FlyingGrenadeInfo>();

        public PlayerGrenadesManager(BattleData battleData)
        {
            _battleData = battleData;
        }

        internal void ThrowGrenade(Item item, global::Evolution.GameModel.ModelUnit unit)
        {
            TimerWithAction locker = !item.IsFreezeGrenade() ? _lockThrowGrenade : _lockThrowFreezeGrenade;
            if(locker.IsInProgress) {
                return;
            }

            // Throwing is refused while the player unit cannot take damage.
            if (!_battleData.PlayerUnit.IsCanTakeDamage) {
                return;
            }
            var allPlayerUnits = _battleData.AllPlayerUnits;
            var opponentUnits = _battleData.OpponentUnits;
            // A unit passed in overrides the unit chosen by UseAbility for this throw.
            var ability = _battleData.UseAbility(item, allPlayerUnits, true);
            if(unit != null) {
                ability.UnitId = unit.InBattleId;
            }

            // With no ability item or no opponents nothing is thrown, and the cooldown is not
            // started.
            if (ability.Item != null && opponentUnits.Count > 0) {
                Damages damages = Damages.CreatePlayerGrenade(ability.Item, 100);

                
                FlyingGrenadeInfo newBullet = new FlyingGrenadeInfo() { Damages = damages, Timer = new TimerWithAction()};
                // GrenadeMakeDamageTime is given in milliseconds and converted to seconds here.
                // Update applies the damage when this timer expires.
                newBullet.Timer.Time = Utils.FromMillisecondsToSeconds(_battleData.Storage.Timeouts.GrenadeMakeDamageTime);
                _grenades.Add(newBullet);

                // If the ability's unit is unknown, a unit is picked from all player units and
                // ability.UnitId is rewritten, so the command names that same unit.
                var unitData = _battleData.GetUnitData(ability.UnitId);
                if(unitData == null) {
                    unitData = _battleData.GetUnitDataFrom(allPlayerUnits);
                    ability.UnitId = unitData.Model.InBattleId;
                }
                if(unitData != null) {
                    // The grenade lands on the slot of the thrower's current target. It keeps slot
                    // -1 when the thrower has no target.
                    var target = _battleData.GetUnitData(unitData.CurrentTargetId);
                    if(target != null) {
                        newBullet.Slot = target.Slot;
                    }
                }

                unitData.Fsm.FsmVariables.GetFsmFloat("ThrowGrenadeTime").Value = 0.25f;


                
                // Full reload is stopped before the throw command is sent.
                CommandsStreams.Main.OnNext(new StopFullReloadAmmo(unitData.Id, false));
                var timeouts = _battleData.Storage.Timeouts;
                var command = new ThrowGrenadeCommand(
                    ArenaSideE.Left,
                    ability.Item,
                    ability.Item.GrenadeAbilityCooldown(),
                    ability.Count,
                    timeouts.GrenadeMakeDamageTime,                                        
                    ability.AbilityId
                );

                command.UnitId = ability.UnitId;

                CommandsStreams.Main.OnNext(command);

                unitData.ThrowGrenade();

                // The cooldown starts only after a successful throw, and further throws of the
                // same kind return early until it expires.
                locker.Time = item.GrenadeAbilityCooldown();
            }
        }

        internal void Clear()
        {
            Utils.DisposeAndSetNull(ref _lockThrowGrenade);
            Utils.DisposeAndSetNull(ref _lockThrowFreezeGrenade);
            foreach (var item in _grenades)
            {
                Utils.Dispose(item);
            }
            _grenades.Clear();


            Utils.DisposeAndSetNull(ref _lockThrowGrenade);
            Utils.DisposeAndSetNull(ref _lockThrowFreezeGrenade);
        }

        internal void Update(float deltaTime)
        {
            // Expired grenades apply their damage to the opponents at their slot and are then
            // disposed, which nulls their Timer. The null check then skips them on later frames,
            // and they stay in the list until Clear.
            if (_grenades.Count > 0)
                foreach (var grenade in _grenades)
                {
                    if (grenade.Timer != null && grenade.Damages != null && grenade.Timer.Update(deltaTime))
                    {
                        _battleData.ApplyGrenadeDamage(grenade.Damages, ArenaSideE.Left, _battleData.OpponentUnits, grenade.Slot);
                        grenade.Dispose();
                    }
                }
            
            // The expiry of the freeze-grenade cooldown publishes AbilityAvailable with true, and
            // the expiry of the normal cooldown publishes it with false.
            if (_lockThrowFreezeGrenade.Update(deltaTime)) {                
                CommandsStreams.Main.OnNext(new AbilityAvailable(Item.TypeE.Grenade, true));
            }
            if (_lockThrowGrenade.Update(deltaTime))
            {
                CommandsStreams.Main.OnNext(new AbilityAvailable(Item.TypeE.Grenade, false));
            }
        }


        /// <summary>
        /// Pending grenade damage with its delay timer. A Slot of -1 means no target slot was
        /// found.
        /// </summary>
        class FlyingGrenadeInfo : IDisposable {
            internal TimerWithAction Timer;
            internal Damages Damages;
            internal int Slot = -1;
            public void Dispose() {
                Utils.DisposeAndSetNull(ref Timer);
            }
        }

        /// <summary>
        /// The damage percent comes from the item's reload data, raised by the
        /// GrenadeLauncherDamage tech bonus, and every damage type is replaced with "Damage". The
        /// delay is SecondAbilityGrenadeFlyTime from the server timeouts. The reload stop uses the
        /// battle's player unit id, not the unit argument.
        /// </summary>
        internal void ThrowSecondAbilityGrenade(ModelUnit unit, Item item, int slot) {
            
            CommandsStreams.Main.OnNext(new StopFullReloadAmmo(ModelGame.I.BattleData.PlayerUnit.Id, false));

            var hitsPercent = WeaponSecondAbility.AddTechBonus(item.Reload.AbilityGrenadeDamagePercent, global::ServerData.Technology.DiscoveryUpgrade.UpgradeTypeE.GrenadeLauncherDamage);

            Damages damages = Damages.CreatePlayerSecondAbilityGrenade(unit, item, hitsPercent);
            damages.ReplaceAllDamageType("Damage");
            FlyingGrenadeInfo newBullet = new FlyingGrenadeInfo() { Damages = damages, Slot = slot };
            newBullet.Timer = new TimerWithAction();
            newBullet.Timer.Time = Utils.FromMillisecondsToSeconds(ModelGame.I.ServerData.Timeouts.SecondAbilityGrenadeFlyTime);
            _grenades.Add(newBullet);                    
        }
    }
}
