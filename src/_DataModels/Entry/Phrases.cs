/*
 * Holds one fixed text phrase: a code and two text variants, one of them for Android. All three
 * are read from a hash, with empty strings for missing keys. It links to no other records, so it
 * needs no link check and no deferred lookup. Storage is kept but never read here.
 */
using System.Collections.Generic;
using Assets.Plugins.Common;
using UnityEngine;

namespace ServerData
{
    /// <summary>
    /// Fixed phrases.
    /// </summary>
    public class Phrases : ServerDataEntry
    {
        internal readonly string Code;
        internal readonly Storage Storage;
        internal readonly string Text;
        internal readonly string TextAndroid;

        internal Phrases(Phrases other)
            : base(other.Id)
        {
            // Strings are immutable, so sharing them between copies has no side effects.
            Storage = other.Storage;
            Code = other.Code;
            Text = other.Text;
            TextAndroid = other.TextAndroid;
        }

        internal Phrases(int id, Storage storage, Dictionary<string, object> hash)
            : base(id)
        {
            Storage = storage;
            var tmp = new JsonUtils.GetValues(null, hash);
            tmp.Get(out Code, "code", string.Empty);
            tmp.Get(out Text, "text", string.Empty);
            tmp.Get(out TextAndroid, "textAndroid", string.Empty);
        }

        internal Phrases(
            Storage storage,
            int id,
            string Code_,
            string Text_,
            string TextAndroid_) : base(id)
        {
            Storage = storage;
            Code = Code_;
            Text = Text_;
            TextAndroid = TextAndroid_;
        }

        public override string ToString()
        {
            return string.Format("Code={0}, Text={1}, TextAndroid={2}", Utils.ToString(Code), Utils.ToString(Text), Utils.ToString(TextAndroid));
        }
    }
}
