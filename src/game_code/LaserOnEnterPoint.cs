/*
 * Command with two writable flags: whether the laser missed and whether it belongs to a bot.
 */
namespace Evolution.Protocols.Battle
{
    public sealed class LaserOnEnterPoint : Command
    {
        public bool IsMiss;
        public bool IsBot;

        public LaserOnEnterPoint(bool isMiss, bool isBot)
        {
            IsMiss = isMiss;
            IsBot = isBot;
        }
    }
}
