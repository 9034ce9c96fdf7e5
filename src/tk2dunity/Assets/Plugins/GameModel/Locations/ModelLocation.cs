/*
 * Holds the live state of one map location: its enemy unit groups, buildings, bonuses, anomalies,
 * search points and the explorer, dominion, trader, overlord, NPC, assault and progress
 * sub-models. One constructor builds a fresh location from the server template. The other rebuilds
 * a location from saved JSON, and Save writes the same keys that this loading path reads back.
 * Update ticks every sub-model each frame, and subscriptions on the main command stream advance
 * the bonus and anomaly generators when game time jumps and react when a battle ends. Terraforming
 * switches Data to the clean location and rebuilds or restarts the sub-models, while Destroy
 * disposes the subscriptions and sub-models.
 */
namespace Evolution.GameModel {
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using UnityEngine;

  using Yarx;
  using Yarx.Collections;
  using Yarx.Subjects;

  using Evolution.Battle.LocalServer;
  using Assets.Plugins.Common;
  using Common = Assets.Plugins.Common;
  using Assets.Plugins.GameModel;
  using Assets.Plugins.TiledLocation;
  using Evolution.GameModel.Assaults;
  using Evolution.Protocols;
  using Evolution.Protocols.Battle;
  using Evolution.Protocols.Locations;
  using Evolution.GameModel.LocationExplorer;
  using Evolution.GameModel.Quests;

  /// <summary>
  ///   There are always exists at least two of this same model objects
  ///   for each location. One for gameplay and one for visualization on map.
  /// </summary>
  internal class ModelLocation : Common.ISaveable {
    /// <summary>
    /// Built together with BonusGenItems in CreateBonusGenerator and replaced as a pair on each
    /// call.
    /// </summary>
    public BonusGenerator BonusGenerator { get; private set; }
    public List<BonusGenItem> BonusGenItems { get; private set; }

    /// <summary>
    /// Creates one BonusGenItem per resource generator point of whichever Data (base or clean) is
    /// current at call time.
    /// </summary>
    private void CreateBonusGenerator() {
      BonusGenerator = new BonusGenerator(this);
      BonusGenItems = new List<BonusGenItem>();
      foreach (ServerData.ResourceGenPoint item in Data.ResourceGenerators) {
        BonusGenItems.Add(new BonusGenItem(BonusGenerator,item));
      }
    }

    /// <summary>
    /// Advances the shared generator first and then each item by the same delta. This is called
    /// both from Update and from the IncreaseGameTime subscription.
    /// </summary>
    private void UpdateBonusGenerators(float deltaTime) {
      BonusGenerator.Update(deltaTime);
      foreach (BonusGenItem item in BonusGenItems) {
        item.Update(deltaTime);
      }
    }

    public AnomalyGenerator AnomalyGenerator { get; private set; }

    private void CreateAnomalyGenerator() {
      AnomalyGenerator = new AnomalyGenerator(this);
    }

    private void UpdateAnomaly(float deltaTime) {
      AnomalyGenerator.Update(deltaTime);
    }

    /// <summary>
    /// True as soon as the generator holds at least one anomaly.
    /// </summary>
    public bool IsAnomalyAvailable {
      get {
        return AnomalyGenerator.AnomalyList.Count > 0;
      }
    }

    public LocationNpc Npc { get; private set; }

    private void CreateNpc() {
      Npc = new LocationNpc(this);
    }

    private void UpdateNpc(float deltaTime) {
      Npc.Update(deltaTime);
    }

    public Evolution.GameModel.Assaults.LocationAssault Assault { get; private set; }

    /// <summary>
    /// Reconciles Assault with Data.EnableAssault. It creates an assault when enabled and missing,
    /// sets it to null when disabled and present, and otherwise leaves it alone. This makes it safe
    /// to call again after Data switches on terraform.
    /// </summary>
    private void CreateAssault() {
      if (Assault == null && Data.EnableAssault) {
        Assault = new Evolution.GameModel.Assaults.LocationAssault(this);
      }
      else if (Assault != null && !Data.EnableAssault) {
        Assault = null;
      }
    }

    public ModelLocationProgress Progress { get; private set; }

    private void CreateProgress() {
      Progress = new ModelLocationProgress(this);
    }

    /// <summary>
    /// Listeners are notified only when the value actually changes, so setting the same value twice
    /// does nothing. Assault and Builder each get the new value if they exist.
    /// </summary>
    public bool Focused {
      get {
        return _focused;
      }
      set {
        if (_focused != value) {
          _focused = value;
          if (Assault != null) {
            Assault.OnSetFocus(_focused);
          }
          if (Builder != null) {
            Builder.OnSetFocus(_focused);
          }
        }
      }
    }

    public Evolution.GameModel.LocationExplorer.LocationExplorer Explorer { get; private set; }

    private void CreateExplorer() {
      Explorer = new Evolution.GameModel.LocationExplorer.LocationExplorer(this);
    }

    private void UpdateExplorer(float deltaTime) {
      Explorer.Update(deltaTime);
    }

    public ModelDominion Dominion { get; private set; }

    private void CreateDominion() {
      Dominion = new ModelDominion(this);
    }

    public ModelTrader Trader { get; private set; }

    private void CreateTrader() {
      Trader = new ModelTrader(this);
    }

    public ModelOverlord Overlord { get; private set; }

    private void CreateOverlord() {
      Overlord = new ModelOverlord(this);
    }

    public BuilderController Builder { get; private set; }

    public readonly ModelMap Map;

    /// <summary>
    /// Shared counter across all instances; each new location takes the next value for _id, which
    /// appears only in ToString.
    /// </summary>
    private static int _nextId = 1;

    private readonly int _id = _nextId++;

    /// <summary>
    /// One entry per copy of each template bot group, with non-boss groups sorted before bosses.
    /// List indexes are what GetUnitGroupByIndex and battle requests refer to.
    /// </summary>
    internal List<UnitGroupData> UnitGroups = new List<UnitGroupData>();

    /// <summary>The unit groups of the location, each with its bots and its death, as the map counts its bosses.</summary>
    internal IEnumerable<UnitGroupAttack> AttackHistory { get { return UnitGroups.Select(x => new UnitGroupAttack(x)); } }
    /// <summary>
    /// Filled by InitSubscriptions; Destroy disposes it and sets it to null.
    /// </summary>
    private CompositeDisposable _subscriptions = new CompositeDisposable();

    private readonly UnityBehavior<bool> _bombMode = new UnityBehavior<bool>(false);

    /// <summary>
    ///   List of search points on location
    /// </summary>
    private List<Mine> _searchPoints = new List<Mine>();

    /// <summary>
    /// Returns the live list itself, so callers see later additions and clears.
    /// </summary>
    internal List<Mine> SearchPoints {
      get { return _searchPoints; }
    }

    /// <summary>
    /// Restores a location from a save. _baseData must be set first because every Data read depends
    /// on it. LoadGameUnitsGroups runs before LoadGameBuildings and CreateAssault, so IsTerraformed
    /// is already restored when those read Data.
    /// </summary>
    public ModelLocation(ModelMap map, Dictionary<string, object> json, List<ActionD> postLoad) {
      Map = map;
      int id = JsonUtils.JsonGetInt("id", json);
      _baseData = ModelGame.I.ServerData.Locations[id];
      LoadGameBonusGenerator(json);
      LoadGameUnitsGroups(json);
      LoadGameBuildings(json);
      CreateAssault();
      CreateNpc();
      CreateExplorer();
      // Direct indexing and casting, so a save without an "explorer", "dominion" or "trader"
      // dictionary throws instead of loading defaults.
      Explorer.Read((Dictionary<string, object>)json["explorer"]);
      CreateDominion();
      Dominion.Read((Dictionary<string, object>)json["dominion"]);
      CreateTrader();
      Trader.Read((Dictionary<string, object>)json["trader"]);
      CreateOverlord();
      Overlord.Read(JsonUtils.JsonGetHashtableNT("overlord", json));
      CreateProgress();
      Progress.Read(JsonUtils.JsonGetHashtableNT("progress", json));
      CreateAnomalyGenerator();
      // Anomalies are re-created from their zone alone; entries without a zone are skipped.
      foreach (Dictionary<string, object> data in ((List<object>)json["anomalies"])) {
        string zone = JsonUtils.JsonTryGet<string>("zone", data, null);
        if (zone != null) {
          AnomalyGenerator.NewAnomaly(zone);
        }
      }
      // Search points come entirely from saved fields here, not from Data.SearchPoints, so their
      // state, timer and loot survive the reload.
      foreach (Dictionary<string, object> data in json.GetList("searchPoints")) {
        _searchPoints.Add(new Mine(this, JsonUtils.JsonGetInt("id", data), JsonUtils.JsonGetString("zone", data),
          (Mine.StateE)JsonUtils.JsonGetInt("state", data), JsonUtils.JsonGetString("progress", data), JsonUtils.JsonGetInt("lootId", data),
          JsonUtils.JsonGetInt("lootCount", data), JsonUtils.JsonGetBool("opened", data), JsonUtils.JsonGetBool("firstShown", data),
          JsonUtils.JsonGetInt("openProgress", data), JsonUtils.JsonGetInt("openProgressMax", data), ZonesMasks));
      }
      InitSubscriptions();
      // Terraform takes the price and saves with videoStarted true before the video plays. A true
      // value here means the video was interrupted, so terraforming is finished now without the
      // video.
      VideoStarted = JsonUtils.JsonGetBool("videoStarted", json, false);
      if (VideoStarted) {
        VideoStarted = false;
        DoTerraform(fromBreakedVideo: true);
      }
    }

    /// <summary>
    /// Builds a new, untouched location from its server template. IsTerraformed is set false first
    /// so unit groups and search points are copied from the base data.
    /// </summary>
    public ModelLocation(ModelMap map, ServerData.Location location) {
      Map = map;
      _baseData = location;
      IsTerraformed = false;
      _focused = false;
      VideoStarted = false;
      InitUnitGroups();
      CreateSearchPoints();
      Builder = new BuilderController(this);
      CreateBonusGenerator();
      CreateAnomalyGenerator();
      CreateExplorer();
      CreateDominion();
      CreateTrader();
      CreateOverlord();
      CreateNpc();
      CreateAssault();
      CreateProgress();
      InitSubscriptions();
    }

    /// <summary>
    /// Writes the state that the loading constructor reads back; keys and value types must stay in
    /// step with LoadGameUnitsGroups, LoadGameBuildings and LoadGameBonusGenerator.
    /// </summary>
    public void Save(Common.JsonSaver save) {
      save.Add("id", _baseData.Id);
      save.Add("allDead", IsAllDead);
      save.Add("videoStarted", VideoStarted);
      // Always true in new saves; the loader treats its absence as an older save and rejects
      // pending Facebook posts.
      save.Add("fkpIncluded", true); // facebookPostToWallAfterDeath
      Common.JsonSaver sv = save.AddList("groups");
      bool isAllDead = IsAllDead;
      
      foreach (UnitGroupData g in UnitGroups) {
        if (g != null && g.UnitsGroup != null && g.UnitsGroup.GroupId != null) {
          // When everything is dead, a group is written only if its drop was not spawned or its
          // Facebook status must be kept. Example: all dead, drop spawned, status DontDoThis gives
          // no entry, and the loader's allDead branch kills it and marks its drop spawned anyway.
          if (isAllDead==false || g.IsDropSpawned==false || g.IsNeedSaveFpkSaveKey) {
            sv.AddListElement(
              "dead", g.IsDead,
              "id", g.UnitsGroup.GroupId.Id,
              "zone", g.ZoneName,
              "dropSpawned", g.IsDropSpawned,
              "fpk", (int)g.FacebookPostToWallAfterDeath
            );
          }
        }
      }

      // Only meaningful when all groups are dead; the loader reads it only inside its allDead
      // branch.
      if (isAllDead) {
        save.Add("terraformed", IsTerraformed);
      }

      // Each building gets the common fields and then the optional mining and sabotage data. After
      // that comes its type-specific block, matching the switch in LoadGameBuildings.
      Common.JsonSaver bl = save.AddList("buildings");
      foreach (ModelBuilding b in Builder.Buildings) {
        Common.JsonSaver i = bl.AddListElement();
        i.Add("type", (int)b.BuildingType);
        i.Add("zone", b.ZoneName);
        i.Add("level", b.Level);
        i.Add("state", (int)b.State);
        i.Add("broken", b.IsBroken);
        i.Add("repairTimer", b.RepairTimer.GetSerializationString());
        i.Add("timer", b.BuildTimer.GetSerializationString());

        if (b.ResMining != null) {
          ModelResMining.Write(b.ResMining, i);
        }

        if (b.Sabotage != null) {
          b.Sabotage.Write(i);
        }

        // Building types not listed here carry no extra saved data.
        switch (b.BuildingType) {
          case BuildingType.Polygon: ModelBuildingPolygon.Write(b as ModelBuildingPolygon, i); break;
          case BuildingType.Workshop: ModelBuildingWorkshop.Write(b as ModelBuildingWorkshop, i); break;
          case BuildingType.Laboratory: ModelBuildingLaboratory.Write(b as ModelBuildingLaboratory, i); break;
          case BuildingType.Factory: ModelBuildingFactory.Write(b as ModelBuildingFactory, i); break;
          case BuildingType.Supply: ModelBuildingSupply.Write(b as ModelBuildingSupply, i); break;
          case BuildingType.Radar: ModelBuildingRadar.Write(b as ModelBuildingRadar, i); break;
          case BuildingType.Zrk: ModelBuildingZrk.Write(b as ModelBuildingZrk, i); break;
          case BuildingType.Embassy: ModelBuildingEmbassy.Write(b as ModelBuildingEmbassy, i); break;
          case BuildingType.Airport: ModelBuildingAirport.Write(b as ModelBuildingAirport, i); break;
          case BuildingType.AnalyticalCenter: ModelBuildingAnalyticalCenter.Write(b as ModelBuildingAnalyticalCenter, i); break;
        }
      }

      Common.JsonSaver bs = save.AddList("bonuses");
      // The coordinate tuple is split into two ints and rebuilt with Tuple.Create on load.
      foreach (ModelBonus b in BonusGenerator.Bonuses) {
        Common.JsonSaver i = bs.AddListElement();
        i.Add("zone", b.ZoneName);
        i.Add("id", b.Item.Id);
        i.Add("amount", b.Amount);
        i.Add("lifeTime", b.LifeTime);
        i.Add("tileIndex", b.TileIndex);
        i.Add("item1Coord", b.Coord.Item1);
        i.Add("item2Coord", b.Coord.Item2);
        i.Add("autotake", b.AutoTake);
      }

      Explorer.Write(save.AddDict("explorer"));
      Dominion.Write(save.AddDict("dominion"));
      Trader.Write(save.AddDict("trader"));
      Overlord.Write(save.AddDict("overlord"));
      Progress.Write(save.AddDict("progress"));

      Common.JsonSaver asv = save.AddList("anomalies");
      foreach (ModelAnomaly m in AnomalyGenerator.AnomalyList) {
        asv.AddListElement(
            "zone", m.Zone
            );
      }

      // A search point with no loot item saves lootId 0.
      Common.JsonSaver ssv = save.AddList("searchPoints");
      foreach (Mine m in SearchPoints) {
        ssv.AddListElement(
            "id", m.Point.Id, "zone", m.ZoneName, "state", (int)m.State, "progress", m.Timer.GetSerializationString(),
            "lootId", m.GiveItem == null ? 0 : m.GiveItem.Id, "lootCount", m.GiveCount, "opened", m.IsOpened,
            "firstShown", m.IsFirstShown, "openProgress", m.OpenProgressCount, "openProgressMax", m.OpenProgressMax
            );
      }
    }

    /// <summary>
    /// Recreates the generator from current Data and then re-adds each saved bonus. An item id
    /// unknown to ServerData.Items is logged and that bonus is dropped.
    /// </summary>
    private void LoadGameBonusGenerator(Dictionary<string, object> json) {
      CreateBonusGenerator();
      foreach (Dictionary<string, object> data in ((List<object>)json["bonuses"])) {
        int ItemId = JsonUtils.JsonGetInt("id",data);
        // A bonus saved without a zone gets an empty zone name.
        string zoneName = JsonUtils.JsonTryGet("zone", data, string.Empty);
        int amount = JsonUtils.JsonGetInt("amount", data);
        float lifeTime = JsonUtils.JsonGetFloat("lifeTime", data);
        int tileIndex = JsonUtils.JsonGetInt("tileIndex", data);
        int itemCoord1= JsonUtils.JsonGetInt("item1Coord", data);
        int itemCoord2 = JsonUtils.JsonGetInt("item2Coord", data);
        bool autoTake = JsonUtils.JsonGetBool("autotake", data);

        ServerData.Item item = null;
        if (ModelGame.I.ServerData.Items.TryGetValue(ItemId, out item)) {
          BonusGenerator.NewBonus(item, lifeTime, amount, autoTake, zoneName, tileIndex, Tuple.Create(itemCoord1,itemCoord2) );
        }
        else {
          Utils.Log("ModelLocation.LoadGame can't find bonus with", ItemId);
        }
      }
    }

    /// <summary>
    /// Starts from a fresh BuilderController and applies saved state only to buildings the
    /// controller already has in that zone with the same type; other saved entries are skipped.
    /// </summary>
    private void LoadGameBuildings(Dictionary<string, object> json) {
      Builder = new BuilderController(this);
      foreach (Dictionary<string, object> data in ((List<object>)json["buildings"])) {
        var type = (BuildingType)(int)JsonUtils.JsonGetInt("type", data);
        string zoneName = JsonUtils.JsonTryGet<string>("zone", data);
        int buildingLevel = (int)JsonUtils.JsonGetInt("level", data);
        var state = (ModelBuilding.StateE)(int)JsonUtils.JsonGetInt("state", data);
        string buildTime = JsonUtils.JsonGet<string>("timer", data);
        var isBroken = JsonUtils.JsonGetBool("broken", data, false);
        var repairTimerString = JsonUtils.JsonGet<string>("repairTimer", data, null);
        
        // A building that is in Normal state is never left at level 0. Example: level 0 and Normal
        // loads as level 1, while level 0 and InBuildProcess stays 0.
        if(buildingLevel==0 && state==ModelBuilding.StateE.Normal) buildingLevel=1;

        ModelBuilding building = LoadGameBuilding(type, zoneName, buildingLevel, state, buildTime);  

        if (building == null) {
          continue;
        }

        // Broken flag and repair timer are applied after level and state are set; the repair timer
        // string is null when the save has none.
        building.IsBroken = isBroken;
        building.RepairTimer.StartFromSerializationString(
          repairTimerString,
          isSerializationStringAboutTheWork: false);

        if (building.ResMining != null) {
          ModelResMining.Read(building.ResMining, data);
        }

        if (building.Sabotage != null) {
          building.Sabotage.Read(data);
        }

        switch (type) {
          case BuildingType.Polygon:
            ModelBuildingPolygon.Read(building as ModelBuildingPolygon, data);
            break;
          case BuildingType.Workshop:
            ModelBuildingWorkshop.Read(building as ModelBuildingWorkshop, data);
            break;
          case BuildingType.Laboratory:
            ModelBuildingLaboratory.Read(building as ModelBuildingLaboratory, data);
            break;
          case BuildingType.Factory:
            ModelBuildingFactory.Read(building as ModelBuildingFactory, data);
            break;
          case BuildingType.Supply:
            ModelBuildingSupply.Read(building as ModelBuildingSupply, data);
            break;
          case BuildingType.Radar:
            ModelBuildingRadar.Read(building as ModelBuildingRadar, data);
            break;
          case BuildingType.Zrk:
            ModelBuildingZrk.Read(building as ModelBuildingZrk, data);
            break;
          case BuildingType.Embassy:
            ModelBuildingEmbassy.Read(building as ModelBuildingEmbassy, data);
            break;
          case BuildingType.Airport:
            ModelBuildingAirport.Read(building as ModelBuildingAirport, data);
            break;
          case BuildingType.AnalyticalCenter:
            ModelBuildingAnalyticalCenter.Read(building as ModelBuildingAnalyticalCenter, data);
            break;
        }
      }
    }

    /// <summary>
    /// Rebuilds groups from the template and then marks saved deaths. Each dead entry kills the
    /// first still-alive group with the same id and zone. Example: a template group with Count 3
    /// gives three equal entries, and two saved dead entries kill two of them.
    /// </summary>
    private void LoadGameUnitsGroups(Dictionary<string, object> json) {
      bool fkpIncluded = JsonUtils.JsonGetBool("fkpIncluded", json, false);
      var allDead = JsonUtils.JsonGetBool("allDead", json);
      
      //New location UnitsGroups
      InitUnitGroups();

      var l = JsonUtils.GetList(json, "groups");
      if (l != null) {
        foreach (Dictionary<string, object> groupData in l) {
          bool isDead = JsonUtils.JsonGetBool("dead", groupData);
          if (isDead) {
            int groupId = JsonUtils.JsonGetInt("id", groupData);
            string zone = JsonUtils.JsonTryGet<string>("zone", groupData);
            UnitGroupData gr = UnitGroups.Find(x => !x.IsDead && x.UnitsGroup.GroupId.Id == groupId && x.ZoneName == zone);
            if (gr != null) {
              gr.Die(UnitGroupData.DieReasonE.RestoreFromSaveGame);
              // A missing dropSpawned counts as already spawned. When it is false, the drop is
              // spawned now, and SpawnDrop marks it spawned.
              gr.IsDropSpawned = JsonUtils.JsonGetBool("dropSpawned", groupData, true);
              if (!gr.IsDropSpawned) {
                gr.SpawnDrop(gr.Coord, gr.GetDrop().ToArray());
              }
              // Only groups that can post (status not DontDoThis) take the saved status. A missing
              // fpk value (-1) becomes RejectedByOldSave.
              if (gr.FacebookPostToWallAfterDeath != FacebookAspect.PostToWallStatusE.DontDoThis) {
                int fpk = JsonUtils.JsonGetInt("fpk", groupData, -1);
                if (fpk != -1) {
                  gr.FacebookPostToWallAfterDeath = (FacebookAspect.PostToWallStatusE)fpk;
                }
                else {
                  gr.FacebookPostToWallAfterDeath = FacebookAspect.PostToWallStatusE.RejectedByOldSave;
                }
              }
            }
          }
        }
      }

      // The allDead flag overrides the per-group entries: every group dies and is marked as having
      // dropped. Saves made before fkpIncluded existed also get their Facebook posts rejected.
      if (allDead) {
        foreach (ModelLocation.UnitGroupData unit in UnitGroups) {
          unit.Die(UnitGroupData.DieReasonE.RestoreFromSaveGame);
          if (fkpIncluded==false) {
            unit.FacebookPostToWallAfterDeath = FacebookAspect.PostToWallStatusE.RejectedByOldSave;
          }
          unit.IsDropSpawned = true;
        }

        IsTerraformed = JsonUtils.JsonGetBool("terraformed", json, false);
      }
    }

    /// <summary>
    /// Returns null when the controller has no building in that zone or the type differs. A
    /// positive level passes SetCurrentLevel's result to Invs.Inv with the level and type. In-build
    /// state is restored from the timer string instead of SetState.
    /// </summary>
    private ModelBuilding LoadGameBuilding(BuildingType buildingType, string zone, int buildingLevel, ModelBuilding.StateE state, string buildTimeV3) {
      ModelBuilding building = Builder.GetBuildingByZone(zone);
      if (building != null && building.BuildingType == buildingType) {
        if (buildingLevel > 0) {
          Invs.Inv(building.SetCurrentLevel(buildingLevel), "building.SetCurrentLevel(buildingLevel)", buildingLevel, buildingType);
        }
        else {
          building.SetCurrentLevel(buildingLevel);
        }
        if (state != ModelBuilding.StateE.InBuildProcess) {
          building.SetState(state);
        }
        else {
          building.RestoreStateInBuildProcess(buildTimeV3);
        }
        return building;
      }
      return null;
    }

    private bool _focused = false;
    private ServerData.Location _baseData;

    internal int PersistId { get { return Data.Id; } }

    /// <summary>
    /// After terraforming, both the clean location id and the base id match. Example: base 10,
    /// clean 11, terraformed matches 10 and 11, untouched matches only 10.
    /// </summary>
    public bool CompareId(int id) {
      return
        IsTerraformed
          ? (_baseData.CleanLocation != null && _baseData.CleanLocation.Id == id) || _baseData.Id == id
          : _baseData.Id == id;
    }


    internal ServerData.Location BaseData { get { return _baseData; } }
    internal ServerData.Location CleanData { get { return _baseData.CleanLocation; } }

    /// <summary>
    ///   <see cref="ServerData.Location"/>
    /// </summary>
    internal ServerData.Location Data { get { return IsTerraformed ? _baseData.CleanLocation : _baseData; } }

    /// <summary>
    /// Returns 0 when the open condition is not a player-level requirement.
    /// </summary>
    internal int LevelRestriction {
      get {
        var c = Data.OpenCondition as ServerData.Location.NeedPlayerLevel;
        return c == null ? 0 : c.Level;
      }
    }

    /// <summary>
    /// Example: restriction 8 and player level 5 gives false before the superboss check runs.
    /// </summary>
    internal bool IsAvailable {
      get {
        var lr = LevelRestriction;
        if (lr>0 && (int)ModelGame.I.Player.Level.CurrentValue<lr) {
          return false;
        }
        // если локация супербосса, првоеряем доступны ли другие локации супербосса
        if (Data.IsSuperboss && Map != null) {
          foreach (var bossInfo in Map.BossesInfo)
            if (bossInfo.Location != this && !bossInfo.IsDead)
              return false;
        }

        return true;
      }
    }

    internal string Title { get { return Data.Title; } }

    internal ServerData.BuildingOnLocation[] Buildings { get { return Data.Buildings; } }

    internal bool IsCapturesAllowed { get { return Data.IsCapturesAllowed; } }

    internal ServerData.BagElement[] CleanPrice {
      get {
        // The price is read with an Invs.Inv check that the location is not yet terraformed.
        Invs.Inv(!IsTerraformed, "!IsTerraformed");
        return Data.CleanPrice;
      }
    }

    /// <summary>
    /// True only when the data flags a superboss, the location is not terraformed and at least one
    /// group is alive.
    /// </summary>
    internal bool IsSuperboss {
      get {
        if (!Data.IsSuperboss) {
          return false;
        }
        // Because cleanedlocations can't be superboss and already cleaned superbosses also can't be superboss
        if (IsTerraformed) {
          return false;
        }
        return UnitGroups.Find(x => !x.IsDead) != null;
      }
    }

    internal string MapImage { get { return Data.MapImage; } }

    public int Difficulty { get { return Data.Difficulty; } }

    ///<summary>
    ///Gets the name of the capture zone.
    ///</summary>
    ///<value>The name of the capture zone.</value>
    internal string CaptureZoneName { get { return Data.CaptureZoneName; } }

    /// <summary>
    /// Location "on map" data.
    /// </summary>
    internal ServerData.LocationOnMap OnMapData {
      // Matches either the current Data id or the base id, so the entry is still found after
      // terraforming. When nothing matches, Invs.Inv(false, ...) is called and null is returned.
      get {
        var dataId = Data.Id;
        foreach (var location in Map.Data.Locations)
          if (location.Location.Id == dataId || location.Location.Id == _baseData.Id)
            return location;

        Invs.Inv(false, "Can't find OnMapData", Title, PersistId);
        return null;
      }
    }

    /// <summary>
    /// Counts as the start location before and after terraforming by checking both the base and the
    /// clean id.
    /// </summary>
    internal bool IsStartLocation {
      get {
        var startLocationId = ModelGame.I.ServerData.Settings.StartLocation.Id;
        return _baseData.Id == startLocationId ||
          (_baseData.CleanLocation != null && _baseData.CleanLocation.Id == startLocationId);
      }
    }

    /// <summary>
    /// Fetched from ModelGame on each access using the current Data id.
    /// </summary>
    internal List<MaskData> ZonesMasks { get { return ModelGame.I.GetLocationZonesMasks(Data.Id); } }

    /// <summary>
    /// The default id -1 uses this location's masks. Any other id uses that location's masks,
    /// falling back to this location's if none are returned. Returns null when no mask has the
    /// name.
    /// </summary>
    public MaskData GetZoneMaskByName(string zoneName, int id = -1) {
      var ms = id == -1
        ? null
        : ModelGame.I.GetLocationZonesMasks(id)
      ;
      if (ms == null) {
        ms = ZonesMasks;
      }
      return ms.Find(mask => mask.Name == zoneName);
    }

    /// <summary>
    /// The first server dialog whose condition is LocationOpenedFirstTime for the current Data id,
    /// or the default when none matches.
    /// </summary>
    internal ServerData.Dialog DialogOpenedFirstTime {
      get {
        var id = Data.Id;
        return ModelGame.I.ServerData.Dialogs.FirstOrDefaultValue(x =>
          x.Condition is ServerData.Dialog.LocationOpenedFirstTime &&
          ((ServerData.Dialog.LocationOpenedFirstTime)x.Condition).Location.Id == id
        );
      }
    }

    /// <summary>
    /// Same lookup as above, but the condition must also name exactly liveCount live enemies.
    /// </summary>
    internal ServerData.Dialog DialogLiveEnemiesOnLocationCount(int liveCount) {
      var id = Data.Id;
      return ModelGame.I.ServerData.Dialogs.FirstOrDefaultValue(x =>
          x.Condition is ServerData.Dialog.LiveEnemiesOnLocationCount &&
          ((ServerData.Dialog.LiveEnemiesOnLocationCount)x.Condition).Count == liveCount &&
          ((ServerData.Dialog.LiveEnemiesOnLocationCount)x.Condition).Location.Id == id
      );
    }

    internal bool IsTerraformed {
      get;
      private set;
    }
    
    /// <summary>
    /// After terraforming, Data is the clean location, so this then checks whether the clean
    /// location has a further clean version.
    /// </summary>
    internal bool IsTerraformingAllowed { get { return Data.CleanLocation != null; } }

    /// <summary>
    /// IsTerraformed is set first so every rebuild below reads the clean Data. The builder is
    /// replaced with a new controller rather than restarted.
    /// </summary>
    void DoTerraform(bool fromBreakedVideo = false) {
      IsTerraformed = true;

      Common.UnityApi.TapjoyEngagementComplete(Data.EngagementId);

      Builder = new BuilderController(this);

      AnomalyGenerator.Restart();

      Explorer.Terraform();
      
      Dominion.Restart();
      
      Trader.Restart();

      Overlord.Restart();
      
      Npc.Restart();
      
      // CreateAssault may create, keep or drop the assault for the clean data; only an assault
      // that existed before and still exists is restarted, because a new one is already fresh.
      var prevAssault = Assault != null;
      CreateAssault();
      if(Assault != null) {
        if(prevAssault) {
          Assault.Restart();
        }
      }

      ModelGame.I.Dialogs.CheckDialogsLocationCondition(true, fromBreakedVideo);

      // The save-restore path announces the terraform with its own command because no video
      // callback ran.
      if (fromBreakedVideo) {
        CommandsStreams.Main.OnNext(new HackTerraformFromSaveGame(this));
      }
    }

    bool VideoStarted { get; set; }

    /// <summary>
    /// Runs only when terraforming is allowed, not done yet and all groups are dead; if the
    /// warehouse can't cover the price nothing changes. The price is taken and the game saved with
    /// VideoStarted true before the video, so an interrupted video finishes on reload.
    /// </summary>
    internal void Terraform() {
      if (IsTerraformingAllowed && !IsTerraformed && IsAllDead) {
        var take = ModelGame.I.Warehouse.QueryTakeResources(Data.CleanPrice, "reasonTerraform", null);
        if (take.IsCanBeDone) {
          take.Take();
          VideoStarted = true;
          VoiceController.I.SkipCurrentVoice();

          ModelGame.I.SaveGame(true, GameSaveContextE.Default);

          // The start location plays its own terraform video. The callback does the actual
          // terraform, then reports the change with the price taken and increments the
          // achievement.
          ModelGame.I.PlayVideo(
            IsStartLocation ? "terraform2" : "terraform",
            () => {
            VideoStarted = false;
            DoTerraform();

            CommandsStreams.Main.OnNext(new LocationModelChanged(location: this, change: LocationModelChanged.ChangeE.Terraform, price: take.OriginalTakeTupleArray));

            Common.UnityApi.IncrementAchievement(Common.UnityApi.Achievements.Terraforming);
          }
          );
        }
      }
    }
    
    

    /// <summary>
    /// Number of groups still alive. Example: 5 groups with 2 dead gives 3; together with
    /// GetUnitKilledCount it always sums to UnitGroups.Count.
    /// </summary>
    internal int LeaveCount {
      get {
        int i = 0;
        foreach (ModelLocation.UnitGroupData unit in UnitGroups) {
          if (!unit.IsDead) {
            i++;
          }
        }
        return i;
      }
    }

    /// <summary>
    /// Also true when the location has no unit groups at all.
    /// </summary>
    internal bool IsAllDead {
      get {
        return UnitGroups.Find(x => x.IsDead == false) == null;
      }
    }

    internal bool HasBoss() {
      return UnitGroups.IndexOf(x => x.IsBoss) != -1;
    }

    /// <summary>
    /// An invalid index or a dead group is ignored. A boss with any other live group on the
    /// location is refused with a response message instead of a battle, so bosses are fought last.
    /// </summary>
    internal void UnitsGroupClicked(LocationUnitBattleRequest msg) {
      UnitGroupData group = GetUnitGroupByIndex(msg.UnitsGroupIndex);
      if(group == null)
        return;
      if (group.IsDead)
        return;
      if (group.IsBoss && UnitGroups.Find(x => x != group && !x.IsDead) != null) {
        CommandsStreams.Main.OnNext(new LocationUnitBattleResponse(this, msg.UnitsGroupIndex));
      }
      else {
        StartBattle(group);
      }
    }

    /// <summary>
    /// Set by SetBattleUnit and the StartBattle overloads; OnFinishBattle reads and clears them.
    /// </summary>
    UnitGroupData _battleUnitData;
    bool _battleStarted;

    internal void SetBattleUnit(UnitGroupData group, Tuple<int, int> coord) {
      _battleUnitData = group;
      if(_battleUnitData != null)
        _battleUnitData.Coord = coord;
    }

    /// <summary>
    /// The started flag is set only when the quest actually starts.
    /// </summary>
    internal bool StartBattle(ModelQuest quest) {
      var result = quest.Start();
      if (result) {
        _battleStarted = true;
        return true;
      }
      return false;
    }

    internal bool StartBattle(QuestAssaultUnit questUnit) {
      var result = ModelGame.I.StartBattle(ModelGame.I.CurrentLocation, questUnit.Group, questUnit.Owner.Quest, questUnit.Group.WaveRestrictions);
      if (result)
      {
        _battleStarted = true;
        return true;
      }
      return false;
    }

    /// <summary>
    /// Unlike the quest overloads, this marks the battle started before asking ModelGame, whatever
    /// the outcome.
    /// </summary>
    internal void StartBattle(UnitGroupData group) {
      _battleStarted = true;
      ModelGame.I.StartBattle(this, group);
    }

    internal void StartBattle(int groupId) {
      UnitGroupData group = GetUnitGroupByIndex(groupId);
      if (group == null) {
        return;
      }
      StartBattle(group);
    }

    /// <summary>
    /// Groups not on this location or already dead are skipped. Only when at least one group newly
    /// died are Explorer, Progress and listeners told, and they receive the whole input list.
    /// diedList, when given, collects just the newly killed groups.
    /// </summary>
    internal void UnitsKilled(List<UnitGroupData> groups, UnitGroupData.DieReasonE dieReason, bool spawnDrop = false, List<UnitGroupData> diedList = null) {
      var changed = false;
      foreach (UnitGroupData group in groups) {
        if (UnitGroups.IndexOf(group)>=0) {
          if (group.IsDead) {
            continue;
          }
          group.Die(dieReason);
          // Drop is spawned only on request and only once per group.
          if (spawnDrop) {
            if (group.IsDropSpawned == false) {
              group.SpawnDrop(group.Coord, group.GetDrop().ToArray());
            }
          }
          changed = true;
          if (diedList != null) {
            diedList.Add(group);
          }
        }
      }

      if (changed) {
        Explorer.OnUnitsKilled(groups);
        Progress.OnUnitsKilled(groups);
        Changed(LocationModelChanged.ChangeE.UnitsKilled, groups, dieReason);
      }
    }

    internal void UnitKilled(UnitGroupData unit, UnitGroupData.DieReasonE dieReason) {
      UnitsKilled(new List<UnitGroupData> { unit}, dieReason);
    }

    public int GetUnitKilledCount() {
      var unitCount = 0;
      foreach (UnitGroupData unit in UnitGroups) {
        if (unit.IsDead) {
          unitCount++;
        }
      }
      return unitCount;
    }

    /// <summary>
    /// Game-time jumps advance only the bonus and anomaly generators, by the added seconds; other
    /// sub-models are not advanced here.
    /// </summary>
    void InitSubscriptions() {
      _subscriptions.Add(
        CommandsStreams.Main.Subscribe<IncreaseGameTime>(msg => {
          UpdateBonusGenerators((float)msg.AddTime.TotalSeconds);
          UpdateAnomaly((float)msg.AddTime.TotalSeconds);
        })
      );

      _subscriptions.Add(
        /* Этим элементам не надо уведомлять экран каждую стадию боя. НОАдо в конце. */
        CommandsStreams.Main.Subscribe<FinishBattle>(OnFinishBattle)
      );
    }

    #region Searchpoints battle result

    /// <summary>
    /// Test battles change nothing. If no battle was started from this location, the stored battle
    /// unit is cleared. Otherwise the flag is cleared and the camera goes to the unit's coordinate.
    /// </summary>
    void OnFinishBattle(FinishBattle msg) {
      if(msg.IsTestBattle)
        return;

      // Search points are told about the battle only while the location is available to the
      // player.
      if (IsAvailable) {
        foreach (var m in SearchPoints) {
          m.OnFinishBattle(msg);
        }
      }

      if (!_battleStarted)
        ResetBattleUnit();
      else if(_battleUnitData != null) {
        _battleStarted = false;
        GameController.I.GoToUnitGroup(_battleUnitData.Coord);
      }
    }

    #endregion
    #region Serialization

    /// <summary>
    /// Копируем UnitGroups из шаблона
    /// </summary>
    private void InitUnitGroups() {
      // Appends one UnitGroupData per Count of each template entry, skipping entries without a
      // GroupId. It does not clear the list, so it relies on an empty list, which is the case in
      // both constructors.
      foreach (ServerData.UnitGroupLocation item in Data.Bots) {
        for (int i = 0; i < item.Count; i++) {
          if (item.GroupId != null) {
            UnitGroups.Add(new UnitGroupData(this, item));
          }
        }
      }
      if (UnitGroups.Count > 0) {
        // Non-bosses sort before bosses. If none is a boss, the last entry is made one; List.Sort
        // is not stable, so which of equal entries ends last is not fixed.
        UnitGroups.Sort((x, y) => x.IsBoss.CompareTo(y.IsBoss));
        if (!HasBoss()) {
          UnitGroups[UnitGroups.Count - 1].IsBoss = true;
        }
      }
    }

    /// <summary>
    /// Out-of-range indexes, including negatives, return null rather than throwing.
    /// </summary>
    public UnitGroupData GetUnitGroupByIndex(int id) {
      return (id < 0 || id >= UnitGroups.Count) ? null : UnitGroups[id];
    }

    /// <summary>
    /// Matches by template reference; when a template entry had Count above 1, the first copy is
    /// returned.
    /// </summary>
    public UnitGroupData GetUnitGroup(ServerData.UnitGroupLocation unitData) {
      return UnitGroups.Find(item => item.UnitsGroup == unitData);
    }

    #endregion

    #region Restart
    /// <summary>
    /// IsTerraformed is cleared first so search points are recreated from base data. Old mines are
    /// destroyed before the list is rebuilt, groups are revived with their drops unspawned, and
    /// listeners get an Unknown change.
    /// </summary>
    internal void Restart() {
      IsTerraformed = false;
      _focused = false;
      VideoStarted = false;
      
      foreach (Mine m in SearchPoints) {
        m.Destroy();
      }

      foreach (UnitGroupData unit in UnitGroups) {
        unit.Restart();
      }
      CreateSearchPoints();

      Builder.Restart();
      BonusGenerator.Restart();
      AnomalyGenerator.Restart();
      Explorer.Restart();
      Dominion.Restart();
      Npc.Restart();
      if (Assault != null) Assault.Restart();

      Changed(LocationModelChanged.ChangeE.Unknown);
    }

    /// <summary>
    /// Clears and refills from current Data, skipping null entries and entries without a point.
    /// </summary>
    private void CreateSearchPoints() {
      _searchPoints.Clear();
      foreach (ServerData.SearchPointOnLocation s in Data.SearchPoints) {
        if (s != null && s.Point != null) {
          _searchPoints.Add(new Mine(this,s));
        }
      }
    }

    #endregion

    #region Changed event

    /// <summary>
    /// Reports units killed along with the die reason.
    /// </summary>
    private void Changed(LocationModelChanged.ChangeE change, List<UnitGroupData> units, UnitGroupData.DieReasonE dieReason) {
      CommandsStreams.Main.OnNext(new LocationModelChanged(this, change, units, dieReason));
    }

    /// <summary>
    /// Reports a change that carries no units and no price.
    /// </summary>
    private void Changed(LocationModelChanged.ChangeE change) {
      CommandsStreams.Main.OnNext(new LocationModelChanged(
        location: this,
        change: change,
        price: null));
    }

    #endregion

    #region Object methods

    public override string ToString() {
      return Utils.ParamsToString("ModelLocation " + _id + " data=", Data);
    }

    /// <summary>
    /// Subscriptions go first so no stream message reaches a half-destroyed location. Trader,
    /// Overlord and Progress are set to null, so Update must not be called afterwards.
    /// </summary>
    internal void Destroy() {
      Utils.DisposeAndSetNull(ref _subscriptions);
      Npc.Dispose();
      if (Dominion != null) {
        Dominion.Dispose();
      }
      
      if (Trader != null) {
        Trader.Dispose();
        Trader = null;
      }
      if (Overlord != null) {
        Overlord.Dispose();
        Overlord = null;
      }
      if (Progress != null) {
        Progress = null;
      }
      if (Assault != null) {
        Assault.Dispose();
      }
      foreach (Mine m in SearchPoints) {
        m.Destroy();
      }
      _searchPoints.Clear();

      Builder.Destroy();
    }

    #endregion

    /// <summary>
    /// Splits the comma list, trims, drops blanks and duplicates, and defaults to "arena_001".
    /// Example: "a, b,,a" gives a and b; an empty or missing value gives only arena_001.
    /// </summary>
    public List<string> ArenasNameList {
      get {
        var result = new List<string>();
        if (!string.IsNullOrEmpty(Data.ArenaNames)) {
          string[] arenas = Data.ArenaNames.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
          foreach (string arena in arenas) {
            string a = arena.Trim();
            if (!string.IsNullOrEmpty(a) && !result.Contains(a)) {
              result.Add(a);
            }
          }
        }
        if (result.Count == 0) {
          result.Add("arena_001");
        }
        return result;
      }
    }

    #region Update

    /// <summary>
    /// Search points are updated first, then the builder and the generators, and the assault last
    /// when present.
    /// </summary>
    internal void Update(float deltaTime) {
      foreach (Mine m in SearchPoints) {
        m.Update();
      }
      Builder.Update(deltaTime);
      UpdateBonusGenerators(deltaTime);
      UpdateAnomaly(deltaTime);
      UpdateExplorer(deltaTime);
      Dominion.Update(deltaTime);
      Trader.Update(deltaTime);
      Overlord.Update(deltaTime);
      UpdateNpc(deltaTime);
      if (Assault != null) Assault.Update(deltaTime);
    }

    #endregion

    #region Search points

    /// <summary>
    /// Returns the first search point that depends on the unit. With checkAvailability, an empty or
    /// unmet point gives null without trying later points.
    /// </summary>
    public Mine GetSearchPointByUnit(UnitGroupData unit, bool checkAvailability) {
      foreach (Mine s in SearchPoints) {
        if (s.DependsFromUnit(unit)) {
          if (checkAvailability && (s.IsEmpty || !s.CheckUnitsCondition())) {
            return null;
          }
          return s;
        }
      }
      return null;
    }

    internal Mine GetSearchPointById(int id) {
      return _searchPoints.Find(x => x.Point.Id == id);
    }

    internal int SearchPointsCount {
      get {
        return _searchPoints.Count;
      }
    }

    /// <summary>
    /// True when some search point still has content but is not opened yet.
    /// </summary>
    public bool IsSearchPointClosed {
      get {
        foreach (Mine s in SearchPoints) {
          if (!s.IsEmpty && !s.IsOpened) {
            return true;
          }
        }
        return false;
      }
    }
    /// <summary>
    /// True when some search point has content and is opened.
    /// </summary>
    public bool IsSearchPointAvailable {
      get {
        foreach (Mine s in SearchPoints) {
          if (!s.IsEmpty && s.IsOpened) {
            return true;
          }
        }
        return false;
      }
    }
    /// <summary>
    /// Проверять, что бы сработал триггер что все здания построены.
    /// </summary>
    public bool IsBuildingAvailable {
      get {
        foreach (ModelBuilding b in Builder.Buildings) {
          if ((b.IsNone) && (b.IsOpen)) {
            return true;
          }
        }
        return false;
      }
    }
    #endregion

    #region SpawnResource

    /// <summary>
    /// Passes the drop to this location's bonus generator at the given coordinate.
    /// </summary>
    public void SpawnDrop(Tuple<ServerData.Item, int>[] drop, Tuple<int, int> coord, BonusGenerator.DropTypeE type) {
      BonusGenerator.SpawnDrop(drop, coord, type);
    }

    /// <summary>
    /// Null bonus gives null. DropAll asks for as many elements as the bonus has items; otherwise
    /// GiveCount is used, with 0 or less raised to 1. The predicate is true for base-attacker
    /// elements and for technology or document items the warehouse already holds as unique.
    /// </summary>
    public Tuple<ServerData.Item, int>[] GetBonusDrop(ServerData.Bonus bonus, bool isAssaulterKilledByTap = false) {
      if (bonus == null)
        return null;
      
      Predicate<ServerData.BonusElement> pred = a => !a.DropFromBaseAttackers
          ? (a.Item.Type == ServerData.Item.TypeE.Technology || a.Item.Type == ServerData.Item.TypeE.Document) && ModelGame.I.Warehouse.GetUniqueItemById(a.Item.Id) != null 
          : true;
      
      var list = bonus.DropAll 
        ? bonus.GetRandomElements(bonus.Items.Length, pred) 
        : bonus.GetRandomElements(bonus.GiveCount <= 0 ? 1 : bonus.GiveCount, pred);

      var array = new List<Tuple<ServerData.Item, int>>();
      for (int i = 0; i < list.Count; i++) {
        array.Add(Tuple.Create(list[i].Item, list[i].Count));
      }

      // Проверяем, резонно ли выбивать дополнительные предметы
      if (isAssaulterKilledByTap && ModelGame.I.Baffs.IsBonusDropValourPointsForBaseAttackersActive) {
        foreach (var element in bonus.Items) {
          if (element.DropFromBaseAttackers && element.Count > 0 && element.Item != null) {
            array.Add(Tuple.Create(element.Item, element.Count));
          }
        }
      }

      return array.ToArray();
    }
    #endregion

    #region SearchPoint battle

    public UnitGroupData BattleUnitData {
      get {
        return _battleUnitData;
      }
    }

    /// <summary>
    /// Clears both the started flag and the stored unit so the next battle end does not move the
    /// camera.
    /// </summary>
    public void ResetBattleUnit() {
      _battleStarted = false;
      _battleUnitData = null;
    }

    #endregion

    #region Zrk mode

    internal bool IsZrkModeAllowed
    {
      get
      {
	  // Any one of these is enough. Only non-boss live groups count, so a location with just its
	  // boss left does not qualify by enemies alone.
	  var isAliveEnemies = UnitGroups.Find(x => !x.IsBoss && !x.IsDead) != null;
      var isDominationCaptured = Dominion.IsCaptured;
	  var isProtectionMission = Overlord.IsStartMission;
	  var isSabotageRunning = Builder.GetSabotageModel() != null && Builder.GetSabotageModel().Captured;
	  var isFightQuest = ModelGame.I.QuestManager.IsHasQuestOnLocation(PersistId, x => x.Type == QuestTypeE.Fight);
      return isAliveEnemies || isDominationCaptured || isSabotageRunning || isFightQuest || isProtectionMission;
      }
    }

    #endregion

    #region Inner classes

    /// <summary>
    /// One enemy group placed on the location from a template entry. It tracks death and reason,
    /// boss flag, drop spawning and the Facebook post status that Save and LoadGameUnitsGroups
    /// persist.
    /// </summary>
    internal class UnitGroupData {
      /// <summary>
      /// Same key as the literal "fpk" used by Save and LoadGameUnitsGroups.
      /// </summary>
      internal const string FpkSaveKey = "fpk";

      bool _isDead;
      bool _isBoss;

      public enum DieReasonE {
        RestoreFromSaveGame,
        InBattle,
        ByBomb,
      }

      internal readonly ServerData.UnitGroupLocation UnitsGroup;

      public readonly string[] OpenZones;
      public readonly string[] UnitsDrop;
      public readonly string[] GuardPoints;
      public readonly QuestAssaultUnit QuestUnit;

      FacebookAspect.PostToWallStatusE _facebookPostToWallAfterDeath = FacebookAspect.PostToWallStatusE.DontDoThis;

      /// <summary>
      /// The zone mask is looked up by name; when there is no mask, Coord stays null. The three
      /// comma lists are split, trimmed and stripped of empty entries, so their template strings
      /// must not be null. A kill URL on the group makes it eligible to post.
      /// </summary>
      internal UnitGroupData(ModelLocation location, ServerData.UnitGroupLocation group, QuestAssaultUnit questUnit = null) {
        Location = location;
        UnitsGroup = group;
        _isBoss = group.IsBoss;
        QuestUnit = questUnit;
        Zone = Location.GetZoneMaskByName(group.Zone);
        Coord = Zone == null ? null : Zone.GetCenter();
        OpenZones = group.OpenZones.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
        for (int i = 0; i < OpenZones.Length; i++) {
          OpenZones[i] = OpenZones[i].Trim();
        }
        UnitsDrop = group.UnitsDrop.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
        for (int i = 0; i < UnitsDrop.Length; i++) {
          UnitsDrop[i] = UnitsDrop[i].Trim();
        }
        GuardPoints = group.GuardPoints.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries);
        for (int i = 0; i < GuardPoints.Length; i++) {
          GuardPoints[i] = GuardPoints[i].Trim();
        }
        var bs = ModelGame.I.ServerData.SettingsBattle;
        if (!string.IsNullOrEmpty(group.GroupId.KillInFacebookUrl)) {
          _facebookPostToWallAfterDeath = FacebookAspect.PostToWallStatusE.PostToWall;
        }
        Restart();
      }

      internal FacebookAspect.PostToWallStatusE FacebookPostToWallAfterDeath {
        get {
          return _facebookPostToWallAfterDeath;
        }
        set {
          _facebookPostToWallAfterDeath = value;
        }
      }

      /// <summary>
      /// Builds drop from the group's unit levels and drop table through BattleData.GetDrop.
      /// </summary>
      internal List<Tuple<ServerData.Item, int>> GetDrop(bool generateExpAndGoldFromBots = true) {
        List<Tuple<int, ServerData.UnitLevel.TypeE>> l = UnitsGroup.GroupId.GetUnitsLevelsList();
        return BattleData.GetDrop(null, l, UnitsGroup.GroupId.Drop, false, generateExpAndGoldFromBots);
      }

      internal DieReasonE DieReason { get; private set; }
      
      /// <summary>
      /// Only the first death counts; a later call keeps the original reason.
      /// </summary>
      internal void Die(DieReasonE reason) {
        if (_isDead) {
          return;
        }
        _isDead = true;
        DieReason = reason;
      }

      /// <summary>
      /// Revives the group and allows its drop again; boss flag and Facebook status are kept.
      /// </summary>
      internal void Restart() {
        _isDead = false;
        IsDropSpawned = false;
      }

      public ModelLocation Location { get; private set; }

      public string ZoneName { get { return UnitsGroup.Zone; } }

      public MaskData Zone { get; private set; }

      public Tuple<int, int> Coord { get; set; }

      internal bool IsDead { get { return _isDead; } }

      internal bool IsBoss { get { return _isBoss; } set { _isBoss = value; } }

      internal bool IsMonster { get { return UnitsGroup.GroupId.IsMonster; } }

      internal bool IsDominator { get { return UnitsGroup.GroupId.IsDominator; } }

      /// <summary>
      /// Falls back to the default animation name when the group defines none.
      /// </summary>
      internal string SwfName { get { return !string.IsNullOrEmpty(UnitsGroup.GroupId.LocAnimName) ? UnitsGroup.GroupId.LocAnimName : "hum_1_png"; } }

      /// <summary>
      /// Marks the drop spawned before spawning, so a null drop still counts as spawned and is
      /// never retried. Dropped items are auto-taken.
      /// </summary>
      internal void SpawnDrop(Tuple<int, int> coord, Tuple<ServerData.Item, int>[] drop) {
        if (IsDropSpawned) {
          return;
        }
        IsDropSpawned = true;
        
        if (drop != null) {
          Location.SpawnDrop(drop, coord, BonusGenerator.DropTypeE.AutoTake);
        }
      }

      public bool IsDropSpawned { get; set; }

      /// <summary>
      /// True only for dead groups in one of the five listed statuses; Save keeps such groups even
      /// when all are dead.
      /// </summary>
      internal bool IsNeedSaveFpkSaveKey {
        get {
          return 
            IsDead && (
              FacebookPostToWallAfterDeath == FacebookAspect.PostToWallStatusE.PostToWall || 
              FacebookPostToWallAfterDeath == FacebookAspect.PostToWallStatusE.Rejected || 
              FacebookPostToWallAfterDeath == FacebookAspect.PostToWallStatusE.RejectedByOldSave || 
              FacebookPostToWallAfterDeath == FacebookAspect.PostToWallStatusE.Canceled || 
              FacebookPostToWallAfterDeath == FacebookAspect.PostToWallStatusE.Posted
            );
        }
      }

      internal void FacebookPublishedToWallAfterDeathSuccess() {
        _facebookPostToWallAfterDeath = FacebookAspect.PostToWallStatusE.Posted;
      }

      internal void FacebookPostToWallAfterDeathRejected() {
        _facebookPostToWallAfterDeath = FacebookAspect.PostToWallStatusE.Rejected;
      }

      /// <summary>
      /// Opens the post prompt only for a dead group still waiting to post.
      /// </summary>
      internal void CheckFacebookPostToWallAfterDeath() {
        if (FacebookPostToWallAfterDeath == FacebookAspect.PostToWallStatusE.PostToWall && IsDead) {
          ModelGame.I.StartCoroutine(GUIController.I.ShowFacebookFightModalBoxCoroutine(this));
        }
      }

      internal void FacebookPostToWallAfterDeathCancel() {
        _facebookPostToWallAfterDeath = FacebookAspect.PostToWallStatusE.Canceled;
      }

    }
    #endregion
  }
}
