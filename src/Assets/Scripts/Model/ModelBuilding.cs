/*
 * Models a building on a location that moves through numbered levels, held as per-level server
 * records keyed by level number. Its state runs from None to InBuildProcess to Normal. StartBuild
 * pays for the next level and starts BuildTimer, and the building rises one level when that timer
 * runs out in Update or in a game-time skip, or when CompleteBuild pays for the time left. Once
 * Normal it can break, and it is repaired either when RepairTimer runs out or by paying for the
 * time left. Each step is announced as a LocationBuildingEvent on CommandsStreams.Main, and
 * subclasses hook in through OnInit, OnConstructed, OnUpdate, SendInitialState and the per-level
 * capacity and income methods.
 */
namespace Evolution.GameModel
{
	using System;
	using System.Collections.Generic;
	using YieldNs  = System.Collections.IEnumerator;
	using ObjectNs = UnityEngine.Object;
	using DebugNs  = UnityEngine.Debug;
	using UnityEngine;
	using Random   = UnityEngine.Random;

	using Assets.Plugins.Common;
	using Assets.Plugins.TiledLocation;
	using Assets.Plugins.GameModel;
	using Assets.Plugins.TimeEvents;
	using Evolution.GameModel.Technologies;
	using Evolution.Protocols;
	using Evolution.Protocols.Locations;
	using ServerData;
	using Yarx;
	using Yarx.Collections;

	class ModelBuilding : LogBase
	{
		public readonly BuildingType BuildingType;
		public readonly BuilderController Builder;

		public ModelLocation Location { get { return this.Builder.Location; } }
		/// <summary>
		/// Per-level records keyed by their Building.Level. The dictionary is sorted, so
		/// enumeration runs from the lowest level up; the constructor, Init and
		/// CurrentOrFirstAvaliableLevel rely on this to reach the first level.
		/// </summary>
		protected ExDictionary<int, BuildingOnLocation> Levels;
		/// <summary>
		/// Holds the IncreaseGameTime subscription made in the constructor; Destroy disposes it.
		/// </summary>
		protected CompositeDisposable _subscriptions = new CompositeDisposable();
		

		/// <summary>
		/// Sorted dictionary whose indexer yields default (null for reference values) on a missing
		/// key instead of throwing, so CurrentLevel, FindLevel, Capacity and similar lookups return
		/// null for absent levels.
		/// </summary>
		protected class ExDictionary<TKey, TValue> : SortedDictionary<TKey, TValue>
        {
            public new TValue this[TKey key]
            {
                get
                {
                    if(base.ContainsKey(key))
                        return base[key];

                    return default(TValue);
                }
                set
                {
                    base[key] = value;
                }
            }
        }

        /// <summary>
        /// Releases the game-time subscription and any sabotage model, and drops the mining model.
        /// </summary>
        public void Destroy()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);

			if(this.Sabotage != null)
			{
				this.Sabotage.Dispose();
				this.Sabotage = null;
				
			}

			this.ResMining = null;
        }

		#region Construct
		protected ModelBuilding(BuildingType buildingType, BuilderController builder, IEnumerable<BuildingOnLocation> levelsData)
		{
			this.Builder = builder;
			this.BuildingType = buildingType;
			// Set explicitly because StateE starts at 1, so the field's zero default matches no
			// member.
			this.State = StateE.None;
			this.BuildTimer = Assets.Plugins.TimeEvents.Main.CreateNonInternetTimeEvent();
			this.RepairTimer = Assets.Plugins.TimeEvents.Main.CreateNonInternetTimeEvent();
			
			this.Levels = new ExDictionary<int, BuildingOnLocation>();
			foreach(var building in levelsData)
			{
				// A later record with the same level number replaces the earlier one.
				this.Levels[building.Building.Level] = building;
			}

			// Only the lowest-level record is read, because the loop breaks after one pass. It
			// supplies the zone name, a random tile of that zone, the assault and border masks and
			// the initial angle. A mask the location lacks leaves its property unset.
			foreach(var pair in this.Levels)
			{
				this.ZoneName  = pair.Value.Zone;
				var zone = Location.GetZoneMaskByName(pair.Value.Zone);
				if(null!=zone) this.ZoneCoord = zone.GetRandomTile();

				zone = Location.GetZoneMaskByName(pair.Value.AssaultMask);
				if(null!=zone) this.AssaultMask = zone;

				zone = Location.GetZoneMaskByName(pair.Value.BorderMask);
				if(null!=zone) this.BorderMask = zone;

				this.InitAngle = pair.Value.InitAngle;
				break;
			}
			

			// Level 0 stands for nothing built. If the records are numbered from 1, CurrentLevel
			// is then null and NextLevel is the first level.
			this.Level = 0;

			_subscriptions.Add(CommandsStreams.Main.Subscribe<IncreaseGameTime>(OnIncreaseGameTime));
		}

		/// <summary>
		/// Lets the subclass prepare first, then restores saved progress. The lowest level whose
		/// Builded flag is set becomes Level and is applied through Construct(true), with no cost
		/// or timer, ending in Normal state. With no built level the building stays None at Level
		/// 0.
		/// </summary>
		public void Init()
		{
			OnInit();

			foreach(var level in this.Levels)
			{
				if(level.Value.Builded)
				{
					this.Level = level.Key;
					this.Construct(true);
					break;
				}
			}
		}

		/// <summary>
		/// True while the building is not Normal and a level above the current one exists.
		/// </summary>
		private bool IsCanBeConstruct()
		{
			if(this.IsNormal || this.NextLevel == null)
				return false;

			return true;
		}

		/// <summary>
		/// With isFictionBuild the caller has already set Level, so it is kept. Otherwise Level
		/// rises by one, behind the same test as IsCanBeConstruct. Either way the build timer is
		/// forced done, the state becomes Normal and OnConstructed runs.
		/// </summary>
		private void Construct(bool isFictionBuild = false)
		{
			if(!isFictionBuild)
			{
				if(this.IsNormal || this.NextLevel == null)
					return;

				this.Level++;
			}

            this.BuildTimer.ForceDone();
           
            this.State = StateE.Normal;
            this.OnConstructed();
        }

		virtual protected void OnInit() {}
		virtual protected void OnConstructed() {}
		#endregion

		virtual protected void OnUpdate(float deltaTime) {}
		virtual protected void SendInitialState() {}

        public void Update(float deltaTime)
        {
			// Nothing ticks while the building is unbuilt, including the repair timer.
			if(this.IsNone)
				return;
			
			if(this.IsBuildProcess)
            {
                // The build finishes both when this tick ends the timer and when the timer was
                // already done before it.
                if(this.BuildTimer.Update())
                {
                    this.FinishBuildByTimout();
                }
                else if(this.BuildTimer.Done)
                {
                    this.FinishBuildByTimout();
                }
			}

			// Mining and sabotage advance by Unity's Time.deltaTime; the deltaTime argument only
			// reaches OnUpdate.
			if(this.ResMining!=null)
				this.ResMining.Update(Time.deltaTime);

			if(this.Sabotage!=null)
				this.Sabotage.Update(Time.deltaTime);

			// An expiring repair timer repairs for free, with no price and no sender.
			if(this.RepairTimer.Update())
				this.Repair(null, null);

			this.OnUpdate(deltaTime);
        }

		#region Level
		public int PersistId
		{
			get { return this.CurrentOrFirstAvaliableLevel.Building.Id; }
		}

		/// <summary>
		/// Finds the record with a matching level number and applies it at no cost through
		/// Construct(true). Returns false and changes nothing when no such level exists.
		/// </summary>
		public bool SetCurrentLevel(int level)
		{
			foreach(var lvl in this.Levels)
			{
				if(lvl.Value.Building.Level == level)
				{
					this.Level = level;
					this.Construct(true);
					return true;
				}
			}

			return false;
		}

		/// <summary>
		/// True when this building has no record yet for data's level number.
		/// </summary>
		public virtual bool CheckCompatible(Building data)
		{
			return FindLevel(data.Level) == null;
		}

		public BuildingOnLocation FindLevel(int level)
        {
            return this.Levels[level];
        }

		/// <summary>
		/// Compares level numbers only and ignores state; at Level 0 only levels 0 and below count.
		/// </summary>
		public bool IsLevelConstructed(int level)
		{
			return this.Level >= level;
		}

		public int Level {private set; get;}

		public BuildingOnLocation CurrentLevel 
		{ 
			get { return this.Levels[this.Level]; }
		}

		/// <summary>
		/// With records for levels 1 to 3, for example, this is level 1 at Level 0 and null at
		/// Level 3.
		/// </summary>
		public BuildingOnLocation NextLevel
		{ 
			get 
			{ 
				var level = this.Level + 1;
				return this.Levels.ContainsKey(level) ? this.Levels[level] : null; 
			}
		}

		/// <summary>
		/// Lets display and price getters describe the building before its first level is built.
		/// Falls back to the lowest-level record, or to null when there are no records.
		/// </summary>
		protected BuildingOnLocation CurrentOrFirstAvaliableLevel
		{
			get
			{
				if(this.CurrentLevel != null)
					return this.CurrentLevel;

				foreach(var level in this.Levels)
					return level.Value;

				return null;
			}
		}

		public string Title
		{
			get { return this.CurrentOrFirstAvaliableLevel.Building.Title; }
		}

		public string IconName
		{
			get { return this.CurrentOrFirstAvaliableLevel.Building.Picture.GetIconNameFromGarbage(); }
		}

		public string Description
		{
			get { return this.CurrentOrFirstAvaliableLevel.Building.Description; }
		}

		public int PlayerLevel
		{
			get { return this.CurrentOrFirstAvaliableLevel.Building.PlayerLevel; }
		}	

		public int ViewedLevel
		{
			get { return this.CurrentOrFirstAvaliableLevel.Building.Level; }
		}

		public BuildingOnLocation GetDataByPersistId(int id)
		{
			foreach(var data in this.Levels.Values)
				if(data.Building.Id == id)
					return data;

			return null;
		}

		internal bool IsHasPersistId(int id)
		{
			return this.GetDataByPersistId(id)!=null;
		}

		/// <summary>
		/// Reads the open condition of the current or first level. When it requires another
		/// building, that building is found through Builder by the required record's id; otherwise
		/// the result is null.
		/// </summary>
		public ModelBuilding NeededBuilding
		{
			get
			{
				var needBuilding = this.CurrentOrFirstAvaliableLevel.Building.OpenCondition as Building.NeedBuilding;

				if(null != needBuilding) 
					return this.Builder.GetBuildingByPersistId(needBuilding.Building.Id);

				return null;
			}
		}

		/// <summary>
		/// Same condition as NeededBuilding, but takes the required record's title from Builder's
		/// level data. Null when there is no such condition or record.
		/// </summary>
		public string NeededBuildingTitle
		{
			get
			{
				var needBuilding = this.CurrentOrFirstAvaliableLevel.Building.OpenCondition as Building.NeedBuilding;

				if(null != needBuilding) 
				{
					var data = this.Builder.GetBuildingDataByPersistId(needBuilding.Building.Id);
					if(data != null)
						return data.Building.Title;

				}

				return null;
			}
		}
		#endregion

		#region BuildTime
		/// <summary>
		/// Converts the remaining build time into a single item and amount through ModelGame.
		/// </summary>
		public Tuple<Item, int> GetCompleteBuildPrice()
		{
			return ModelGame.I.GetTimeCostInTimeOrDiamonds(BuildTimer.TimeLeft);
		}

		/// <summary>
		/// Returns whether the level was actually raised; the finish is reported as Timeout with no
		/// price.
		/// </summary>
		private bool FinishBuildByTimout()
		{
			var  execute = this.IsCanBeConstruct();
			if(execute)
				this.ConstructImpl(FinishBuildReasonE.Timeout, null);
			return execute;
		}

		private bool FinishBuildForMoney(Transform sender)
		{
			// The time-based price is checked first. Resources are taken only if construction can
			// still happen, so a refused finish costs nothing.
			var transaction = ModelGame.I.Warehouse.QueryTakeResources(this.GetCompleteBuildPrice()
															, "dontWait", sender);

			if(transaction.IsCanBeDone)
			{
				var execute = this.IsCanBeConstruct();
				if(execute)
				{
					transaction.Take();
					this.ConstructImpl(FinishBuildReasonE.Buy, transaction.OriginalTakeTupleArray);
				}

				return execute;
			}

			return false;
		}

		/// <summary>
		/// The level is raised before the Constructed event, so listeners and SendInitialState see
		/// the new level; Builder is told last.
		/// </summary>
		private void ConstructImpl(FinishBuildReasonE buildReason, Tuple<Item, int>[] price)
		{
			this.Construct(false);
			CommandsStreams.Main.OnNext(new LocationBuildingEvent(this, LocationBuildingEvent.EventE.Constructed, price) 
											{ BuildReason = buildReason });

			this.SendInitialState();
			this.Builder.Builded(this);
		}

		/// <summary>
		/// While None, this is the price of CurrentOrFirstAvaliableLevel, which is the lowest
		/// record when Level has none. Otherwise it is the next level's price, or null when there
		/// is no next level.
		/// </summary>
		public IEnumerable<Tuple<Item, int>> BuildPrice
		{
			get
			{
				if(this.State == StateE.None)
				{
					var bc = this.CurrentOrFirstAvaliableLevel.Building.Price;
					return bc;
				}
				else if(this.NextLevel != null)
				{
					var bc = this.NextLevel.Building.Price;
					return bc;
				}

				return null;
			}
		}

		/// <summary>
		/// Needs a free builder slot and, after the first build, a level above the current one. The
		/// full price is taken before the state changes. Then the squad counter rises, BuildTimer
		/// starts for TotalBuildTimeSpan with a notification, and an InProcess event carries the
		/// resources taken. Returns false, with nothing spent, when any check fails.
		/// </summary>
		public bool StartBuild(GameObject caller)
		{
			if(BuilderSquadController.I.IsFreeSlotAvaliable(caller, this, BuilderSquadController.ProcessType.ConstructBuilding))
			{
				if(!this.IsNone && this.NextLevel == null)
					return false; 
					
				var transaction = ModelGame.I.Warehouse.QueryTakeResources(
					this.BuildPrice
					, "building"
					, !caller?null:caller.transform);

				if(transaction.IsCanBeDone)
				{
					ModelGame.I.BuildSquadInWork ++;
					transaction.Take();
					this.State = StateE.InBuildProcess;

					var id = Notifications.GetId(Notifications.NotificationIdBuildingBuild, this);
					var phrase = ModelGame.I.ServerData.GetPhrase("NotificationBuildingBuilded").F(this.Title);
					this.BuildTimer.Start(this.TotalBuildTimeSpan, id, phrase);

					CommandsStreams.Main.OnNext(new LocationBuildingEvent(this, LocationBuildingEvent.EventE.InProcess, transaction.OriginalTakeTupleArray));

					return true;
				}

				return false;
			}

			return false;
		}

		public bool CompleteBuild(Transform sender)
		{
			if(!this.IsBuildProcess)
				return false;

			return this.FinishBuildForMoney(sender);
		}

		public bool IsNone
		{
			get { return this.State == StateE.None; }
		}

		public bool IsBuildProcess
		{
			get { return this.State == StateE.InBuildProcess; }
		}

		public bool IsNormal
		{
			get { return this.State == StateE.Normal; }
		}

		
		/// <summary>
		/// True when the current or first level has no building condition, or when Builder cannot
		/// find the required building. It does not check whether that building is built.
		/// </summary>
		public bool IsOpen
		{
			get
			{
				return this.NeededBuilding == null;
			}
		}

		/// <summary>
		/// True while the first level is being built, that is, while the build is in process and
		/// the current Level has no record.
		/// </summary>
		public bool IsFirstLevelBuild
		{
			get { return this.IsBuildProcess && this.CurrentLevel == null; }
		}

		public enum FinishBuildReasonE
		{
			Timeout,
			Buy
		}

		public enum StateE
		{
			None = 1,
			InBuildProcess,
			Normal
		}

		StateE _state;
        public StateE State
        {
            get { return _state; }
            private set
            {
                if (_state != value)
                {
                    _state = value;
                }
            }
        }

		public void SetState(StateE state)
		{
			this.State = state;
		}

		/// <summary>
		/// Resumes a saved build: the state is set directly and BuildTimer restarts from its
		/// serialized form, so Update or a time skip finishes it as usual.
		/// </summary>
		internal void RestoreStateInBuildProcess(string time)
		{
			this.State = StateE.InBuildProcess;
			this.BuildTimer.StartFromSerializationString(time);
		}
		

		#endregion

		#region BuilidingDamage
		/// <summary>
		/// Serves both the timer-driven free repair (null price) and CompleteRepair. A non-null
		/// price must be affordable, or nothing changes. On success the repair timer is forced
		/// done, the squad counter drops by one but not below zero, and a Repair event carries the
		/// price paid.
		/// </summary>
		bool Repair(Tuple<Item, int>[] price, Transform sender)
		{
			if(!this.IsBroken)
				return false;

			if(price!=null)
			{
				var transaction = ModelGame.I.Warehouse.QueryTakeResources(price, string.Empty, sender);

				if(!transaction.IsCanBeDone)
					return false;

				transaction.Take();
			}

			this.IsBroken = false;
			this.RepairTimer.ForceDone();
			ModelGame.I.BuildSquadInWork --;
			if(ModelGame.I.BuildSquadInWork < 0)
				ModelGame.I.BuildSquadInWork = 0;

			CommandsStreams.Main.OnNext(new LocationBuildingEvent(this, LocationBuildingEvent.EventE.Repair, price));

			return true;
		}

		public void Damage()
		{
			// Only a built, intact building can break.
			if(!this.IsNormal || this.IsBroken)
				return;

			this.IsBroken = true;
			CommandsStreams.Main.OnNext(new LocationBuildingEvent(this, LocationBuildingEvent.EventE.Broken));
		}

		/// <summary>
		/// Takes the current level's repair price, counts one more busy squad and starts
		/// RepairTimer for RepairTime; when it expires, Update repairs at no price. Returns false
		/// when the building is not broken, no slot is free or the price is not affordable.
		/// </summary>
		public bool StartRepair(Transform sender)
		{
			if(!this.IsBroken)
				return false;

			if(BuilderSquadController.I.IsFreeSlotAvaliable(!sender?null:sender.gameObject, this, BuilderSquadController.ProcessType.RepeairBuilding))
			{

				var transaction = ModelGame.I.Warehouse.QueryTakeResources(this.RepairPrice, string.Empty, sender);

				if(!transaction.IsCanBeDone)
					return false;

				transaction.Take();
				ModelGame.I.BuildSquadInWork ++;

				var id = Notifications.GetId(Notifications.NotificationIdRepair, this);
				var phrase = ModelGame.I.ServerData.GetPhrase("NotificationRepair").SafeF(this.Title);
				this.RepairTimer.Start(this.RepairTime, id, phrase);


				CommandsStreams.Main.OnNext(new LocationBuildingEvent(this, LocationBuildingEvent.EventE.StartRepair));

				return true;
			}

			return false;
		}

		public void CompleteRepair(Transform sender)
		{
			// Pays for the repair time still left, as one item and amount.
			this.Repair(new [] {this.CompleteRepairPrice}, sender);
		}

		public bool IsBroken {get; internal set;}

		public bool IsRepairState
		{
			get { return !this.RepairTimer.Done; }
		}

		public IEnumerable<Tuple<Item, int>> RepairPrice 
		{ 
			get
			{
				if(this.CurrentLevel != null)
				{
					var r = this.CurrentLevel.Building.RepairPrice; 
					return r;
				}

				return null;
			} 
		}

		public Tuple<Item, int> CompleteRepairPrice 
		{ 
			get
			{
				return ModelGame.I.GetTimeCostInTimeOrDiamonds(RepairTimer.TimeLeft);
			} 
		}

		public TimeSpan RepairTime
        { 
            get 
            { 
                // The level's RepairTime counts minutes, so 15 gives 00:15:00; it is zero without
                // a current level.
                return new TimeSpan(0, this.CurrentLevel == null ? 0 : this.CurrentLevel.Building.RepairTime, 0); 
            } 
        }

		public ITimeEvent RepairTimer {get; private set;}
		#endregion

		public virtual void OnSetFocus(bool value)
		{
		}

		/// <summary>
		/// With onlyFirstLevel only an unbuilt building qualifies; otherwise a Normal one with a
		/// next level qualifies too. A building in the build process never qualifies.
		/// </summary>
		public virtual bool CanBeConstructed(bool onlyFirstLevel)
        {
			var first = this.IsNone;
			if(onlyFirstLevel)
				return first; 

			return first || (this.IsNormal && this.NextLevel != null);
        }

		public bool HasResources
		{
			// Checks the price of the current or first level, not the next level that StartBuild
			// charges after the first build.
			get { return ModelGame.I.Warehouse.Has(this.CurrentOrFirstAvaliableLevel.Building.Price);  }
		}

		public ITimeEvent BuildTimer {get; private set;}

		/// <summary>
		/// The next level's build time in seconds, or the current or first level's when there is no
		/// next level.
		/// </summary>
		public float TotalBuildTime
		{
			get 
			{ 
				if(this.NextLevel != null)
					return this.NextLevel.Building.BuildTime;

				return this.CurrentOrFirstAvaliableLevel.Building.BuildTime; 
			}
		}

		public TimeSpan TotalBuildTimeSpan
        {
            // Truncated to whole seconds, so 90.7 gives 00:01:30.
            get { return new TimeSpan(0, 0, (int) this.TotalBuildTime); }
        }

		/// <summary>
		/// A game-time skip is truncated to whole seconds and fed to both timers. The build
		/// finishes here when BuildTimer reports it has run out; the repair timer's result is not
		/// checked here.
		/// </summary>
		protected virtual void OnIncreaseGameTime(IncreaseGameTime msg)
        {
			if(!this.IsNone && this.IsBuildProcess)
			{
				if(this.BuildTimer.EatTime(new TimeSpan(0, 0, (int)msg.AddTime.TotalSeconds), true))
				{
					this.FinishBuildByTimout();
				}
			}

			this.RepairTimer.EatTime(new TimeSpan(0, 0, (int) msg.AddTime.TotalSeconds), false);
        }

        public string ZoneName {private set; get;}
		public Tuple<int,int> ZoneCoord {private set; get;}
		public MaskData AssaultMask {private set; get;}
		public MaskData BorderMask {private set; get;}
		public int InitAngle {private set; get;}
		#region ResMining
		/// <summary>
		/// Creates the mining model only once, but reinitializes it with the given rate, amount,
		/// item and capacity on every call.
		/// </summary>
		protected void CreateResMining(int incomeResourcePerHour, float resAmount, Item resItem, int resCapacity)
		{
			if(this.ResMining == null)
				this.ResMining = new ModelResMining(this);

			this.ResMining.Init(incomeResourcePerHour, resAmount, resItem, resCapacity);
		}

		public ModelResMining ResMining {get; private set;}
		#endregion

		public virtual Item GeneratedResource
		{
			get {return null;}
		}

		#region ResMiningAndCapacity
		/// <summary>
		/// Takes the maximum over all level records, with each value floored at 1. Capacities of 0,
		/// 50 and 120 give 120, and a building whose overrides return 0 gets 1 and 1.
		/// </summary>
		public void GetMaxCapacityAndMaxIncomePerHour(out int capacity, out int income)
        {
			int max_capacity = 1;
			int max_income = 1;
     
			foreach(var data in this.Levels.Values)
			{
				max_capacity = Mathf.Max(max_capacity, this.LevelCapacity(data));
				max_income = Mathf.Max(max_income, this.LevelIncomeResourcePerHour(data));
			}

			capacity = max_capacity;
			income = max_income;
        }

		public int Capacity
		{
			// Passes the record at Level, which is null when Level has no record, for example at
			// Level 0.
			get { return this.LevelCapacity(this.Levels[this.Level]);}
		}

		public int IncomeResourcePerHour
		{
			get {return this.LevelIncomeResourcePerHour(this.Levels[this.Level]);}
		}

		/// <summary>
		/// Per-level capacity hook; it returns 0 here.
		/// </summary>
		protected virtual int LevelCapacity(BuildingOnLocation data)
		{
			return 0;
		}

		protected virtual int LevelIncomeResourcePerHour(BuildingOnLocation data)
		{
			return 0;
		}
		#endregion

		#region Sabotage
		/// <summary>
		/// Creates the sabotage model only once, but reinitializes it on every call.
		/// </summary>
		protected void CreateSabotageModel()
		{
			if(this.Sabotage == null)
				this.Sabotage = new ModelSabotage(this);

			this.Sabotage.Init();
		}

		public ModelSabotage Sabotage {get; private set;}
		#endregion

		#region Проверка условий
		public bool CheckCondition(Dialog.FirstEnterInBuilding condition)
		{
			// Met only for a non-null condition that names this building's current or first record
			// by id, while the building is Normal.
			return condition != null 
				&& condition.Building.Id == this.CurrentOrFirstAvaliableLevel.Building.Id
				&& this.State == StateE.Normal;
		}
		#endregion

		public string SwfHolo
        {
            get
            {
                var data = this.CurrentOrFirstAvaliableLevel;
                // Missing or empty names become null.
                return data==null || string.IsNullOrEmpty(data.Building.SwfHolo)
                    ? null : data.Building.SwfHolo;
            }
        }

		public string Swf
		{
			get {return this.CurrentOrFirstAvaliableLevel.Building.Swf;}
		}
    }
}
