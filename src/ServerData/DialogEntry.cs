/*
 * Holds one dialog line read from server data: the speaking NPC's id, the side of the screen and
 * the text. It can be built by copying another entry, by parsing a JSON hash with defaults, or
 * from each value given. The NPC is kept as an id and resolved against the Storage only when Npc
 * is read.
 */
using System;
using System.Collections.Generic;
using Assets.Plugins.Common;

namespace ServerData
{
    /// <summary>
    /// One replica of a dialog: who says it, on which side.
    /// </summary>
    public class DialogEntry
    {
        internal readonly Storage Storage;
        private readonly int _Npc;
        internal readonly LocationE Location;
        internal readonly string MaleText;

        internal DialogEntry(DialogEntry other)
        {
            Storage = other.Storage;
            _Npc = other._Npc;
            Location = other.Location;
            MaleText = other.MaleText;
        }

        internal DialogEntry(Storage storage, Dictionary<string, object> hash)
        {
            Storage = storage;
            var getValues = new JsonUtils.GetValues(null, hash);
            getValues.Get(out _Npc, "npc", 0);
            // Enum.ToObject does not check the value, so a missing "location" key gives 0, which
            // matches none of Left, Right or None.
            Location = (LocationE)Enum.ToObject(typeof(LocationE), getValues.GetInt("location", 0));
            getValues.Get(out MaleText, "maleText", string.Empty);
        }

        internal DialogEntry(
            Storage storage,
            int Npc_,
            LocationE Location_,
            string MaleText_)
        {
            Storage = storage;
            _Npc = Npc_;
            Location = Location_;
            MaleText = MaleText_;
        }

        internal Npc Npc
        {
            // Looked up in Storage.Npcs through Utils.GetFrom on every read; nothing is cached.
            get { return Utils.GetFrom(Storage.Npcs, _Npc, "Npc"); }
        }

        public override string ToString()
        {
            return string.Format("Npc={0}, Location={1}, MaleText={2}"
                , Utils.ToString(_Npc)
                , Utils.ToString((object)Location)
                , Utils.ToString(MaleText)
                );
        }

        internal bool IsAllLinksValid()
        {
            // The NPC id is the only link checked.
            if (!Utils.IsGetFromValid(Storage.Npcs, _Npc, "Npc")) return false;
            return true;
        }

        public enum LocationE
        {
            Left = 1,
            Right = 2,
            None = int.MaxValue
        }
    }
}
