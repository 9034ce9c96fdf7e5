/*
 * Describes an announcement banner that is built from a JSON dictionary, from explicit values, or
 * as a copy of another banner. The string fields and the flag are readonly, while Prob, MinLevel
 * and MaxLevel live in IntEx holders behind private setters. PictureUrl joins the admin base
 * address from ModelGame.Pathes with the picture path. ToString lists every field except Id and
 * Storage.
 */
using System.Collections.Generic;
using UnityEngine;

namespace ServerData
{
    /// <summary>
    /// Класс, описывающий анонсирующий баннер и его свойства.
    /// </summary>
    public class Banner : ServerDataEntry
    {
        /// <summary>
        /// Конструктор "наследования".
        /// </summary>
        /// <param name="other"></param>
        internal Banner(Banner other)
            : base(other.Id)
        {
            // The copy shares the same Storage reference. It writes the other banner's holder
            // values into its own holders, so each copy keeps separate IntEx instances and a later
            // change to one does not reach the other.
            this.Storage = other.Storage;
            this.Picture = other.Picture;
            this.Language = other.Language;
            this.Image = other.Image;
            this.Url = other.Url;
            this.UrlAndroid = other.UrlAndroid;
            this.Prob_countable_helper__.Val = other.Prob_countable_helper__.Val;
            this.MinLevel_countable_helper__.Val = other.MinLevel_countable_helper__.Val;
            this.MaxLevel_countable_helper__.Val = other.MaxLevel_countable_helper__.Val;
            this.DontShowOurGames = other.DontShowOurGames;
        }

        /// <summary>
        /// Основной конструктор.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="storage"></param>
        /// <param name="hash"></param>
        internal Banner(int id, Storage storage, Dictionary<string, object> hash)
            : base(id)
        {
            this.Storage = storage;

            // Missing keys fall back to empty strings, zero for the three integers and false for
            // the flag.
            var getValues = new JsonUtils.GetValues(null, hash);

            getValues.Get(out Picture, "picture", string.Empty);
            getValues.Get(out Language, "language", string.Empty);
            getValues.Get(out Image, "image", string.Empty);
            getValues.Get(out Url, "url", string.Empty);
            getValues.Get(out UrlAndroid, "urlAndroid", string.Empty);
            // The integers go through JsonGetInt with an explicit default of 0 and are stored via
            // the private setters.
            Prob = JsonUtils.JsonGetInt("prob", hash, 0);
            MinLevel = JsonUtils.JsonGetInt("minLevel", hash, 0);
            MaxLevel = JsonUtils.JsonGetInt("maxLevel", hash, 0);
            getValues.Get(out DontShowOurGames, "dontShowOurGames", false);
        }

        /// <summary>
        /// Конструктор, создающий динамический объект.
        /// </summary>
        /// <param name="id"></param>
        /// <param name="storage"></param>
        internal Banner(Storage storage, int id
            , string Picture_
            , string Language_
            , string Image_
            , string Url_
            , string UrlAndroid_
            , int Prob_
            , int MinLevel_
            , int MaxLevel_
            , bool DontShowOurGames_)
            : base(id)
        {
            this.Storage = storage;
            this.Picture = Picture_;
            this.Language = Language_;
            this.Image = Image_;
            this.Url = Url_;
            this.UrlAndroid = UrlAndroid_;
            // These three assignments go through the private setters into the IntEx holders; the
            // remaining fields are assigned directly.
            this.Prob = Prob_;
            this.MinLevel = MinLevel_;
            this.MaxLevel = MaxLevel_;
            this.DontShowOurGames = DontShowOurGames_;
        }

        /// <summary>
        /// Полноценный URL к изображению баннера.
        /// </summary>
        public string PictureUrl { get { return ModelGame.Pathes.AdminUrl + Picture; } }

        /// <summary>
        /// Always returns UrlAndroid; the Url field is not read here.
        /// </summary>
        public string GotoUrl { get { return UrlAndroid; } }

        /// <summary>
        /// Each level bound is 0 when absent from the data and is read back through its IntEx
        /// holder.
        /// </summary>
        internal int MaxLevel { get { return this.MaxLevel_countable_helper__.Val; } private set { this.MaxLevel_countable_helper__.Val = value; } }
        internal int MinLevel { get { return this.MinLevel_countable_helper__.Val; } private set { this.MinLevel_countable_helper__.Val = value; } }
        internal int Prob { get { return this.Prob_countable_helper__.Val; } private set { this.Prob_countable_helper__.Val = value; } }
        internal readonly bool DontShowOurGames;
        internal readonly string Image;
        internal readonly string Language;
        internal readonly string Picture;
        internal readonly Storage Storage;
        internal readonly string Url;
        internal readonly string UrlAndroid;
        readonly Assets.Plugins.Common.IntEx MaxLevel_countable_helper__ = Assets.Plugins.Common.IntEx.Create();
        readonly Assets.Plugins.Common.IntEx MinLevel_countable_helper__ = Assets.Plugins.Common.IntEx.Create();
        readonly Assets.Plugins.Common.IntEx Prob_countable_helper__ = Assets.Plugins.Common.IntEx.Create();

        public override string ToString()
        {
            // Id and Storage are left out of the text.
            return string.Format("Picture={0}, Language={1}, Image={2}, Url={3}, UrlAndroid={4}, Prob={5}, MinLevel={6}, MaxLevel={7}, DontShowOurGames={8}"
                , Utils.ToString(this.Picture)
                , Utils.ToString(this.Language)
                , Utils.ToString(this.Image)
                , Utils.ToString(this.Url)
                , Utils.ToString(this.UrlAndroid)
                , Utils.ToString(this.Prob)
                , Utils.ToString(this.MinLevel)
                , Utils.ToString(this.MaxLevel)
                , Utils.ToString(this.DontShowOurGames)
                );
        }
    }
}
