/*
 * Public empty command with no fields; only its type carries meaning.
 */
namespace Evolution.Protocols.Battle
{
    public sealed class BossIncome : Command
    {
    }
}
