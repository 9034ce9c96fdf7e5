/*
 * Holds one page of the story book as a ServerDataEntry keyed by id: an image name, its text and
 * whether it belongs to the story. It is built by copying another page with the same id, by
 * reading a JSON hash, or from explicit values, and it resolves nothing through its Storage.
 */
using System;
using System.Collections.Generic;
using Assets.Plugins.Common;

namespace ServerData
{
    /// <summary>
    /// Page of the story book (encyclopedia).
    /// </summary>
    public class EncyclopediaPage : ServerDataEntry
    {
        internal readonly Storage Storage;
        internal readonly string ImageName;
        internal readonly string Text;
        internal readonly bool StoryPart;

        internal EncyclopediaPage(EncyclopediaPage other)
            : base(other.Id)
        {
            Storage = other.Storage;
            ImageName = other.ImageName;
            Text = other.Text;
            StoryPart = other.StoryPart;
        }

        internal EncyclopediaPage(int id, Storage storage, Dictionary<string, object> hash)
            : base(id)
        {
            Storage = storage;
            var getValues = new JsonUtils.GetValues(null, hash);
            // Absent keys give an empty image name and text, and false for StoryPart.
            getValues.Get(out ImageName, "imageName", string.Empty);
            getValues.Get(out Text, "text", string.Empty);
            getValues.Get(out StoryPart, "storyPart", false);
        }

        internal EncyclopediaPage(
            Storage storage,
            int id,
            string ImageName_,
            string Text_,
            bool StoryPart_)
            : base(id)
        {
            Storage = storage;
            ImageName = ImageName_;
            Text = Text_;
            StoryPart = StoryPart_;
        }

        public override string ToString()
        {
            // Includes the whole page text in the output.
            return string.Format("ImageName={0}, Text={1}, StoryPart={2}"
                , Utils.ToString(ImageName)
                , Utils.ToString(Text)
                , Utils.ToString(StoryPart)
                );
        }
    }
}
