/*
 * Holds read-only rows for the PVP screens: PVPLogRecord is one fight in a log tab and
 * PVPRaitingRecord is one entry of a rating table. Log records are built from server JSON
 * dictionaries by two factories, one for common PVP and one for the force-out mode. The two
 * factories differ in how the fight result is derived and in hiding proxy opponents. Both
 * factories pass the rank key on to the constructor, which resolves it against the server rank
 * table.
 */
using System;
using System.Collections.Generic;
using Assets.Plugins.GameModel.PVP;
using Evolution.Client;
using ServerData;
using UnityEngine;


public class PVPLogRecord
{
    public readonly ModelPVP Owner;
    public readonly int Id;
    public readonly int UId;
    public readonly string Nickname;
    public readonly int Level;
    public readonly DateTime Time;
    public readonly int Raiting;
    public readonly ResultE Result;
    public readonly PlayerRank Rank;
    public readonly string Country;
    public readonly bool Attacker;
    public readonly bool Revenge;
    public readonly int FlagId;
    public readonly int TurretId;
    public readonly int AttackerReceivedDamage;
    internal readonly WindowPVP.Tab Tab;

    public enum ResultE
    {
        Win,
        Lose,
    }

    public PVPLogRecord(ModelPVP owner, int id, int uid, string nickname, int level, DateTime time, int raiting, ResultE result, int rankId, string country, bool attacker, bool revenge, int flagId, int turretId, int attackerReceivedDamage, WindowPVP.Tab tab)
    {
        Owner = owner;
        Id = id;
        UId = uid;
        Nickname = nickname;
        Level = level;
        Time = time;

        PlayerRank rank;
        // When rankId is not in the table, TryGetValue leaves rank at the default value of
        // PlayerRank. Both factories pass the key returned by FirstOrDefaultKey on that table, not
        // a value read from the JSON.
        ModelGame.I.ServerData.PlayerRanks.TryGetValue(rankId, out rank);

        Raiting = raiting;
        Result = result;
        Rank = rank;
        Country = country;
        Attacker = attacker;
        Revenge = revenge;
        FlagId = flagId;
        TurretId = turretId;
        AttackerReceivedDamage = attackerReceivedDamage;
        Tab = tab;
    }

    internal static PVPLogRecord CreateFromJson(WindowPVP.Tab tab, ModelPVP modelPVP, Dictionary<string, object> recordJson)
    {
        // is_victory is read without a default, and any non-zero value counts as a win.
        bool victory = JsonUtils.JsonGetInt("is_victory", recordJson) != 0;
        bool attacker = JsonUtils.JsonGetBool("attacker", recordJson, false);
        int uid = JsonUtils.JsonGetInt("opponentUid", recordJson, 0);
        ResultE res = victory ? ResultE.Win : ResultE.Lose;
        // Missing optional fields fall back to fixed values: opponentLevel to the player's current
        // level, flag to -1, turretId to 0 and dmg to -1. revenge is true only when it equals
        // exactly 1. stime becomes the tick count of a DateTime, is passed through
        // FromUnixTimeStamp and is then converted to local time.
        return new PVPLogRecord(
            modelPVP,
            JsonUtils.JsonGetInt("id", recordJson),
            uid,
            Utils.UnEscape(JsonUtils.JsonGetString("opponentName", recordJson, string.Empty)),
            JsonUtils.JsonGetInt("opponentLevel", recordJson, (int)ModelGame.I.Player.Level.CurrentValue),
            new DateTime(JsonUtils.JsonGetInt("stime", recordJson), DateTimeKind.Local).FromUnixTimeStamp().ToLocalTime(),
            JsonUtils.JsonGetInt("rating", recordJson),
            res,
            ModelGame.I.ServerData.PlayerRanks.FirstOrDefaultKey(),
            JsonUtils.JsonGetString("opponentCountry", recordJson, string.Empty),
            attacker,
            JsonUtils.JsonGetInt("revenge", recordJson, 0) == 1,
            JsonUtils.JsonGetInt("flag", recordJson, -1),
            JsonUtils.JsonGetInt("turretId", recordJson, 0),
            JsonUtils.JsonGetInt("dmg", recordJson, -1),
            tab);
    }

    internal static PVPLogRecord CreateForceOutFromJson(WindowPVP.Tab tab, ModelPVP modelPVP, Dictionary<string, object> recordJson)
    {
        int uid = JsonUtils.JsonGetInt("opponentUid", recordJson, 0);
        string nickname = Utils.UnEscape(JsonUtils.JsonGetString("opponentName", recordJson, string.Empty));
        string countryCode = JsonUtils.JsonGetString("opponentCountry", recordJson, string.Empty);
        int flagId = JsonUtils.JsonGetInt("flag", recordJson, -1);

        // An opponent uid whose string form equals the player's own auth uid marks a proxy
        // opponent. Its name is replaced by the configured proxy name, and its country and flag
        // are blanked.
        bool isProxy = uid.ToString() == ModelGame.I.AuthServer.Uid;
        if (isProxy)
        {
            nickname = ModelGame.I.ServerData.SettingsPvpRating.ProxyOpponentName;
            countryCode = "";
            flagId = -1;
        }

        bool victory = JsonUtils.JsonGetInt("is_victory", recordJson) != 0;
        bool attacker = JsonUtils.JsonGetBool("attacker", recordJson, false);
        // Here is_victory is read from the attacker's side, so the result is Win exactly when
        // victory equals attacker. For example, attacker=false with is_victory=1 gives Lose, and
        // attacker=false with is_victory=0 gives Win.
        ResultE res = (victory && attacker) || (!attacker && !victory) ? ResultE.Win : ResultE.Lose;
        return new PVPLogRecord(
            modelPVP,
            JsonUtils.JsonGetInt("id", recordJson),
            uid,
            nickname,
            JsonUtils.JsonGetInt("opponentLevel", recordJson, (int)ModelGame.I.Player.Level.CurrentValue),
            new DateTime(JsonUtils.JsonGetInt("stime", recordJson), DateTimeKind.Local).FromUnixTimeStamp().ToLocalTime(),
            JsonUtils.JsonGetInt("rating", recordJson),
            res,
            ModelGame.I.ServerData.PlayerRanks.FirstOrDefaultKey(),
            countryCode,
            attacker,
            JsonUtils.JsonGetInt("revenge", recordJson, 0) == 1,
            flagId,
            JsonUtils.JsonGetInt("turretId", recordJson, 0),
            JsonUtils.JsonGetInt("dmg", recordJson, -1),
            tab);
    }
}
/// <summary>
/// One row of a PVP rating table. It references both the common and the force-out rating models.
/// Every field is read-only apart from ForceUserName.
/// </summary>
public class PVPRaitingRecord
{
    internal readonly ModelPVP CommonRating;
    internal readonly ModelForceOutPVP ForceOutRating;
    public bool ForceUserName = false;
    public readonly int UId;
    public readonly string Nickname;
    public readonly int Level;
    public readonly int Valour;
    public readonly int Place;
    /// <summary>
    /// Pair of place numbers stored as passed by the caller, alongside the single Place.
    /// </summary>
    public readonly System.Tuple<int, int> PlaceRange;
    public readonly int PlaceDiff;
    public readonly string Country;
    public readonly int FlagId;
    /// <summary>
    /// Reward shown for this row, given as an item and its count.
    /// </summary>
    public readonly System.Tuple<Item, int> Bonus;
    public readonly bool ShowOpponent;

    /// <summary>
    /// showOpponent defaults to true when the caller omits it.
    /// </summary>
    internal PVPRaitingRecord(ModelPVP commonRating, ModelForceOutPVP forceOutRating, int uid, string nickname, int level, int place, System.Tuple<int, int> placeRange, int placeDiff, int valour, string country, int flagId, System.Tuple<Item, int> bonus, bool showOpponent = true)
    {
        CommonRating = commonRating;
        ForceOutRating = forceOutRating;
        UId = uid;
        Nickname = nickname;
        Level = level;
        Place = place;
        PlaceRange = placeRange;
        PlaceDiff = placeDiff;
        Valour = valour;
        Country = country;
        FlagId = flagId;
        Bonus = bonus;
        ShowOpponent = showOpponent;
    }
}
