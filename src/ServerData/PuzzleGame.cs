/*
 * Holds one puzzle entry read from a hash: an image string, a figure count, and two integer ids
 * that point into Storage's Bonus and EncyclopediaPages tables. The ids are stored raw and looked
 * up again on every read of Drop or StoryPic. Those getters and IsAllLinksValid therefore depend
 * on the matching entries being present in Storage when they run.
 */
using System;
using System.Collections.Generic;
using Assets.Plugins.Common;

namespace ServerData
{
    /// <summary>
    /// Puzzle minigame: picture, number of figures, drop and the story page it opens.
    /// </summary>
    public class PuzzleGame : ServerDataEntry
    {
        internal readonly Storage Storage;
        internal readonly string Image;
        /// <summary>
        /// The figure count is kept inside an IntEx. It is read and written only through Val, both
        /// directly and through the FigureCount property.
        /// </summary>
        private readonly IntEx FigureCount_countable_helper__ = IntEx.Create();
        /// <summary>
        /// These are raw ids, not objects. When the hash lacks the key, the fallback 0 is stored.
        /// </summary>
        private readonly int _Drop;
        private readonly int _StoryPic;

        /// <summary>
        /// Copies field by field. The new instance gets its own IntEx but holds the same Storage
        /// reference as other.
        /// </summary>
        internal PuzzleGame(PuzzleGame other)
            : base(other.Id)
        {
            Storage = other.Storage;
            Image = other.Image;
            FigureCount_countable_helper__.Val = other.FigureCount_countable_helper__.Val;
            _Drop = other._Drop;
            _StoryPic = other._StoryPic;
        }

        internal PuzzleGame(int id, Storage storage, Dictionary<string, object> hash)
            : base(id)
        {
            Storage = storage;
            var getValues = new JsonUtils.GetValues(null, hash);
            getValues.Get(out Image, "image", string.Empty);
            FigureCount_countable_helper__.Val = JsonUtils.JsonGetInt("figureCount", hash, 0);
            getValues.Get(out _Drop, "drop", 0);
            getValues.Get(out _StoryPic, "storyPic", 0);
        }

        internal PuzzleGame(
            Storage storage,
            int id,
            string Image_,
            int FigureCount_,
            int Drop_,
            int StoryPic_)
            : base(id)
        {
            Storage = storage;
            Image = Image_;
            FigureCount = FigureCount_;
            _Drop = Drop_;
            _StoryPic = StoryPic_;
        }

        internal int FigureCount
        {
            get { return FigureCount_countable_helper__.Val; }
            private set { FigureCount_countable_helper__.Val = value; }
        }

        internal Bonus Drop
        {
            get { return Utils.GetFrom(this, Storage.Bonus, _Drop, "Drop"); }
        }

        internal EncyclopediaPage StoryPic
        {
            get { return Utils.GetFrom(this, Storage.EncyclopediaPages, _StoryPic, "StoryPic"); }
        }

        /// <summary>
        /// Prints the raw Drop and StoryPic ids, so formatting never looks anything up in Storage.
        /// </summary>
        public override string ToString()
        {
            return string.Format("Image={0}, FigureCount={1}, Drop={2}, StoryPic={3}"
                , Utils.ToString(Image)
                , Utils.ToString(FigureCount)
                , Utils.ToString(_Drop)
                , Utils.ToString(_StoryPic)
                );
        }

        /// <summary>
        /// Returns false at the first id that Utils.IsGetFromValid rejects. StoryPic is checked
        /// only after Drop passes.
        /// </summary>
        internal bool IsAllLinksValid()
        {
            if (!Utils.IsGetFromValid(Storage.Bonus, _Drop, "Drop")) return false;
            if (!Utils.IsGetFromValid(Storage.EncyclopediaPages, _StoryPic, "StoryPic")) return false;
            return true;
        }
    }
}
