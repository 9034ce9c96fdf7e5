/*
 * Holds one NPC record parsed from a JSON-like hash: display strings and flags, a list of
 * questions, and two dialog ids that stay as ints until they are read. The GrenadeDialog and
 * MedpackDialog properties resolve those ids against the shared Storage.Dialogs on every access,
 * so that storage must be filled before they are read. IsAllLinksValid lets a loader confirm that
 * both ids resolve before use.
 */
using System;
using System.Collections.Generic;
using Assets.Plugins.Common;
using UnityEngine;

namespace ServerData
{
    /// <summary>
    /// NPC, persons, mbos using in dialogs.
    /// </summary>
    public class Npc : ServerDataEntry
    {
        internal readonly string Image;
        internal readonly bool IsEvil;
        internal readonly bool IsPlayer;
        internal readonly string Rank;
        internal readonly Storage Storage;
        internal readonly string Title;
        private readonly int _GrenadeDialog;
        private readonly int _MedpackDialog;
        /// <summary>
        /// Unlike the other fields this one is not readonly, but only the constructors assign it
        /// here. Questions hands out this same array instance, not a copy.
        /// </summary>
        private DialogQuestion[] _Questions;

        internal Npc(Npc other)
            : base(other.Id)
        {
            Storage = other.Storage;
            Title = other.Title;
            Image = other.Image;
            Rank = other.Rank;
            IsEvil = other.IsEvil;
            IsPlayer = other.IsPlayer;
            // The copy shares the source's question array instead of cloning it, so changes to its
            // elements show in both NPCs.
            _Questions = other._Questions;
            _GrenadeDialog = other._GrenadeDialog;
            _MedpackDialog = other._MedpackDialog;
        }

        internal Npc(int id, Storage storage, Dictionary<string, object> hash)
            : base(id)
        {
            Storage = storage;
            var tmp = new JsonUtils.GetValues(null, hash);
            tmp.Get(out Title, "title", string.Empty);
            tmp.Get(out Image, "image", string.Empty);
            tmp.Get(out Rank, "rank", string.Empty);
            tmp.Get(out IsEvil, "isEvil", false);
            tmp.Get(out IsPlayer, "isPlayer", false);

            // The raw question hashes are filtered with StorageBase.IsValidVersionFilter, and each
            // one that remains becomes a DialogQuestion bound to the same storage as this NPC.
            this._Questions = tmp.GetArray<DialogQuestion, Dictionary<string, object>>("questions", new System.Predicate<Dictionary<string, object>>(StorageBase.IsValidVersionFilter), (Dictionary<string, object> objHash) =>
            {
                return new DialogQuestion(storage, objHash);
            });

            // The dialog links are kept as ids, with 0 when the key is missing. The lookup is left
            // to the properties below.
            tmp.Get(out _GrenadeDialog, "grenadeDialog", 0);
            tmp.Get(out _MedpackDialog, "medpackDialog", 0);
        }

        internal Npc(
            Storage storage,
            int id,
            string Title_,
            string Image_,
            string Rank_,
            bool IsEvil_,
            bool IsPlayer_,
            DialogQuestion[] Questions_,
            int GrenadeDialog_,
            int MedpackDialog_) : base(id)
        {
            Storage = storage;
            Title = Title_;
            Image = Image_;
            Rank = Rank_;
            IsEvil = IsEvil_;
            IsPlayer = IsPlayer_;
            _Questions = Questions_;
            _GrenadeDialog = GrenadeDialog_;
            _MedpackDialog = MedpackDialog_;
        }

        internal Dialog GrenadeDialog
        {
            // The dialog is looked up anew on each read, so the result follows whatever
            // Storage.Dialogs holds at that moment.
            get { return Utils.GetFrom(this, Storage.Dialogs, _GrenadeDialog, "GrenadeDialog"); }
        }

        internal Dialog MedpackDialog
        {
            get { return Utils.GetFrom(this, Storage.Dialogs, _MedpackDialog, "MedpackDialog"); }
        }

        internal DialogQuestion[] Questions
        {
            get { return _Questions; }
        }

        public override string ToString()
        {
            // Prints the raw dialog ids rather than resolved dialogs, so formatting never reads
            // from storage.
            return string.Format("Title={0}, Image={1}, Rank={2}, IsEvil={3}, IsPlayer={4}, Questions={5}, GrenadeDialog={6}, MedpackDialog={7}", Utils.ToString(Title), Utils.ToString(Image), Utils.ToString(Rank), Utils.ToString(IsEvil), Utils.ToString(IsPlayer), Utils.ToString(_Questions), Utils.ToString(_GrenadeDialog), Utils.ToString(_MedpackDialog));
        }

        /// <summary>
        /// Convert all ids to pointers in a fields of an object.
        /// </summary>
        /// <returns>True - all ok. False - some error was occurred. <see cref="StorageBase.ProcessErrors(RestrictedStack{ServerException})"/><see cref="ServerDataException"/></returns>
        internal bool IsAllLinksValid()
        {
            // Returns false at the first link that does not resolve, so MedpackDialog is not
            // checked when GrenadeDialog fails.
            if (!(Utils.IsGetFromValid(Storage.Dialogs, _GrenadeDialog, "GrenadeDialog"))) return false;
            if (!(Utils.IsGetFromValid(Storage.Dialogs, _MedpackDialog, "MedpackDialog"))) return false;

            return true;
        }
    }
}
