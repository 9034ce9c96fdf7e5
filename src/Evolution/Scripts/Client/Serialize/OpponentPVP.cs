/*
 * Holds one PvP opponent entry as an immutable record plus three fields that stay writable. The
 * constructor sets every readonly field and the Attacked flag from its arguments. Coord and
 * GiveBonus are not set there, so they start as null and false until other code assigns them.
 */
#region

using System;
using Evolution.GameModel;
using ServerData;
using Yarx;
using Yarx.Collections;

#endregion

namespace Evolution.Client
{
    public class OpponentPVP
    {
        public readonly ModelPVP PVP;
        public readonly int Id;
        public readonly bool Near;
        public readonly String Nickname;
        public readonly int Level;
        /// <summary>
        /// Pairs an Item with an int; the constructor stores the tuple it is given without checking
        /// it.
        /// </summary>
        public readonly Tuple<Item, int> Reward;
        public readonly int Rating;
        public readonly String Country;
        public readonly PlayerProxy.TurretsData Turrets;
        public readonly int FlagId;
        public readonly bool Radar;
        public readonly int ShieldTime;
        /// <summary>
        /// Attacked, Coord and GiveBonus are the only members that can change after construction.
        /// </summary>
        public bool Attacked;
        public ModelGlobe.OpponentCoord Coord;
        public bool GiveBonus;

        public OpponentPVP(ModelPVP pvp, int id, bool attacked, bool near, string nickname, int level,
                           Tuple<Item, int> reward, int rating, String country, PlayerProxy.TurretsData turrets, int flagId,
                           bool radar, int shieldTime)
        {
            PVP = pvp;
            Id = id;
            Attacked = attacked;
            Near = near;
            Nickname = nickname;
            Level = level;
            Reward = reward;
            Rating = rating;
            Country = country;
            Turrets = turrets;
            FlagId = flagId;
            Radar = radar;
            ShieldTime = shieldTime;
        }
    }
}
