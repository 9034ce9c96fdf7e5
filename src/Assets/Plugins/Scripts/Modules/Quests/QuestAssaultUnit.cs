/*
 * Represents one enemy group placed at a random tile of an assault quest zone, which can report
 * its own kill to the owning quest. Only Coord is saved and loaded, and Read replaces the tile
 * chosen in the constructor.
 */
using System.Collections.Generic;
using Assets.Plugins.Common;
using Assets.Plugins.TiledLocation;
using ServerData;
using System;

namespace Evolution.GameModel.Quests
{
  public class QuestAssaultUnit
  {
    public readonly string ZoneName;
    public readonly MaskData Zone;
    public readonly UnitsGroup Group;

    public QuestAssaultUnit(AssaultQuest owner, string zoneName, MaskData zoneMask, UnitsGroup group)
    {
      Owner = owner;
      ZoneName = zoneName;
      Zone = zoneMask;
      Coord = Zone.GetRandomTile();
      Group = group;
    }

    public void Kill()
    {
      Owner.KillUnit(Owner.GetUnitIndex(this));
    }

    public AssaultQuest Owner { get; private set; }

    public Tuple<int, int> Coord { get; private set; }

    public static void Write(JsonSaver save, QuestAssaultUnit model)
    {
      save.Add("coordX", model.Coord == null ? -1 : model.Coord.Item1);
      save.Add("coordY", model.Coord == null ? -1 : model.Coord.Item2);
    }

    public static void Read(Dictionary<string, object> json, QuestAssaultUnit model)
    {
      int coordX = JsonUtils.JsonGetInt("coordX", json, -1);
      int coordY = JsonUtils.JsonGetInt("coordY", json, -1);
      // -1 marks a missing coordinate, so a null Coord round-trips, and a saved -1 in either field
      // reads back as null.
      if (coordX != -1 && coordY != -1)
      {
        model.Coord = new Tuple<int, int>(coordX, coordY);
      }
      else
      {
        model.Coord = null;
      }
    }
  }
}
