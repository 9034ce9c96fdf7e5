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

        internal EncyclopediaPage(EncyclopediaPage other)
            : base(other.Id)
        {
            Storage = other.Storage;
            ImageName = other.ImageName;
        }

        internal EncyclopediaPage(int id, Storage storage, Dictionary<string, object> hash)
            : base(id)
        {
            Storage = storage;
            var getValues = new JsonUtils.GetValues(null, hash);
            getValues.Get(out ImageName, "imageName", string.Empty);
        }

        internal EncyclopediaPage(
            Storage storage,
            int id,
            string ImageName_)
            : base(id)
        {
            Storage = storage;
            ImageName = ImageName_;
        }

        public override string ToString()
        {
            return string.Format("ImageName={0}"
                , Utils.ToString(ImageName)
                );
        }
    }
}
