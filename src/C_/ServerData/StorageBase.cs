/*
 * Filters data records by content version: each record may carry minVersion and maxVersion
 * strings, which are turned into numbers and compared with the fixed ContentVersion.
 */
using System;
using System.Collections.Generic;
using System.Globalization;

namespace ServerData
{
    public class StorageBase
    {
        protected const string _minVersionText = "minVersion";
        protected const string _maxVersionText = "maxVersion";
        protected const string _idText = "id";

        internal const float ContentVersion = 10000f;

        public Func<string, string> GetTemplateFileUrl;

        internal static bool IsValidVersionFilter(Dictionary<string, object> hash)
        {
            var min = GetVersion(_minVersionText, hash, def: 0);
            // A missing or non-string bound falls back to 0 or float.MaxValue, so a record with no
            // range passes.
            var max = GetVersion(_maxVersionText, hash, def: float.MaxValue);
            if (min == 0 && max == 0) return true; // Предполагается, что мы не сможем использовать версию контента 0.X

            var retVal = (ContentVersion >= min) && (ContentVersion <= max);

            return retVal;
        }

        protected bool IsValidVersion(Dictionary<string, object> hash)
        {
            return IsValidVersionFilter(hash);
        }

        static float GetVersion(string text)
        {
            var index = text.IndexOf('.');
            var mj = text.Substring(0, index);
            var mn = text.Substring(index + 1);
            // Encodes "major.minor" as major*10000+minor, so "1.5" gives 10005 and ContentVersion
            // 10000 equals "1.0"; the text must contain a dot.
            var v = float.Parse(mj) * ContentVersion + float.Parse(mn, CultureInfo.InvariantCulture);
            return v;
        }

        static float GetVersion(string key, Dictionary<string, object> hash, float def)
        {
            if (!hash.ContainsKey(key)) return def;

            var text = hash[key] as string;
            if (text == null) return def;

            return GetVersion(text);
        }
    }
}
