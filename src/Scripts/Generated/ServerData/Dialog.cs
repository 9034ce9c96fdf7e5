/*
 * Holds one dialog record from server data, together with the condition objects that say when it
 * applies. The hash constructor reads the flags, an order value, a condition sub-hash, a list of
 * dialog ids to remove, the entries and a bonus id through JsonUtils. The other two constructors
 * copy an existing dialog or take values that are already built. Links to other records stay as
 * int ids and become objects only when a property such as RamadanBonus, RemovedDialogs or a
 * condition's Location is read, by lookup in the shared Storage. IsAllLinksValid checks those ids,
 * and each condition class that holds an id offers the same check through IIsAllLinksValid.
 */
namespace ServerData
{
    using Assets.Plugins.Common;
    using System;
    using System.Collections;
    using System.Collections.Generic;
    using UnityEngine;

    /// <summary>
    /// A single dialog record. Every id lookup made by this class and its nested conditions goes
    /// through the Storage reference, so Storage has to be set before any of them is resolved.
    /// </summary>
    public class Dialog : ServerDataEntry
    {
        /// <summary>
        /// Typed as object because it can hold any one of the nested condition classes. It is null
        /// when the condition hash has no choice key or names a choice CreateCondition does not
        /// know, so readers must type-test it before use.
        /// </summary>
        internal readonly object Condition;
        internal readonly bool IsRadio;
        /// <summary>
        /// Ids of other Dialog records, kept raw until RemovedDialogs resolves them. The field
        /// initializer gives each instance its own empty list. The copy constructor and the
        /// parameter constructor replace it with the list they receive, so a copy and its source
        /// share one list.
        /// </summary>
        internal readonly List<int> _RemovedDialogs = new List<int>();
        internal readonly bool ShowOnce;
        internal readonly Storage Storage;
        /// <summary>
        /// Id into Storage.Bonus, read from the ramadanBonus key with 0 as the fallback passed.
        /// RamadanBonus resolves it again on every read.
        /// </summary>
        private readonly int _RamadanBonus;
        /// <summary>
        /// Not readonly, but only the constructors assign it. The copy constructor puts the same
        /// array instance into both dialogs.
        /// </summary>
        private DialogEntry[] _Entries;
        /// <summary>
        /// Backing store for Order. Each instance gets its own helper from IntEx.Create, and the
        /// constructors change only its Val, never the helper itself.
        /// </summary>
        private readonly IntEx Order_countable_helper__ = IntEx.Create();

        /// <summary>
        /// Copy constructor. Flags and the Order value are duplicated. Condition, the removed-id
        /// list and the entry array are the same references as in other, so adding an id to one
        /// dialog's list also adds it to the other's.
        /// </summary>
        internal Dialog(Dialog other) : base(other.Id)
        {
            this.Storage = other.Storage;
            // Only the integer is carried over. This instance keeps the helper made by its own
            // field initializer rather than sharing the one in other.
            this.Order_countable_helper__.Val = other.Order_countable_helper__.Val;
            this.ShowOnce = other.ShowOnce;
            this.IsRadio = other.IsRadio;
            this.Condition = other.Condition;
            this._RemovedDialogs = other._RemovedDialogs;
            this._Entries = other._Entries;
            this._RamadanBonus = other._RamadanBonus;
        }

        /// <summary>
        /// Builds a dialog from one parsed hash. Keys that are absent fall back to the literal
        /// values passed below: false for showOnce and isRadio, and 0 for order and ramadanBonus.
        /// </summary>
        internal Dialog(int id, Storage storage, Dictionary<string, object> hash) : base(id)
        {
            // Assigned first because CreateCondition passes this.Storage to every condition it
            // builds. Moving this line below that call would give each condition the field's
            // default value instead of the storage.
            this.Storage = storage;
            // One GetValues wrapper serves the remaining reads. Order bypasses it and goes through
            // JsonUtils.JsonGetInt straight into the helper's Val.
            JsonUtils.GetValues values = new JsonUtils.GetValues(null, hash);
            this.Order_countable_helper__.Val = JsonUtils.JsonGetInt("order", hash, 0);
            values.Get(out this.ShowOnce, "showOnce", false);
            values.Get(out this.IsRadio, "isRadio", false);
            Dictionary<string, object> conditionHash;
            // conditionHash receives the nested condition object, and CreateCondition then looks
            // inside it for the choice key.
            values.Get(out conditionHash, "condition");
            // Must run after Storage is assigned, for the reason given at the Storage assignment.
            this.Condition = this.CreateCondition(conditionHash);
            // The list is passed without out, so this readonly field cannot be replaced here. Get
            // works on the instance made by the field initializer.
            values.Get(this._RemovedDialogs, "removedDialogs");
            // Passes StorageBase.IsValidVersionFilter as the predicate over each entry hash. The
            // lambda builds a DialogEntry from the constructor's storage parameter, so every entry
            // shares the dialog's storage.
            this._Entries = values.GetArray<DialogEntry, Dictionary<string, object>>("entries", new Predicate<Dictionary<string, object>>(StorageBase.IsValidVersionFilter), new FuncD<Dictionary<string, object>, DialogEntry>(objHash => new DialogEntry(storage, objHash)));
            values.Get(out this._RamadanBonus, "ramadanBonus", 0);
        }

        /// <summary>
        /// Builds a dialog from values already in memory. Order is set through its private setter.
        /// The list and the array are stored as given, so later changes the caller makes to them
        /// show through this dialog.
        /// </summary>
        internal Dialog(Storage storage, int id, int Order_, bool ShowOnce_, bool IsRadio_, object Condition_, List<int> RemovedDialogs_, DialogEntry[] Entries_, int RamadanBonus_) : base(id)
        {
            this.Storage = storage;
            this.Order = Order_;
            this.ShowOnce = ShowOnce_;
            this.IsRadio = IsRadio_;
            this.Condition = Condition_;
            this._RemovedDialogs = RemovedDialogs_;
            this._Entries = Entries_;
            this._RamadanBonus = RamadanBonus_;
        }

        /// <summary>
        /// A constant true for every Dialog, reported to the base type.
        /// </summary>
        public override bool IsHasMinMaxVersions =>
            true;

        /// <summary>
        /// Returns the stored array itself, not a copy. Writing into it changes this dialog and any
        /// copy that shares the array.
        /// </summary>
        internal DialogEntry[] Entries =>
            this._Entries;

        /// <summary>
        /// Reads and writes both pass through the helper's Val. The private setter is reached only
        /// from the parameter constructor.
        /// </summary>
        internal int Order
        {
            get => 
                this.Order_countable_helper__.Val;
            private set => 
                this.Order_countable_helper__.Val = value;
        }

        /// <summary>
        /// Nothing is cached: each read calls Utils.GetFrom with this dialog, Storage.Bonus, the
        /// raw id and the property name. When ramadanBonus was absent from the hash, the id looked
        /// up is 0.
        /// </summary>
        internal Bonus RamadanBonus =>
            Utils.GetFrom<Bonus>(this, this.Storage.Bonus, this._RamadanBonus, "RamadanBonus");

        /// <summary>
        /// Iterator property, so nothing is looked up until a caller enumerates. Each id is
        /// resolved on its own as MoveNext advances. For ids [5, 9], the first step yields the
        /// Dialog for 5 and the second the Dialog for 9. Enumerating twice repeats every lookup.
        /// </summary>
        internal IEnumerable<Dialog> RemovedDialogs
        {
            get
            {
                // Uses the List enumerator directly. If ids are added or removed while a caller is
                // still enumerating, the next MoveNext throws InvalidOperationException, and the
                // shared list makes this possible from a copy as well.
                List<int>.Enumerator enumerator = this._RemovedDialogs.GetEnumerator();
                try
                {
                    while (enumerator.MoveNext())
                    {
                        int idValue = enumerator.Current;
                        yield return Utils.GetFrom<Dialog>(this, this.Storage.Dialogs, idValue, "_RemovedDialogs");
                    }
                }
                finally
                {
                    // Runs when the loop finishes and also when the caller disposes the iterator
                    // early, for example by breaking out of a foreach.
                    enumerator.Dispose();
                }
            }
        }

        /// <summary>
        /// Prints the raw ids for RemovedDialogs and RamadanBonus rather than the resolved objects,
        /// so building the string does no Storage lookups. Condition and Entries are formatted by
        /// Utils.ToString.
        /// </summary>
        public override string ToString() => 
            $"Order={Utils.ToString(this.Order)}, ShowOnce={Utils.ToString(this.ShowOnce)}, IsRadio={Utils.ToString(this.IsRadio)}, Condition={Utils.ToString(this.Condition)}, RemovedDialogs={Utils.ToString<int>(this._RemovedDialogs)}, Entries={Utils.ToString<DialogEntry>(this._Entries)}, RamadanBonus={Utils.ToString(this._RamadanBonus)}";

        /// <summary>
        /// Returns false at the first failing check. The checks run in order: the condition's
        /// links, then each removed-dialog id, then the bonus id. It returns true only when all of
        /// them pass, so one bad id among the removed dialogs fails the whole dialog.
        /// </summary>
        internal bool IsAllLinksValid()
        {
            // Condition is passed as object, so this helper receives whichever condition class was
            // built, whether or not it holds any ids.
            if (!GeneratorUtils.IsAllLinksValid(this.Condition))
            {
                return false;
            }
            // Stops at the first id that fails, so ids after it are not checked.
            using (List<int>.Enumerator enumerator = this._RemovedDialogs.GetEnumerator())
            {
                while (enumerator.MoveNext())
                {
                    int i = enumerator.Current;
                    if (!Utils.IsGetFromValid<Dialog>(this.Storage.Dialogs, i, "_RemovedDialogs"))
                    {
                        return false;
                    }
                }
            }
            // The bonus id is checked even when the key was absent and the id is 0. Whether 0
            // passes is up to Utils.IsGetFromValid.
            return Utils.IsGetFromValid<Bonus>(this.Storage.Bonus, this._RamadanBonus, "RamadanBonus");
        }

        /// <summary>
        /// Maps the choice string to one condition class and hands that class the same hash, so
        /// each class reads its own extra keys. The == comparison on strings is ordinal and
        /// case-sensitive. The choice "bossCome" builds a BossCome that reads unitsGroup, while
        /// "BossCome" matches nothing and ends at the log call. The first matching branch returns
        /// at once.
        /// </summary>
        private object CreateCondition(Dictionary<string, object> data)
        {
            // With no choice key the dialog simply has no condition. Condition stays null and
            // nothing is logged.
            if (!data.ContainsKey("choice"))
            {
                return null;
            }
            // Read with no fallback argument, because the key is known to be present at this
            // point.
            string choice = JsonUtils.JsonGet<string>("choice", data);
            if (choice == "firstGuardian")
            {
                // Each branch passes this.Storage and the full condition hash. Classes that take
                // no parameters ignore the hash.
                return new FirstGuardian(this.Storage, data);
            }
            if (choice == "firstArmoredTarget")
            {
                return new FirstArmoredTarget(this.Storage, data);
            }
            if (choice == "adrenaline")
            {
                return new Adrenaline(this.Storage, data);
            }
            if (choice == "locationOpenedFirstTime")
            {
                return new LocationOpenedFirstTime(this.Storage, data);
            }
            if (choice == "liveEnemiesOnLocationCount")
            {
                return new LiveEnemiesOnLocationCount(this.Storage, data);
            }
            if (choice == "startFight")
            {
                return new StartFight(this.Storage, data);
            }
            if (choice == "bossCome")
            {
                return new BossCome(this.Storage, data);
            }
            if (choice == "firstEnterInBuilding")
            {
                return new FirstEnterInBuilding(this.Storage, data);
            }
            if (choice == "unlockedLocationsOnMap")
            {
                return new UnlockedLocationsOnMap(this.Storage, data);
            }
            if (choice == "tutorialGrenadeDialog")
            {
                return new TutorialGrenadeDialog(this.Storage, data);
            }
            if (choice == "userLevel")
            {
                return new UserLevel(this.Storage, data);
            }
            if (choice == "firstEnterOnMap")
            {
                return new FirstEnterOnMap(this.Storage, data);
            }
            if (choice == "anomalyCount")
            {
                return new AnomalyCount(this.Storage, data);
            }
            if (choice == "buildingComplete")
            {
                return new BuildingComplete(this.Storage, data);
            }
            if (choice == "searchPointFirstOpen")
            {
                return new SearchPointFirstOpen(this.Storage, data);
            }
            if (choice == "openZoneOnLocation")
            {
                return new OpenZoneOnLocation(this.Storage, data);
            }
            if (choice == "allyRankUp")
            {
                return new AllyRankUp(this.Storage, data);
            }
            if (choice == "itemCraftDone")
            {
                return new ItemCraftDone(this.Storage, data);
            }
            if (choice == "firstArmorPuton")
            {
                return new FirstArmorPuton(this.Storage, data);
            }
            if (choice == "firstArmorWithWingsPuton")
            {
                return new FirstArmorWithWingsPuton(this.Storage, data);
            }
            if (choice == "firstSniperPistolPuton")
            {
                return new FirstSniperPistolPuton(this.Storage, data);
            }
            if (choice == "firstHeavyWeaponPuton")
            {
                return new FirstHeavyWeaponPuton(this.Storage, data);
            }
            if (choice == "firstOrdealsOpen")
            {
                return new FirstOrdealsOpen(this.Storage, data);
            }
            if (choice == "tutorialUnitOutline")
            {
                return new TutorialUnitOutline(this.Storage, data);
            }
            if (choice == "tutorialStandup")
            {
                return new TutorialStandup(this.Storage, data);
            }
            if (choice == "tutorialShoot")
            {
                return new TutorialShoot(this.Storage, data);
            }
            if (choice == "tutorialChangeWeapon")
            {
                return new TutorialChangeWeapon(this.Storage, data);
            }
            if (choice == "tutorialFirstSniper")
            {
                return new TutorialFirstSniper(this.Storage, data);
            }
            if (choice == "tutorialReload")
            {
                return new TutorialReload(this.Storage, data);
            }
            if (choice == "tutorialSniperShoot")
            {
                return new TutorialSniperShoot(this.Storage, data);
            }
            if (choice == "tutorialChangeTarget")
            {
                return new TutorialChangeTarget(this.Storage, data);
            }
            if (choice == "commanderEnter")
            {
                return new CommanderEnter(this.Storage, data);
            }
            if (choice == "bomberEnter")
            {
                return new BomberEnter(this.Storage, data);
            }
            if (choice == "techReady")
            {
                return new TechReady(this.Storage, data);
            }
            if (choice == "techLearned")
            {
                return new TechLearned(this.Storage, data);
            }
            if (choice == "tutorialThrowGrenade")
            {
                return new TutorialThrowGrenade(this.Storage, data);
            }
            if (choice == "techNew")
            {
                return new TechNew(this.Storage, data);
            }
            if (choice == "firstQuestEvent")
            {
                return new FirstQuestEvent(this.Storage, data);
            }
            if (choice == "lootItemTake")
            {
                return new LootItemTake(this.Storage, data);
            }
            if (choice == "firstEnterInstancesShop")
            {
                return new FirstEnterInstancesShop(this.Storage, data);
            }
            if (choice == "firstRessurectedBot")
            {
                return new FirstRessurectedBot(this.Storage, data);
            }
            // Reached by any choice string not listed above. For example, "bossGone" logs
            // "CreateCondition failed bossGone", and the null return leaves the dialog without a
            // condition instead of throwing.
            Utils.Log(new object[] { "CreateCondition failed " + choice });
            return null;
        }

        /// <summary>
        /// Condition with no parameters. The hash constructor ignores data, so both constructors
        /// produce the same object, holding only Storage.
        /// </summary>
        internal class Adrenaline
        {
            internal readonly Storage Storage;

            internal Adrenaline(Storage storage, Dictionary<string, object> data)
            {
                this.Storage = storage;
            }

            internal Adrenaline(Storage storage)
            {
                this.Storage = storage;
            }
        }

        /// <summary>
        /// Another condition with no parameters. Only the choice string that selects it tells it
        /// apart from the other such classes.
        /// </summary>
        internal class AllyRankUp
        {
            internal readonly Storage Storage;

            internal AllyRankUp(Storage storage, Dictionary<string, object> data)
            {
                this.Storage = storage;
            }

            internal AllyRankUp(Storage storage)
            {
                this.Storage = storage;
            }
        }

        /// <summary>
        /// Condition carrying one number. The hash constructor reads count with 0 as the fallback
        /// passed, and the second constructor takes the number directly.
        /// </summary>
        internal class AnomalyCount
        {
            internal readonly Storage Storage;
            /// <summary>
            /// Like Dialog's Order, the number lives in the helper's Val, and Count reads it from
            /// there.
            /// </summary>
            private readonly IntEx Count_countable_helper__ = IntEx.Create();

            internal AnomalyCount(Storage storage, Dictionary<string, object> data)
            {
                this.Storage = storage;
                this.Count_countable_helper__.Val = JsonUtils.JsonGetInt("count", data, 0);
            }

            internal AnomalyCount(Storage storage, int count)
            {
                this.Storage = storage;
                this.Count_countable_helper__.Val = count;
            }

            internal int Count
            {
                get => 
                    this.Count_countable_helper__.Val;
                private set => 
                    this.Count_countable_helper__.Val = value;
            }
        }

        /// <summary>
        /// Holds only Storage. Neither constructor reads any condition data.
        /// </summary>
        internal class BomberEnter
        {
            internal readonly Storage Storage;

            internal BomberEnter(Storage storage, Dictionary<string, object> data)
            {
                this.Storage = storage;
            }

            internal BomberEnter(Storage storage)
            {
                this.Storage = storage;
            }
        }

        /// <summary>
        /// Links to one UnitsGroup by id. The hash constructor reads the unitsGroup key. The object
        /// constructor stores the group's Id, or 0 when given null, so both paths end with a plain
        /// int.
        /// </summary>
        internal class BossCome : IIsAllLinksValid
        {
            internal readonly Storage Storage;
            private readonly int _UnitsGroup;

            internal BossCome(Storage storage, Dictionary<string, object> data)
            {
                this.Storage = storage;
                this._UnitsGroup = JsonUtils.JsonGetInt("unitsGroup", data, 0);
            }

            internal BossCome(Storage storage, UnitsGroup unitsGroup)
            {
                this.Storage = storage;
                this._UnitsGroup = (unitsGroup == null) ? 0 : unitsGroup.Id;
            }

            /// <summary>
            /// Explicit interface implementation, so it can be called only through an
            /// IIsAllLinksValid reference, for example the object-typed Condition cast to that
            /// interface. It checks the stored id against Storage.UnitsGroups.
            /// </summary>
            bool IIsAllLinksValid.IsAllLinksValid()
            {
                if (!Utils.IsGetFromValid<UnitsGroup>(this.Storage.UnitsGroups, this._UnitsGroup, "Dialog"))
                {
                    return false;
                }
                return true;
            }

            /// <summary>
            /// Looked up again on every read. The label "Dialog" is passed by every condition
            /// class, not the class's own name.
            /// </summary>
            internal UnitsGroup UnitsGroup =>
                Utils.GetFrom<UnitsGroup>(this.Storage.UnitsGroups, this._UnitsGroup, "Dialog");
        }

        /// <summary>
        /// Same shape as BossCome, but the id is read from the building key and points into
        /// Storage.Buildings.
        /// </summary>
        internal class BuildingComplete : IIsAllLinksValid
        {
            internal readonly Storage Storage;
            private readonly int _Building;

            internal BuildingComplete(Storage storage, Dictionary<string, object> data)
            {
                this.Storage = storage;
                this._Building = JsonUtils.JsonGetInt("building", data, 0);
            }

            /// <summary>
            /// A null building gives id 0, the same value the hash constructor stores when the
            /// building key is absent.
            /// </summary>
            internal BuildingComplete(Storage storage, ServerData.Building building)
            {
                this.Storage = storage;
                this._Building = (building == null) ? 0 : building.Id;
            }

            bool IIsAllLinksValid.IsAllLinksValid()
            {
                if (!Utils.IsGetFromValid<ServerData.Building>(this.Storage.Buildings, this._Building, "Dialog"))
                {
                    return false;
                }
                return true;
            }

            internal ServerData.Building Building =>
                Utils.GetFrom<ServerData.Building>(this.Storage.Buildings, this._Building, "Dialog");
        }

        /// <summary>
        /// Holds only Storage. Its data hash is accepted and ignored.
        /// </summary>
        internal class CommanderEnter
        {
            internal readonly Storage Storage;

            internal CommanderEnter(Storage storage, Dictionary<string, object> data)
            {
                this.Storage = storage;
            }

            internal CommanderEnter(Storage storage)
            {
                this.Storage = storage;
            }
        }

        /// <summary>
        /// Holds only Storage. Like the other classes without parameters, it has no
        /// IIsAllLinksValid check.
        /// </summary>
        internal class FirstArmoredTarget
        {
            internal readonly Storage Storage;

            internal FirstArmoredTarget(Storage storage, Dictionary<string, object> data)
            {
                this.Storage = storage;
            }

            internal FirstArmoredTarget(Storage storage)
            {
                this.Storage = storage;
            }
        }

        internal class FirstArmorPuton
        {
            internal readonly Storage Storage;

            internal FirstArmorPuton(Storage storage, Dictionary<string, object> data)
            {
                this.Storage = storage;
            }

            internal FirstArmorPuton(Storage storage)
            {
                this.Storage = storage;
            }
        }

        internal class FirstArmorWithWingsPuton
        {
            internal readonly Storage Storage;

            internal FirstArmorWithWingsPuton(Storage storage, Dictionary<string, object> data)
            {
                this.Storage = storage;
            }

            internal FirstArmorWithWingsPuton(Storage storage)
            {
                this.Storage = storage;
            }
        }

        /// <summary>
        /// Stores a building id exactly as BuildingComplete does. The two differ only in the choice
        /// string that selects them.
        /// </summary>
        internal class FirstEnterInBuilding : IIsAllLinksValid
        {
            internal readonly Storage Storage;
            private readonly int _Building;

            internal FirstEnterInBuilding(Storage storage, Dictionary<string, object> data)
            {
                this.Storage = storage;
                this._Building = JsonUtils.JsonGetInt("building", data, 0);
            }

            internal FirstEnterInBuilding(Storage storage, ServerData.Building building)
            {
                this.Storage = storage;
                this._Building = (building == null) ? 0 : building.Id;
            }

            bool IIsAllLinksValid.IsAllLinksValid()
            {
                if (!Utils.IsGetFromValid<ServerData.Building>(this.Storage.Buildings, this._Building, "Dialog"))
                {
                    return false;
                }
                return true;
            }

            internal ServerData.Building Building =>
                Utils.GetFrom<ServerData.Building>(this.Storage.Buildings, this._Building, "Dialog");
        }

        /// <summary>
        /// Holds only Storage. Both constructors leave it without any condition data.
        /// </summary>
        internal class FirstEnterInstancesShop
        {
            internal readonly Storage Storage;

            internal FirstEnterInstancesShop(Storage storage, Dictionary<string, object> data)
            {
                this.Storage = storage;
            }

            internal FirstEnterInstancesShop(Storage storage)
            {
                this.Storage = storage;
            }
        }

        /// <summary>
        /// Links to a Location read from the targetLocation key, unlike the location key used by
        /// the other location conditions in this class.
        /// </summary>
        internal class FirstEnterOnMap : IIsAllLinksValid
        {
            internal readonly Storage Storage;
            private readonly int _TargetLocation;

            internal FirstEnterOnMap(Storage storage, Dictionary<string, object> data)
            {
                this.Storage = storage;
                this._TargetLocation = JsonUtils.JsonGetInt("targetLocation", data, 0);
            }

            internal FirstEnterOnMap(Storage storage, Location targetLocation)
            {
                this.Storage = storage;
                // Null maps to id 0 here too, so a missing target and a null argument give the
                // same stored value.
                this._TargetLocation = (targetLocation == null) ? 0 : targetLocation.Id;
            }

            bool IIsAllLinksValid.IsAllLinksValid()
            {
                if (!Utils.IsGetFromValid<Location>(this.Storage.Locations, this._TargetLocation, "Dialog"))
                {
                    return false;
                }
                return true;
            }

            internal Location TargetLocation =>
                Utils.GetFrom<Location>(this.Storage.Locations, this._TargetLocation, "Dialog");
        }

        /// <summary>
        /// Selected by firstGuardian, the first choice CreateCondition tests. It holds only
        /// Storage.
        /// </summary>
        internal class FirstGuardian
        {
            internal readonly Storage Storage;

            internal FirstGuardian(Storage storage, Dictionary<string, object> data)
            {
                this.Storage = storage;
            }

            internal FirstGuardian(Storage storage)
            {
                this.Storage = storage;
            }
        }

        internal class FirstHeavyWeaponPuton
        {
            internal readonly Storage Storage;

            internal FirstHeavyWeaponPuton(Storage storage, Dictionary<string, object> data)
            {
                this.Storage = storage;
            }

            internal FirstHeavyWeaponPuton(Storage storage)
            {
                this.Storage = storage;
            }
        }

        /// <summary>
        /// Holds only Storage. Its data hash is ignored.
        /// </summary>
        internal class FirstOrdealsOpen
        {
            internal readonly Storage Storage;

            internal FirstOrdealsOpen(Storage storage, Dictionary<string, object> data)
            {
                this.Storage = storage;
            }

            internal FirstOrdealsOpen(Storage storage)
            {
                this.Storage = storage;
            }
        }

        internal class FirstQuestEvent
        {
            internal readonly Storage Storage;

            internal FirstQuestEvent(Storage storage, Dictionary<string, object> data)
            {
                this.Storage = storage;
            }

            internal FirstQuestEvent(Storage storage)
            {
                this.Storage = storage;
            }
        }

        /// <summary>
        /// Holds only Storage. The spelling of the class name matches the firstRessurectedBot
        /// choice string it is built from.
        /// </summary>
        internal class FirstRessurectedBot
        {
            internal readonly Storage Storage;

            internal FirstRessurectedBot(Storage storage, Dictionary<string, object> data)
            {
                this.Storage = storage;
            }

            internal FirstRessurectedBot(Storage storage)
            {
                this.Storage = storage;
            }
        }

        internal class FirstSniperPistolPuton
        {
            internal readonly Storage Storage;

            internal FirstSniperPistolPuton(Storage storage, Dictionary<string, object> data)
            {
                this.Storage = storage;
            }

            internal FirstSniperPistolPuton(Storage storage)
            {
                this.Storage = storage;
            }
        }

        /// <summary>
        /// Links to one record in Storage.Items through the item key. LootItemTake stores the same
        /// kind of id under the same key.
        /// </summary>
        internal class ItemCraftDone : IIsAllLinksValid
        {
            internal readonly Storage Storage;
            private readonly int _Item;

            internal ItemCraftDone(Storage storage, Dictionary<string, object> data)
            {
                this.Storage = storage;
                this._Item = JsonUtils.JsonGetInt("item", data, 0);
            }

            internal ItemCraftDone(Storage storage, ServerData.Item item)
            {
                this.Storage = storage;
                this._Item = (item == null) ? 0 : item.Id;
            }

            bool IIsAllLinksValid.IsAllLinksValid()
            {
                if (!Utils.IsGetFromValid<ServerData.Item>(this.Storage.Items, this._Item, "Dialog"))
                {
                    return false;
                }
                return true;
            }

            internal ServerData.Item Item =>
                Utils.GetFrom<ServerData.Item>(this.Storage.Items, this._Item, "Dialog");
        }

        /// <summary>
        /// Combines a Location link with a count. Only the location id takes part in
        /// IsAllLinksValid, and the count is never checked.
        /// </summary>
        internal class LiveEnemiesOnLocationCount : IIsAllLinksValid
        {
            internal readonly Storage Storage;
            private readonly int _Location;
            private readonly IntEx Count_countable_helper__ = IntEx.Create();

            internal LiveEnemiesOnLocationCount(Storage storage, Dictionary<string, object> data)
            {
                this.Storage = storage;
                this._Location = JsonUtils.JsonGetInt("location", data, 0);
                this.Count_countable_helper__.Val = JsonUtils.JsonGetInt("count", data, 0);
            }

            /// <summary>
            /// For example, a null location with count 3 stores id 0 and count 3.
            /// </summary>
            internal LiveEnemiesOnLocationCount(Storage storage, Location location, int count)
            {
                this.Storage = storage;
                this._Location = (location == null) ? 0 : location.Id;
                this.Count_countable_helper__.Val = count;
            }

            bool IIsAllLinksValid.IsAllLinksValid()
            {
                if (!Utils.IsGetFromValid<Location>(this.Storage.Locations, this._Location, "Dialog"))
                {
                    return false;
                }
                return true;
            }

            internal int Count
            {
                get => 
                    this.Count_countable_helper__.Val;
                private set => 
                    this.Count_countable_helper__.Val = value;
            }

            internal Location Location =>
                Utils.GetFrom<Location>(this.Storage.Locations, this._Location, "Dialog");
        }

        /// <summary>
        /// Links to a Location through the location key. Its validity check and its lookup both use
        /// Storage.Locations.
        /// </summary>
        internal class LocationOpenedFirstTime : IIsAllLinksValid
        {
            internal readonly Storage Storage;
            private readonly int _Location;

            internal LocationOpenedFirstTime(Storage storage, Dictionary<string, object> data)
            {
                this.Storage = storage;
                this._Location = JsonUtils.JsonGetInt("location", data, 0);
            }

            internal LocationOpenedFirstTime(Storage storage, Location location)
            {
                this.Storage = storage;
                this._Location = (location == null) ? 0 : location.Id;
            }

            bool IIsAllLinksValid.IsAllLinksValid()
            {
                if (!Utils.IsGetFromValid<Location>(this.Storage.Locations, this._Location, "Dialog"))
                {
                    return false;
                }
                return true;
            }

            internal Location Location =>
                Utils.GetFrom<Location>(this.Storage.Locations, this._Location, "Dialog");
        }

        /// <summary>
        /// Same fields and checks as ItemCraftDone, selected by the lootItemTake choice.
        /// </summary>
        internal class LootItemTake : IIsAllLinksValid
        {
            internal readonly Storage Storage;
            private readonly int _Item;

            internal LootItemTake(Storage storage, Dictionary<string, object> data)
            {
                this.Storage = storage;
                this._Item = JsonUtils.JsonGetInt("item", data, 0);
            }

            internal LootItemTake(Storage storage, ServerData.Item item)
            {
                this.Storage = storage;
                this._Item = (item == null) ? 0 : item.Id;
            }

            bool IIsAllLinksValid.IsAllLinksValid()
            {
                if (!Utils.IsGetFromValid<ServerData.Item>(this.Storage.Items, this._Item, "Dialog"))
                {
                    return false;
                }
                return true;
            }

            internal ServerData.Item Item =>
                Utils.GetFrom<ServerData.Item>(this.Storage.Items, this._Item, "Dialog");
        }

        /// <summary>
        /// A Location link plus two zone names kept as plain strings. Only the location id is
        /// validated.
        /// </summary>
        internal class OpenZoneOnLocation : IIsAllLinksValid
        {
            internal readonly string LookAtZone;
            internal readonly Storage Storage;
            internal readonly string ZoneName;
            private readonly int _Location;

            internal OpenZoneOnLocation(Storage storage, Dictionary<string, object> data)
            {
                this.Storage = storage;
                this._Location = JsonUtils.JsonGetInt("location", data, 0);
                // When zoneName or lookAtZone is absent, this constructor stores string.Empty. The
                // typed constructor stores whatever it is given, including null, so callers may
                // see either.
                this.ZoneName = JsonUtils.JsonGet<string>("zoneName", data, string.Empty);
                this.LookAtZone = JsonUtils.JsonGet<string>("lookAtZone", data, string.Empty);
            }

            internal OpenZoneOnLocation(Storage storage, Location location, string zoneName, string lookAtZone)
            {
                this.Storage = storage;
                this._Location = (location == null) ? 0 : location.Id;
                this.ZoneName = zoneName;
                this.LookAtZone = lookAtZone;
            }

            bool IIsAllLinksValid.IsAllLinksValid()
            {
                if (!Utils.IsGetFromValid<Location>(this.Storage.Locations, this._Location, "Dialog"))
                {
                    return false;
                }
                return true;
            }

            internal Location Location =>
                Utils.GetFrom<Location>(this.Storage.Locations, this._Location, "Dialog");
        }

        /// <summary>
        /// Holds only Storage. Its data hash is not read.
        /// </summary>
        internal class SearchPointFirstOpen
        {
            internal readonly Storage Storage;

            internal SearchPointFirstOpen(Storage storage, Dictionary<string, object> data)
            {
                this.Storage = storage;
            }

            internal SearchPointFirstOpen(Storage storage)
            {
                this.Storage = storage;
            }
        }

        /// <summary>
        /// Links to a UnitsGroup through the unitsGroup key, exactly as BossCome does. It is
        /// selected by the startFight choice.
        /// </summary>
        internal class StartFight : IIsAllLinksValid
        {
            internal readonly Storage Storage;
            private readonly int _UnitsGroup;

            internal StartFight(Storage storage, Dictionary<string, object> data)
            {
                this.Storage = storage;
                this._UnitsGroup = JsonUtils.JsonGetInt("unitsGroup", data, 0);
            }

            internal StartFight(Storage storage, UnitsGroup unitsGroup)
            {
                this.Storage = storage;
                this._UnitsGroup = (unitsGroup == null) ? 0 : unitsGroup.Id;
            }

            bool IIsAllLinksValid.IsAllLinksValid()
            {
                if (!Utils.IsGetFromValid<UnitsGroup>(this.Storage.UnitsGroups, this._UnitsGroup, "Dialog"))
                {
                    return false;
                }
                return true;
            }

            internal UnitsGroup UnitsGroup =>
                Utils.GetFrom<UnitsGroup>(this.Storage.UnitsGroups, this._UnitsGroup, "Dialog");
        }

        /// <summary>
        /// Technology id read from the technology key and checked against Storage.Technologys.
        /// TechNew and TechReady share this shape.
        /// </summary>
        internal class TechLearned : IIsAllLinksValid
        {
            internal readonly Storage Storage;
            private readonly int _Technology;

            internal TechLearned(Storage storage, Dictionary<string, object> data)
            {
                this.Storage = storage;
                this._Technology = JsonUtils.JsonGetInt("technology", data, 0);
            }

            internal TechLearned(Storage storage, Technology technology)
            {
                this.Storage = storage;
                this._Technology = (technology == null) ? 0 : technology.Id;
            }

            /// <summary>
            /// Fails when the technology id is not valid in Storage.Technologys. Explicit like the
            /// other implementations, so it is reachable only through the interface.
            /// </summary>
            bool IIsAllLinksValid.IsAllLinksValid()
            {
                if (!Utils.IsGetFromValid<Technology>(this.Storage.Technologys, this._Technology, "Dialog"))
                {
                    return false;
                }
                return true;
            }

            internal Technology Technology =>
                Utils.GetFrom<Technology>(this.Storage.Technologys, this._Technology, "Dialog");
        }

        /// <summary>
        /// Same technology link as TechLearned, selected by the techNew choice.
        /// </summary>
        internal class TechNew : IIsAllLinksValid
        {
            internal readonly Storage Storage;
            private readonly int _Technology;

            internal TechNew(Storage storage, Dictionary<string, object> data)
            {
                this.Storage = storage;
                this._Technology = JsonUtils.JsonGetInt("technology", data, 0);
            }

            internal TechNew(Storage storage, Technology technology)
            {
                this.Storage = storage;
                this._Technology = (technology == null) ? 0 : technology.Id;
            }

            bool IIsAllLinksValid.IsAllLinksValid()
            {
                if (!Utils.IsGetFromValid<Technology>(this.Storage.Technologys, this._Technology, "Dialog"))
                {
                    return false;
                }
                return true;
            }

            internal Technology Technology =>
                Utils.GetFrom<Technology>(this.Storage.Technologys, this._Technology, "Dialog");
        }

        /// <summary>
        /// Same technology link as TechLearned, selected by the techReady choice.
        /// </summary>
        internal class TechReady : IIsAllLinksValid
        {
            internal readonly Storage Storage;
            private readonly int _Technology;

            internal TechReady(Storage storage, Dictionary<string, object> data)
            {
                this.Storage = storage;
                this._Technology = JsonUtils.JsonGetInt("technology", data, 0);
            }

            internal TechReady(Storage storage, Technology technology)
            {
                this.Storage = storage;
                this._Technology = (technology == null) ? 0 : technology.Id;
            }

            bool IIsAllLinksValid.IsAllLinksValid()
            {
                if (!Utils.IsGetFromValid<Technology>(this.Storage.Technologys, this._Technology, "Dialog"))
                {
                    return false;
                }
                return true;
            }

            internal Technology Technology =>
                Utils.GetFrom<Technology>(this.Storage.Technologys, this._Technology, "Dialog");
        }

        /// <summary>
        /// Holds only Storage. Its hash and storage-only constructors produce the same object.
        /// </summary>
        internal class TutorialChangeTarget
        {
            internal readonly Storage Storage;

            internal TutorialChangeTarget(Storage storage, Dictionary<string, object> data)
            {
                this.Storage = storage;
            }

            internal TutorialChangeTarget(Storage storage)
            {
                this.Storage = storage;
            }
        }

        internal class TutorialChangeWeapon
        {
            internal readonly Storage Storage;

            internal TutorialChangeWeapon(Storage storage, Dictionary<string, object> data)
            {
                this.Storage = storage;
            }

            internal TutorialChangeWeapon(Storage storage)
            {
                this.Storage = storage;
            }
        }

        /// <summary>
        /// Holds only Storage. Neither constructor reads condition data.
        /// </summary>
        internal class TutorialFirstSniper
        {
            internal readonly Storage Storage;

            internal TutorialFirstSniper(Storage storage, Dictionary<string, object> data)
            {
                this.Storage = storage;
            }

            internal TutorialFirstSniper(Storage storage)
            {
                this.Storage = storage;
            }
        }

        /// <summary>
        /// Holds only Storage, selected by the tutorialGrenadeDialog choice.
        /// </summary>
        internal class TutorialGrenadeDialog
        {
            internal readonly Storage Storage;

            internal TutorialGrenadeDialog(Storage storage, Dictionary<string, object> data)
            {
                this.Storage = storage;
            }

            internal TutorialGrenadeDialog(Storage storage)
            {
                this.Storage = storage;
            }
        }

        /// <summary>
        /// Carries one number read from the fightCount key with 0 as the fallback passed, or given
        /// directly to the second constructor.
        /// </summary>
        internal class TutorialReload
        {
            internal readonly Storage Storage;
            private readonly IntEx FightCount_countable_helper__ = IntEx.Create();

            internal TutorialReload(Storage storage, Dictionary<string, object> data)
            {
                this.Storage = storage;
                this.FightCount_countable_helper__.Val = JsonUtils.JsonGetInt("fightCount", data, 0);
            }

            internal TutorialReload(Storage storage, int fightCount)
            {
                this.Storage = storage;
                this.FightCount_countable_helper__.Val = fightCount;
            }

            /// <summary>
            /// Reads the helper's Val on each access, the same pattern as the other counted values
            /// in this class.
            /// </summary>
            internal int FightCount
            {
                get => 
                    this.FightCount_countable_helper__.Val;
                private set => 
                    this.FightCount_countable_helper__.Val = value;
            }
        }

        internal class TutorialShoot
        {
            internal readonly Storage Storage;

            internal TutorialShoot(Storage storage, Dictionary<string, object> data)
            {
                this.Storage = storage;
            }

            internal TutorialShoot(Storage storage)
            {
                this.Storage = storage;
            }
        }

        /// <summary>
        /// Holds only Storage. It takes no parameters.
        /// </summary>
        internal class TutorialSniperShoot
        {
            internal readonly Storage Storage;

            internal TutorialSniperShoot(Storage storage, Dictionary<string, object> data)
            {
                this.Storage = storage;
            }

            internal TutorialSniperShoot(Storage storage)
            {
                this.Storage = storage;
            }
        }

        internal class TutorialStandup
        {
            internal readonly Storage Storage;

            internal TutorialStandup(Storage storage, Dictionary<string, object> data)
            {
                this.Storage = storage;
            }

            internal TutorialStandup(Storage storage)
            {
                this.Storage = storage;
            }
        }

        /// <summary>
        /// Same fightCount field as TutorialReload, selected by the tutorialThrowGrenade choice.
        /// </summary>
        internal class TutorialThrowGrenade
        {
            internal readonly Storage Storage;
            private readonly IntEx FightCount_countable_helper__ = IntEx.Create();

            internal TutorialThrowGrenade(Storage storage, Dictionary<string, object> data)
            {
                this.Storage = storage;
                this.FightCount_countable_helper__.Val = JsonUtils.JsonGetInt("fightCount", data, 0);
            }

            internal TutorialThrowGrenade(Storage storage, int fightCount)
            {
                this.Storage = storage;
                this.FightCount_countable_helper__.Val = fightCount;
            }

            internal int FightCount
            {
                get => 
                    this.FightCount_countable_helper__.Val;
                private set => 
                    this.FightCount_countable_helper__.Val = value;
            }
        }

        /// <summary>
        /// Holds only Storage, selected by the tutorialUnitOutline choice.
        /// </summary>
        internal class TutorialUnitOutline
        {
            internal readonly Storage Storage;

            internal TutorialUnitOutline(Storage storage, Dictionary<string, object> data)
            {
                this.Storage = storage;
            }

            internal TutorialUnitOutline(Storage storage)
            {
                this.Storage = storage;
            }
        }

        /// <summary>
        /// Links to a Map from the map key and also carries a count. Only the map id is validated,
        /// against Storage.Maps.
        /// </summary>
        internal class UnlockedLocationsOnMap : IIsAllLinksValid
        {
            internal readonly Storage Storage;
            private readonly int _Map;
            private readonly IntEx Count_countable_helper__ = IntEx.Create();

            internal UnlockedLocationsOnMap(Storage storage, Dictionary<string, object> data)
            {
                this.Storage = storage;
                this._Map = JsonUtils.JsonGetInt("map", data, 0);
                this.Count_countable_helper__.Val = JsonUtils.JsonGetInt("count", data, 0);
            }

            internal UnlockedLocationsOnMap(Storage storage, Map map, int count)
            {
                this.Storage = storage;
                // Null maps to id 0. The count is stored exactly as given, with no range check.
                this._Map = (map == null) ? 0 : map.Id;
                this.Count_countable_helper__.Val = count;
            }

            bool IIsAllLinksValid.IsAllLinksValid()
            {
                if (!Utils.IsGetFromValid<Map>(this.Storage.Maps, this._Map, "Dialog"))
                {
                    return false;
                }
                return true;
            }

            internal int Count
            {
                get => 
                    this.Count_countable_helper__.Val;
                private set => 
                    this.Count_countable_helper__.Val = value;
            }

            /// <summary>
            /// Resolved on every read through Utils.GetFrom with the "Dialog" label.
            /// </summary>
            internal Map Map =>
                Utils.GetFrom<Map>(this.Storage.Maps, this._Map, "Dialog");
        }

        /// <summary>
        /// Carries one number read from the level key with 0 as the fallback passed. It holds no
        /// ids, so it does not implement IIsAllLinksValid.
        /// </summary>
        internal class UserLevel
        {
            internal readonly Storage Storage;
            private readonly IntEx Level_countable_helper__ = IntEx.Create();

            internal UserLevel(Storage storage, Dictionary<string, object> data)
            {
                this.Storage = storage;
                this.Level_countable_helper__.Val = JsonUtils.JsonGetInt("level", data, 0);
            }

            internal UserLevel(Storage storage, int level)
            {
                this.Storage = storage;
                this.Level_countable_helper__.Val = level;
            }

            /// <summary>
            /// Returns the helper's Val. The constructors write that Val directly rather than going
            /// through this setter.
            /// </summary>
            internal int Level
            {
                get => 
                    this.Level_countable_helper__.Val;
                private set => 
                    this.Level_countable_helper__.Val = value;
            }
        }
    }
}
