/*
 * Describes where an NPC appears: a swf name and a zone as text, plus three ids that point into
 * Storage.Dialogs, Storage.Players and Storage.Npcs. The ids are read from the hash, with 0 when a
 * key is missing. They are resolved only when the Dialog, Npc and Player properties are read, so
 * IsAllLinksValid is the way to check all three before use. It does not derive from
 * ServerDataEntry and carries no id of its own.
 */
using System;
using System.Collections.Generic;
using Assets.Plugins.Common;
using UnityEngine;

namespace ServerData
{
    /// <summary>
    /// NPC location.
    /// </summary>
    public class NpcLoc
    {
        internal readonly Storage Storage;
        internal readonly string SwfName;
        internal readonly string Zone;
        private readonly int _Dialog;
        private readonly int _Npc;
        private readonly int _Player;

        internal NpcLoc(NpcLoc other)
        {
            // The copy takes the same Storage reference and the same ids, so both copies resolve
            // to the same linked objects.
            Storage = other.Storage;
            SwfName = other.SwfName;
            Zone = other.Zone;
            this._Dialog = other._Dialog;
            this._Player = other._Player;
            this._Npc = other._Npc;
        }

        internal NpcLoc(Storage storage, Dictionary<string, object> hash)
        {
            Storage = storage;
            var tmp = new JsonUtils.GetValues(null, hash);
            tmp.Get(out SwfName, "swfName", string.Empty);
            tmp.Get(out Zone, "zone", string.Empty);

            tmp.Get(out _Dialog, "dialog", 0);

            tmp.Get(out _Player, "player", 0);

            tmp.Get(out _Npc, "npc", 0);
        }

        internal NpcLoc(
            Storage storage,
            string SwfName_,
            string Zone_,
            int Dialog_,
            int Player_,
            int Npc_)
        {
            Storage = storage;
            SwfName = SwfName_;
            Zone = Zone_;
            this._Dialog = Dialog_;
            this._Player = Player_;
            this._Npc = Npc_;
        }

        internal Dialog Dialog
        {
            get { return Utils.GetFrom(Storage.Dialogs, _Dialog, "Dialog"); }
        }

        internal Npc Npc
        {
            get { return Utils.GetFrom(Storage.Npcs, _Npc, "Npc"); }
        }

        internal Player Player
        {
            get { return Utils.GetFrom(Storage.Players, _Player, "Player"); }
        }

        public override string ToString()
        {
            // Shows only the raw ids, so formatting never reads from storage.
            return string.Format("SwfName={0}, Zone={1}, Dialog={2}, Player={3}, Npc={4}", Utils.ToString(SwfName), Utils.ToString(Zone), Utils.ToString(_Dialog), Utils.ToString(_Player), Utils.ToString(_Npc));
        }

        /// <summary>
        /// Convert all ids to pointers in a fields of an object.
        /// </summary>
        /// <returns>True - all ok. False - some error was occurred. <see cref="StorageBase.ProcessErrors(RestrictedStack{ServerException})"/><see cref="ServerDataException"/></returns>
        internal bool IsAllLinksValid()
        {
            // The checks run in the order dialog, player, npc and stop at the first failure.
            if (!(Utils.IsGetFromValid(Storage.Dialogs, _Dialog, "Dialog"))) return false;
            if (!(Utils.IsGetFromValid(Storage.Players, _Player, "Player"))) return false;
            if (!(Utils.IsGetFromValid(Storage.Npcs, _Npc, "Npc"))) return false;

            return true;
        }
    }
}
