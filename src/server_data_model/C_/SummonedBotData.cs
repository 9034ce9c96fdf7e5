/*
 * Holds one bot reference as a raw unit id, set from another instance, from a parsed dictionary
 * with a fallback of 0, or from an explicit id. Bot looks the id up in Storage.Units on each read,
 * and IsAllLinksValid checks the same id.
 */
using System.Collections.Generic;
using Assets.Plugins.Common;

namespace ServerData
{
    public class SummonedBotData
    {
        internal readonly Storage Storage;
        private readonly int _Bot;

        internal SummonedBotData(SummonedBotData other)
        {
            Storage = other.Storage;
            _Bot = other._Bot;
        }

        internal SummonedBotData(
            Storage storage
            , Dictionary<string, object> hash)
        {
            Storage = storage;
            var getter = new JsonUtils.GetValues(null, hash);
            getter.Get(out _Bot, "bot", 0);
        }

        internal SummonedBotData(
            Storage storage
            , int Bot_)
        {
            Storage = storage;
            _Bot = Bot_;
        }

        internal Unit Bot
        {
            get { return Utils.GetFrom(Storage.Units, _Bot, "Bot"); }
        }

        /// <summary>
        /// Prints the raw id, so no Storage lookup takes place.
        /// </summary>
        public override string ToString()
        {
            return string.Format(
                "Bot={0}"
                , Utils.ToString(_Bot));
        }

        internal bool IsAllLinksValid()
        {
            if (!Utils.IsGetFromValid(Storage.Units, _Bot, "Bot")) return false;
            return true;
        }
    }
}
