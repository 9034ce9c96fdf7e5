/*
 * Models a runner quest whose drop counts scale with the player's VIP level. StartImpl does
 * nothing; the run begins through Start. Start stores the location, the zone name and the assault
 * unit from a trash point, then fires the runner event, so those three fields stay unset until
 * Start is called.
 */
using System.Collections.Generic;
using Assets.Plugins.Common;
using ServerData;
using System;

namespace Evolution.GameModel.Quests
{
  internal class ModelQuestRunner : ModelQuest
  {
    private readonly Quest.RunnerGame _runner;
    internal ModelLocation Location;
    internal string ZoneName;
    internal QuestAssaultUnit AssaultUnit;

    public ModelQuestRunner(Quest data) : base(data)
    {
      // A direct cast throws if Meta holds another type; a null Meta gives a null _runner.
      _runner = (Quest.RunnerGame) data.Meta;
      Invs.Inv(_runner != null , _runner != null,  data.Id);
    }

    public override QuestTypeE Type { get { return QuestTypeE.Runner; } }

    protected override void DestroyImpl()
    {
    }

    protected override bool StartImpl()
    {
      return true;
    }

    public Quest.RunnerGame RunnerData
    {
      get { return _runner; }
    }

    internal override List<Tuple<Item, int>> NextDropList
    {
      get { return GetDropList(true); }
    }

    internal override List<Tuple<Item, int>> DropList
    {
      get { return GetDropList(false); }
    }

    private List<Tuple<Item, int>> GetDropList(bool next)
    {
      var list = new List<Tuple<Item, int>>();
      foreach (BonusElement elem in Data.Drop.Items)
      {
        list.Add(Tuple.Create(elem.Item, elem.Count));
      }

      int vipLevel = ModelGame.I.VipLevel.CurrentValue;
      KeyValueInt[] vips = ModelGame.I.ServerData.SettingsQuest.RunnerVipBonus;
      KeyValueInt vipMod = null;
      if (!next)
      {
        // Keys above vipLevel score -1, and the others score their distance below it. For VIP 3
        // with keys 0, 2 and 5, the scores are 3, 1 and -1.
        vipMod = vips.GetNearest(x => x.Key, z => (z <= vipLevel) ? System.Math.Abs(z - vipLevel) : -1);
      }
      else
      {
        int vip = vipLevel + 1;
        // Only keys at or above vipLevel + 1 score zero or more. For VIP 3 with keys 0, 2 and 5,
        // only key 5 scores, with 1.
        vipMod = vips.GetNearest(x => x.Key, z => (z < vip) ? -1 : z - vip);
      }

      if (vipMod != null)
      {
        for (int i = 0; i < list.Count; i++)
        {
          list[i] = Tuple.Create(list[i].Item1, list[i].Item2.AddPercent(vipMod.Value));
        }
      }
      else if(next)
        return null;

      return list;
    }

    internal override BonusDependsE BonusDepends
    {
      get { return BonusDependsE.Vip; }
    }

    internal override int BonusDependsNextValue
    {
      get
      {
        int vipLevel = ModelGame.I.VipLevel.CurrentValue + 1;

        KeyValueInt[] vips = ModelGame.I.ServerData.SettingsQuest.RunnerVipBonus;
        KeyValueInt vipMod = vips.GetNearest(x => x.Key, z => (z < vipLevel) ? -1 : z - vipLevel);

        return vipMod == null ? 0 : vipMod.Key;
      }
    }

    internal void Start(ModelLocation location, LocationTrashGamePointController trashPoint)
    {
      Location = location;
      ZoneName = trashPoint.ZoneName;
      AssaultUnit = (QuestAssaultUnit) trashPoint.Data;
      GameController.I.FireGotoRunner(this, Location, ZoneName);
    }
  }
}
