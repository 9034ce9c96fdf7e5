/*
 * Holds one question a player can ask an NPC, built by copy, from a JSON hash with defaults, or
 * from explicit values. The answering dialog is kept as an id into Storage.Dialogs and resolved by
 * the Dialog property.
 */
using System;
using System.Collections.Generic;
using Assets.Plugins.Common;

namespace ServerData
{
    /// <summary>
    /// Question to an NPC and the dialog that answers it.
    /// </summary>
    public class DialogQuestion
    {
        internal readonly Storage Storage;
        internal readonly string Phrase;
        private readonly int _Dialog;

        internal DialogQuestion(DialogQuestion other)
        {
            Storage = other.Storage;
            Phrase = other.Phrase;
            _Dialog = other._Dialog;
        }

        internal DialogQuestion(Storage storage, Dictionary<string, object> hash)
        {
            Storage = storage;
            var getValues = new JsonUtils.GetValues(null, hash);
            getValues.Get(out Phrase, "phrase", string.Empty);
            // A missing "dialog" key leaves the id at 0, and IsAllLinksValid still checks it
            // against Storage.Dialogs.
            getValues.Get(out _Dialog, "dialog", 0);
        }

        internal DialogQuestion(
            Storage storage,
            string Phrase_,
            int Dialog_)
        {
            Storage = storage;
            Phrase = Phrase_;
            _Dialog = Dialog_;
        }

        internal Dialog Dialog
        {
            get { return Utils.GetFrom(Storage.Dialogs, _Dialog, "Dialog"); }
        }

        public override string ToString()
        {
            // Prints the raw dialog id, not the resolved Dialog.
            return string.Format("Phrase={0}, Dialog={1}"
                , Utils.ToString(Phrase)
                , Utils.ToString(_Dialog)
                );
        }

        internal bool IsAllLinksValid()
        {
            // Returns false as soon as the dialog id fails Utils.IsGetFromValid.
            if (!Utils.IsGetFromValid(Storage.Dialogs, _Dialog, "Dialog")) return false;
            return true;
        }
    }
}
