/*
 * Holds one tag entry from server data: its id and the ids of the tags it includes. Those ids are
 * resolved against the owning Storage's Tags only when IncludeList is enumerated, and
 * IsAllLinksValid checks that each one can be resolved there.
 */
using System;
using System.Collections.Generic;
using Assets.Plugins.Common;

namespace ServerData
{
    /// <summary>
    /// Category tag of units groups; a tag includes the tags of its include list.
    /// </summary>
    public class Tag : ServerDataEntry
    {
        internal readonly Storage Storage;
        internal readonly List<int> _IncludeList = new List<int>();

        /// <summary>
        /// Copy constructor; the new tag shares other's include-list object rather than a copy, so
        /// a change to the list shows through both tags.
        /// </summary>
        internal Tag(Tag other)
            : base(other.Id)
        {
            Storage = other.Storage;
            _IncludeList = other._IncludeList;
        }

        /// <summary>
        /// Fills the freshly created list from the hash's includeList entry.
        /// </summary>
        internal Tag(int id, Storage storage, Dictionary<string, object> hash)
            : base(id)
        {
            Storage = storage;
            var getValues = new JsonUtils.GetValues(null, hash);
            getValues.Get(_IncludeList, "includeList");
        }

        internal Tag(
            Storage storage,
            int id,
            List<int> IncludeList_)
            : base(id)
        {
            Storage = storage;
            _IncludeList = IncludeList_;
        }

        internal IEnumerable<Tag> IncludeList
        {
            get
            {
                // Runs on each enumeration, in list order; a duplicate id is looked up and yielded
                // again.
                foreach (var id in _IncludeList)
                    yield return Utils.GetFrom(this, Storage.Tags, id, "_IncludeList");
            }
        }

        public override string ToString()
        {
            return string.Format("IncludeList={0}"
                , Utils.ToString(_IncludeList)
                );
        }

        internal bool IsAllLinksValid()
        {
            // Returns false at the first id that fails the check; an empty list passes.
            foreach (var id in _IncludeList) if (!Utils.IsGetFromValid(Storage.Tags, id, "_IncludeList")) return false;
            return true;
        }
    }
}
