/*
 * Holds one battle's summary figures in read-only fields that the constructor sets once. ToString
 * formats them for logging by passing name and value pairs to Utils.ParamsToString, and it reports
 * only duration, damage per second, total damage, absorbed damage and survival percent.
 */
using Evolution.Protocols;
using Evolution.Protocols.Battle;
using JetBrains.Annotations;

public sealed class BattleStats
{
    public readonly float DurationInSeconds;
    public readonly float DamagePerSecond;
    public readonly int TotalDamages;
    public readonly int TotalDamagesPlayer;
    public readonly int TotalDamagesAlly;
    public readonly int TotalAbsorbedDamages;
    public readonly int PsyShotAddedHealth;
    public readonly float SurvivalPercent;

    /// <summary>
    /// The argument order differs from the field order: survival comes before totalAbsorbedDamages
    /// and psyShotAddedHealth, so callers passing by position must follow this parameter list.
    /// </summary>
    public BattleStats(
        float duration,
        float damagePerSec,
        int damageCaused,
        int damageCausedByPlayer,
        int damageCausedByAlly,
        float survival,
        int totalAbsorbedDamages,
        int psyShotAddedHealth)
    {
        DurationInSeconds = duration;
        DamagePerSecond = damagePerSec;
        TotalDamages = damageCaused;
        TotalDamagesPlayer = damageCausedByPlayer;
        TotalDamagesAlly = damageCausedByAlly;
        PsyShotAddedHealth = psyShotAddedHealth;
        SurvivalPercent = survival;
        TotalAbsorbedDamages = totalAbsorbedDamages;
    }

    public override string ToString()
    {
        return Utils.ParamsToString(
            "DurationInSeconds", DurationInSeconds,
            "DamagePerSecond", DamagePerSecond,
            "TotalDamages", TotalDamages,
            "TotalAbsorbedDamages", TotalAbsorbedDamages,
            "SurvivalPercent", SurvivalPercent);
    }
}
