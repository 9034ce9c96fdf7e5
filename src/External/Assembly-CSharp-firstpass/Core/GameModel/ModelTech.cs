/*
 * Wraps one server technology record as a client-side research node. The constructor turns each
 * server condition and discovery record into its model wrapper, and marks the tech as an
 * analytical-center tech when one of its discoveries is an analytical-center discovery.
 * OnConditionCompleted recomputes the explored flag from the player-level, technology-item or tech
 * conditions and raises events on the owning ModelTechTree. Availability, learnability, discounted
 * price and discounted time are worked out again on each read from the condition list, the game's
 * buildings and the settings. Write and Read persist the flags and the per-condition state,
 * matching conditions to saved entries by their position in the list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Assets.Plugins.Common;
using Evolution.Protocols.Game;
using UnityEngine;

namespace Evolution.GameModel.Technologies
{
  public class Tech: IDisposable
  {
    /// <summary>
    /// Chooses which building gates research and which explore rules apply. The constructor sets
    /// FromAnalyticalCenter only when an analytical-center discovery is present, and Common
    /// otherwise.
    /// </summary>
    public enum TypeE
    {
      Common,
      FromAnalyticalCenter
    } // TypeE

    const string JSON_KEY_AC_AVAILABLE = "ac_available";
    const string JSON_KEY_UNLOCKED_FOR_GUI = "unlockedForGui";

    /// <summary>
    /// Source record. Id, Title, Info, Price, Order and the base picture and time are read straight
    /// from it, and its condition and discovery order fixes the order of Conditions and
    /// DiscoveryList.
    /// </summary>
    internal readonly ServerData.Technology _data;
    public readonly TypeE Type;
    public readonly ModelTechTree Owner;
    
    /// <summary>
    /// Set from save data only for analytical-center techs. When true, CheckExplored treats such a
    /// tech as explored once its player-level conditions pass, without checking tech conditions.
    /// </summary>
    internal bool IsAnalyticalCenterAvailable = false;
    bool _UnlockedForGui = false;

    public Tech(ModelTechTree owner, ServerData.Technology data)
    {
      Owner = owner;
      _data = data;

      Completed = false;
      IsAccepted = false;
      IsExplored = false;
      
      Conditions = new List<Condition>();
      
      // Server condition kinds not matched below are dropped, so Conditions can be shorter than
      // _data.Conditions, and saved condition indexes follow this filtered list.
      foreach (var condition in _data.Conditions)
      {
        if (condition is ServerData.Technology.ConditionItem)
          Conditions.Add(new ConditionItem(this, condition as ServerData.Technology.ConditionItem));
        else if (condition is ServerData.Technology.ConditionTech)
          Conditions.Add(new ConditionTech(this, condition as ServerData.Technology.ConditionTech));
        else if (condition is ServerData.Technology.ConditionPuzzle)
          Conditions.Add(new ConditionPuzzle(this, condition as ServerData.Technology.ConditionPuzzle));
        else if (condition is ServerData.Technology.ConditionAnomaly)
          Conditions.Add(new ConditionAnomaly(this, condition as ServerData.Technology.ConditionAnomaly));
        else if (condition is ServerData.Technology.ConditionPlayerLevel)
          Conditions.Add(new ConditionPlayerLevel(this, condition as ServerData.Technology.ConditionPlayerLevel));
        else if (condition is ServerData.Technology.ConditionRejectedGrenade)
          Conditions.Add(new ConditionRejectedGrenade(this, condition as ServerData.Technology.ConditionRejectedGrenade));
        else if (condition is ServerData.Technology.ConditionWinBattle)
          Conditions.Add(new ConditionWinBattle(this, condition as ServerData.Technology.ConditionWinBattle));
        else if (condition is ServerData.Technology.ConditionKillDominator)
          Conditions.Add(new ConditionKillDominator(this, condition as ServerData.Technology.ConditionKillDominator));
        else if (condition is ServerData.Technology.ConditionKillBot)
          Conditions.Add(new ConditionKillBot(this, condition as ServerData.Technology.ConditionKillBot));
        else if (condition is ServerData.Technology.ConditionKillTagBot)
          Conditions.Add(new ConditionKillTagBot(this, condition as ServerData.Technology.ConditionKillTagBot));
        else if (condition is ServerData.Technology.ConditionKillBotOfKind)
          Conditions.Add(new ConditionKillBotOfKind(this, condition as ServerData.Technology.ConditionKillBotOfKind));
        else if (condition is ServerData.Technology.ConditionKillSniperShot)
          Conditions.Add(new ConditionKillSniperShot(this, condition as ServerData.Technology.ConditionKillSniperShot));
        else if (condition is ServerData.Technology.ConditionKillPsyShot)
          Conditions.Add(new ConditionKillPsyShot(this, condition as ServerData.Technology.ConditionKillPsyShot));
        else if (condition is ServerData.Technology.ConditionTerraform)
          Conditions.Add(new ConditionTerraform(this, condition as ServerData.Technology.ConditionTerraform));
        else if (condition is ServerData.Technology.ConditionBreakGame)
          Conditions.Add(new ConditionBreakGame(this, condition as ServerData.Technology.ConditionBreakGame));
        else if (condition is ServerData.Technology.ConditionUseAbility)
          Conditions.Add(new ConditionUseAbility(this, condition as ServerData.Technology.ConditionUseAbility));
      }

      DiscoveryList = new List<Discovery>();
      Type = TypeE.Common;

      // Type is decided here, after Conditions are built. Any analytical-center discovery switches
      // the whole tech to FromAnalyticalCenter, and unmatched discovery kinds are skipped.
      foreach (var discovery in _data.DiscoveryList)
      {
        if(discovery is ServerData.Technology.DiscoveryBuilding)
          DiscoveryList.Add(new DiscoveryBuilding(this, discovery as ServerData.Technology.DiscoveryBuilding));
        else if (discovery is ServerData.Technology.DiscoveryItem)
          DiscoveryList.Add(new DiscoveryItem(this, discovery as ServerData.Technology.DiscoveryItem));
        else if (discovery is ServerData.Technology.DiscoveryAnomalyDrop)
          DiscoveryList.Add(new DiscoveryAnomalyDrop(this, discovery as ServerData.Technology.DiscoveryAnomalyDrop));
        else if (discovery is ServerData.Technology.DiscoveryUpgrade)
          DiscoveryList.Add(new DiscoveryUpgrade(this, discovery as ServerData.Technology.DiscoveryUpgrade));
        else if (discovery is ServerData.Technology.DiscoveryBattleStyleAttack)
          DiscoveryList.Add(new DiscoveryBattleStyleAttack(this, discovery as ServerData.Technology.DiscoveryBattleStyleAttack));
        else if (discovery is ServerData.Technology.DiscoveryAnalyticalCenter)
        {
          Type = TypeE.FromAnalyticalCenter;
          DiscoveryList.Add(new DiscoveryAnalyticalCenter(this, discovery as ServerData.Technology.DiscoveryAnalyticalCenter));
        }
      }
    }

    public void Dispose()
    {
      Utils.CallDisposeForeach(Conditions);
      Utils.CallDisposeForeach(DiscoveryList);
    }

    public void Complete()
    {
      // Repeat calls return here, so the TechCompleted event and the achievement increment happen
      // once per instance. Read sets Completed directly, without either.
      if (Completed)
        return;
      
      Completed = true;
      Owner.SendEvent(new ModelTechTreeEvent(Owner, ModelTechTreeEvent.EventTypeE.TechCompleted, this));

      UnityApi.IncrementAchievement(UnityApi.Achievements.Scientist);
    } // Complete

    public bool Completed { get; private set; }

    /// <summary>
    /// Lets each condition re-evaluate its own state; this method does not itself call
    /// OnConditionCompleted.
    /// </summary>
    public void InvalidateConditions()
    {
      foreach(var condition in Conditions)
        condition.Invalidate();
    } // InvalidateConditions

    public bool IsAllConditionsCompleted
    {
      get
      {
        // True for a tech with no conditions, because Exists on an empty list is false.
        return !Conditions.Exists(x => !x.Completed);
      }
    } // IsAllConditionsCompleted

    public bool IsDiscountConditionsCompleted
    {
      get
      {
        // The discount applies only when at least one visible condition exists and every one of
        // them is done. A tech whose conditions are all hidden (tech, player-level or
        // technology-item) never gets the discount.
        var tt = GetExplicitConditions(SelectionType.All);
        return tt.Count != 0 && !tt.Exists(x => !x.Completed);
      }
    } // IsDiscountConditionsCompleted

    /// <summary>
    /// IsExplored is refreshed first, so TechExplored fires only on the false-to-true change.
    /// ConditionsCompleted is sent on every call made once all conditions are complete, not just
    /// the first.
    /// </summary>
    public void OnConditionCompleted()
    {
      var old = IsExplored;
      var newV = CheckExplored();
      IsExplored = newV;

      if(old != newV)
        if (newV)
        {
          UnlockedForGui = true;
          Owner.SendEvent(new ModelTechTreeEvent(Owner, ModelTechTreeEvent.EventTypeE.TechExplored, this));
        }

      if(IsAllConditionsCompleted)
      {
        UnlockedForGui = true;
        Owner.SendEvent(new ModelTechTreeEvent(Owner, ModelTechTreeEvent.EventTypeE.ConditionsCompleted, this));
      }
    } // OnConditionCompleted

    /// <summary>
    /// ConditionType.End means any type. With skipHidden, tech and player-level conditions are
    /// removed, as are item conditions whose item has Technology type or that are not ConditionItem
    /// instances; an item condition with a null Item is kept. Selection values other than
    /// OnlyCompleted and OnlyIncompleted keep every condition. Each kept condition is cast to T, so
    /// T must fit every condition the type filter lets through.
    /// </summary>
    internal List<T> GetConditions<T>(ConditionType type, SelectionType select, Func<T, bool> pred = null, bool skipHidden = false) where T: Condition
    {
      var ret = new List<T>();
      foreach(var c in Conditions)
      {
          if (type != ConditionType.End && c.Type != type)
              continue;

          if (skipHidden)
          {
              switch (c.Type)
              {
                  case ConditionType.Tech:
                  case ConditionType.PlayerLevel:
                      continue;
                  case ConditionType.Item:
                      {
                              var ic = c as ConditionItem;
                              if (ic!=null)
                              {
                                if (ic.Item!=null && ic.Item.Type==ServerData.Item.TypeE.Technology)
                                      continue;
                              }
                              else
                              {
                                  continue;
                              }
                      }
                      break;
              }
          }

          switch(select)
          {
          case SelectionType.OnlyCompleted:
            if(!c.Completed)
              continue;
            break;

          case SelectionType.OnlyIncompleted:
            if(c.Completed)
              continue;
            break;
          }

          if(pred == null || pred((T)c))
            ret.Add((T)c);
      } // for

      return ret;
    } // GetConditions

    /// <summary>
    /// With lessOrEq, the predicate keeps conditions whose Level is at least level. For example,
    /// level -1 keeps level 0 and level 5 conditions alike, which is how the callers below select
    /// every player-level condition.
    /// </summary>
    public List<ConditionPlayerLevel> GetPlayerLevelConditions(int level, bool lessOrEq, SelectionType select)
    {
      return GetConditions<ConditionPlayerLevel>(
        ConditionType.PlayerLevel,
        select,
        disc => lessOrEq ? level <= disc.Level : disc.Level == level,
        false
      );
    } // GetPlayerLevelConditions

    /// <summary>
    /// Item type None matches every item condition, including ones with a null Item.
    /// </summary>
    public List<ConditionItem> GetItemTypeConditions(ServerData.Item.TypeE type, SelectionType select)
    {
      return GetConditions<ConditionItem>(
        ConditionType.Item,
        select,
        disc => type == ServerData.Item.TypeE.None || disc.Item != null && disc.Item.Type == type,
        false
      );
    } // GetItemTypeConditions

    /// <summary>
    /// A null item matches all item conditions; otherwise items are compared by Id.
    /// </summary>
    public List<ConditionItem> GetItemConditions(ServerData.Item item, SelectionType select)
    {
      return GetConditions<ConditionItem>(
        ConditionType.Item,
        select,
        disc => item == null || disc.Item != null && disc.Item.Id == item.Id,
        false
      );
    } // GetItemConditions

    /// <summary>
    /// A techId of -1 matches every tech condition.
    /// </summary>
    public List<ConditionTech> GetTechConditions(int techId, SelectionType select)
    {
      return GetConditions<ConditionTech>(
        ConditionType.Tech,
        select,
        disc => techId == -1 || disc.TechId == techId,
        false
      );
    } // GetTechConditions

    /// <summary>
    /// Returns the conditions left after the skipHidden filter, of any type.
    /// </summary>
    public List<Condition> GetExplicitConditions(SelectionType select)
    {
      return GetConditions<Condition>(
        ConditionType.End,
        select,
        null,
        true
      );
    } // GetExplicitConditions

    /// <summary>
    /// True when no incomplete tech condition remains for techId, or for any tech when it is -1.
    /// Also true when the tech has no tech conditions at all.
    /// </summary>
    public bool CheckTechConditions(int techId = -1)
    {
      return GetTechConditions(techId, SelectionType.OnlyIncompleted).Count==0;
    } // CheckTechConditions

    public bool CheckPlayerLevelConditions(int playerLevel, bool lessOrEq)
    {
      return GetPlayerLevelConditions(playerLevel, lessOrEq, SelectionType.OnlyIncompleted).Count == 0;
    } // CheckPlayerLevelConditions

    public bool CheckItemTypeConditions(ServerData.Item.TypeE type)
    {
      return GetItemTypeConditions(type, SelectionType.OnlyIncompleted).Count==0;
    } // CheckItemTypeConditions

    /// <summary>
    /// Common techs need a Laboratory and analytical-center techs need an AnalyticalCenter
    /// building, present and reporting IsNormal. The trailing false is reached only for a TypeE
    /// value outside these two.
    /// </summary>
    public bool CheckLaboratoryConditions()
    {
      if(Type == TypeE.Common)
      {
        var b = ModelGame.I.GetBuilding(BuildingType.Laboratory, true);
        return b != null && b.IsNormal;
      }
      else if(Type == TypeE.FromAnalyticalCenter)
      {
        var b = ModelGame.I.GetBuilding(BuildingType.AnalyticalCenter, true);
        return b != null && b.IsNormal;
      }

      return false;
    } // CheckLaboratoryConditions

    /// <summary>
    /// Analytical-center techs must first have every player-level condition done. The tech is then
    /// explored if IsAnalyticalCenterAvailable is set. Otherwise, unless its only condition is
    /// kill-bot-of-kind, it is explored once all tech conditions are done. Common techs are
    /// explored when their player-level and technology-item conditions are all done.
    /// </summary>
    public bool CheckExplored()
    {
      if (Type == TypeE.FromAnalyticalCenter)
      {
        if (CheckPlayerLevelConditions(-1, true))
        {
          if (IsAnalyticalCenterAvailable) return true;
          if (!IsNeedAnalyticalCenterAvailable) return CheckTechConditions();
        }
      }
      else
      {
        if (CheckPlayerLevelConditions(-1, true) && CheckItemTypeConditions(ServerData.Item.TypeE.Technology))
          return true;
      }

      return false;
    } // CheckExplored

    public bool IsExplored { get; private set; }

    /// <summary>
    /// UnlockedAllTechs short-circuits only Common techs. Otherwise the tech must be explored and
    /// have its research building working. It must also have every tech condition done, unless
    /// ignoreTechCondition is set.
    /// </summary>
    public bool CheckAvailable(bool ignoreTechCondition = false)
    {
      if(Owner.UnlockedAllTechs && Type == TypeE.Common)
        return true;

      if(CheckExplored())
        if(CheckLaboratoryConditions())
          if(ignoreTechCondition || CheckTechConditions())
            return true;

      return false;
    } // CheckAvailable

    /// <summary>
    /// Common techs always pass here. Analytical-center techs must be explored and have no
    /// incomplete kill-bot-of-kind condition left.
    /// </summary>
    public bool IsCanBeLearned
    {
      get
      {
        if (Type == TypeE.FromAnalyticalCenter)
        {
          if (!CheckExplored()) return false;
          
          var tt = GetConditions<ConditionKillBotOfKind>(ConditionType.KillBotOfKind, SelectionType.OnlyIncompleted, disc => true);
          return tt.Count == 0;
        }
        
        return true;
      }
    } // IsCanBeLearned

    public List<Condition> Conditions { get; private set; }

    public void Accept()
    {
      // Like Complete, only the first call sends TechAccepted.
      if (IsAccepted)
        return;
      
      IsAccepted = true;
      Owner.SendEvent(new ModelTechTreeEvent(Owner, ModelTechTreeEvent.EventTypeE.TechAccepted, this));
    } // Accept

    public bool IsAccepted { get; private set; }

    public int Id { get { return _data.Id; } }
    public string Title { get { return _data.Title; } }
    public string Info { get { return _data.Info; } }
    public IEnumerable<Tuple<ServerData.Item, int>> Price { get { return _data.Price; } }
    /// <summary>
    /// Percentage of the base price and time that is charged once the discount conditions are met.
    /// It comes from global settings, so it is the same for every tech.
    /// </summary>
    public int PriceDiscount { get { return ModelGame.I.ServerData.Settings.ResearchPriceDiscount; } }
    /// <summary>
    /// Treats _data.ResearchTime as minutes and converts it to whole seconds, rounded down, so 2.5
    /// becomes 150 seconds.
    /// </summary>
    public TimeSpan Time { get { return new TimeSpan(0, 0, Mathf.FloorToInt(_data.ResearchTime * 60)); } }
    /// <summary>
    /// Analytical-center techs that have a kill-bot-of-kind condition show that condition's picture
    /// instead of their own.
    /// </summary>
    public string Picture
    {
      get
      {
        var q = AnalyticalCenterData;
        
        return q != null 
          ? q.Picture 
          : _data.Picture;
      }
    }
    
    public int Order { get { return _data.Order; } }

    public IEnumerable<Tuple<ServerData.Item, int>> ResearchPrice
    {
      get
      {
        // PriceDiscount is applied as a multiplier: with PriceDiscount 70, a cost of 150 becomes
        // RoundToInt(150 * 0.7) = 105. k is fixed here, but each price is multiplied and rounded
        // only when the returned sequence is enumerated.
        var k = PriceDiscount/100.0f;
        var tt = IsDiscountConditionsCompleted 
          ? Price.Select(price => Tuple.Create(price.Item1, Mathf.RoundToInt(price.Item2 * k)))
          : Price;
        
        return tt;
      }
    }

    public TimeSpan ResearchTime
    {
      get
      {
        // Applies the same multiplier to time and floors the result to seconds. At PriceDiscount
        // 70, a time of 2.5 minutes gives 2.5 * 60 * 70 / 100 = 105 seconds.
        return IsDiscountConditionsCompleted
                 ? new TimeSpan(0, 0, Mathf.FloorToInt(_data.ResearchTime*60*PriceDiscount/100))
                 : Time;
      }
    } // ResearchTime

    /// <summary>
    /// Matches on Discovery.Type and then casts to T, so T must be the class used for that
    /// DiscoveryType.
    /// </summary>
    internal List<T> GetDiscoveryList<T>(DiscoveryType type, Func<T, bool> pred = null) where T: Discovery
    {
      var ret = new List<T>();
      foreach(var c in DiscoveryList)
      {
        if(c.Type == type)
          if(pred == null || pred((T)c))
            ret.Add((T)c);
      } // for

      return ret;
    } // GetDiscoveryList

    public List<DiscoveryItem> GetItemDiscoveryList(ServerData.Item item)
    {
      return GetDiscoveryList<DiscoveryItem>(
        DiscoveryType.Item,
        disc => item == null || disc.Item != null && disc.Item.Id == item.Id
      );
    } // GetItemDiscoveryList

    public List<Discovery> DiscoveryList { get; private set; }
    

    internal ServerData.Technology.DiscoveryAnalyticalCenter.TechTypeE AnalyticalCenterTech
    {
      get
      {
        // Returns None when no analytical-center discovery is found.
        var dd = DiscoveryList.Find(x => x.Type == DiscoveryType.AnalyticalCenter) as DiscoveryAnalyticalCenter;
        return dd != null ? dd.TechType : ServerData.Technology.DiscoveryAnalyticalCenter.TechTypeE.None;
      }
    } // AnalyticalCenterTech

    public string AnalyticalCenterBotPicture
    {
      get
      {
        var q = AnalyticalCenterData;
        return q == null ? null : q.Picture;
      }
    } // AnalyticalCenterBotPicture
    
    public string AnalyticalCenterBotKindTitle
    {
      get
      {
        var q = AnalyticalCenterData;
        return q == null ? null : q.KindTitle;
      }
    } // AnalyticalCenterBotKindTitle
    
    public ServerData.BotKind AnalyticalCenterBotKind
    {
      get
      {
        var q = AnalyticalCenterData;
        return q == null ? null : q.Kind;
      }
    } // AnalyticalCenterBotKind
    
    /// <summary>
    /// Backs Picture and the three bot properties. It is null unless this is an analytical-center
    /// tech with an analytical-center discovery. In that case it is the first kill-bot-of-kind
    /// condition, which can itself be null.
    /// </summary>
    ConditionKillBotOfKind AnalyticalCenterData
    {
      get
      {
        if(Type == TypeE.FromAnalyticalCenter)
        {  
          var dd = DiscoveryList.Find(x => x.Type == DiscoveryType.AnalyticalCenter) as DiscoveryAnalyticalCenter;
          if (dd != null)
            return Conditions.Find(x => x.Type == ConditionType.KillBotOfKind) as ConditionKillBotOfKind;
        }

        return null;
      }
    }
    
    /// <summary>
    /// True for an analytical-center tech whose single condition is kill-bot-of-kind. CheckExplored
    /// then requires IsAnalyticalCenterAvailable rather than falling back to the tech conditions.
    /// </summary>
    internal bool IsNeedAnalyticalCenterAvailable
    {
      get
      {
        return Type == TypeE.FromAnalyticalCenter
               && Conditions.Count == 1
               && Conditions[0] is ConditionKillBotOfKind;
      }
    }
    
    /// <summary>
    /// IsExplored is not saved, because Read recomputes it from the restored conditions. Conditions
    /// are written in list order, which Read relies on.
    /// </summary>
    public static void Write(JsonSaver save, Tech tech)
    {
      save.Add("completed", tech.Completed);
      save.Add("isAccepted", tech.IsAccepted);
      save.Add(JSON_KEY_UNLOCKED_FOR_GUI, tech.UnlockedForGui);

      if (tech.Type == TypeE.FromAnalyticalCenter)
      {
        save.Add(JSON_KEY_AC_AVAILABLE, tech.IsAnalyticalCenterAvailable);
      }
      
      var jl = save.AddList("conditions");
      foreach (var condition in tech.Conditions)
      {
        var jc = jl.AddListElement();
        Condition.Write(jc, condition);
      }
    } // Write

    /// <summary>
    /// Restores state without raising any events, and ignores a null tech.
    /// </summary>
    public static void Read(Dictionary<string, object> json, Tech tech)
    {
      if (tech == null) return;
      
      tech.Completed = JsonUtils.JsonGetBool("completed", json, false);
      tech.IsAccepted = JsonUtils.JsonGetBool("isAccepted", json, false);

      if (tech.Type == TypeE.FromAnalyticalCenter)
      {
        tech.IsAnalyticalCenterAvailable = JsonUtils.JsonGetBool(JSON_KEY_AC_AVAILABLE, json, false);
      }
      
      // Saved entries are applied by index. Extra saved entries are ignored, and conditions beyond
      // the saved count keep their current state.
      var l = JsonUtils.GetList(json, "conditions");
      var i = 0;
      foreach (Dictionary<string, object> c in l)
      {
        if (i < tech.Conditions.Count)
          Condition.Read(c, tech.Conditions[i]);
        ++i;
      }

      // Обновляем глобальное состояние
      tech.IsExplored = tech.CheckExplored();

      // When the key is absent, an explored tech becomes unlocked for the GUI. Otherwise the saved
      // value is used, with false as the default.
      if (!json.ContainsKey(JSON_KEY_UNLOCKED_FOR_GUI) && tech.IsExplored)
        tech.UnlockedForGui = true;
      else
        tech.UnlockedForGui = JsonUtils.JsonGetBool(JSON_KEY_UNLOCKED_FOR_GUI, json, false);
    } // Read

    /// <summary>
    /// Flag for the UI, set to true by OnConditionCompleted on exploring or on completing all
    /// conditions, and restored by Read.
    /// </summary>
    public bool UnlockedForGui
    {
      get
      {
        return _UnlockedForGui;
      }
      set
      {
        _UnlockedForGui = value;
      }
    } // UnlockedForGui

    public override string ToString()
    {
      // The placeholder numbers print Id first and Title second, although Title is passed first.
      return Utils.F("id={1} title={0}", Title, Id);
    } // ToString
  } // Tech
} // Evolution.GameModel.Technologies
