/*
 * Parses space-separated key and value lines from UnityApi.GetIniFileText into a dictionary held
 * by a lazily created single instance. The constructor runs Reload once, later Reload calls
 * rebuild the contents, and GetValue reads whatever the last load left.
 */
using System;
using System.Collections.Generic;
using System.IO;

namespace Assets.Plugins.Common
{
    internal class XCodeIniFile
    {
        #region /============<> SINGLETON <>=============/
        internal static readonly string KeyTimeBack     = "TIME_BACK";
        internal static readonly string KeyUseTest      = "USE_TEST";
        internal static readonly string KeyLoadSave     = "LOAD_SAVE";
        internal static readonly string KeyProfileFights= "PROFILE_FIGHTS";
        internal static readonly string KeyNoOverlord   = "NO_OVERLORD";

        private static XCodeIniFile _i;

        public static XCodeIniFile I
        {
            get
            {
                if (_i == null)
                    _i = new XCodeIniFile();

                return _i;
            }
        }
        #endregion
        #region /====================<> VARS <>========================/

        private Dictionary<string, string> _dict = new Dictionary<string, string>();

        #endregion
        #region /============<> CONSTRUCTOR <>=============/

        private XCodeIniFile()
        {
            Reload();
        }

        #endregion
        #region /============<> PUBLIC METHODS <>=============/

        public void Reload()
        {
            _dict.Clear();

            try
            {
                var charSep = new[] { ' ' };
                var text = UnityApi.GetIniFileText();

                var sr = new StringReader(text);

                while (true)
                {
                    var line = sr.ReadLine();
                    if (line == null)
                        break;

                    // For example, "TIME_BACK  30 x" yields TIME_BACK mapped to 30, and tokens
                    // past the second are dropped. A lone token maps to an empty string, and a
                    // blank line is skipped.
                    var arr = line.Split(charSep, StringSplitOptions.RemoveEmptyEntries);

                    if (arr.Length == 1)
                        _dict.Add(arr[0], string.Empty);
                    else if (arr.Length > 1)
                        _dict.Add(arr[0], arr[1]);
                }

                foreach (var kv in _dict)
                    Utils.LogWarning("INI FILE", kv.Key, kv.Value);
            }
            catch (Exception)
            {
                // A repeated key makes Add throw, so the whole load is discarded and every lookup
                // returns its default.
                _dict.Clear();
            }
        }

        /// <summary>
        /// A key with no value returns string.Empty, not defaultValue.
        /// </summary>
        public string GetValue(string keyName, string defaultValue = null)
        {
            if (_dict.ContainsKey(keyName))
                return _dict[keyName];

            return defaultValue;
        }

        #endregion

    }
}
