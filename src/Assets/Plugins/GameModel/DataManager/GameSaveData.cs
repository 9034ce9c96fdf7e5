using System;
using System.Collections.Generic;
using Assets.Plugins.Common;

namespace Assets.Plugins.GameModel
{
    /// <summary>
    /// One saved game as the device, the cloud and iCloud hand it over: the save's JSON text, the bytes it
    /// came from, its crypted form, and what the cloud windows show of it (commander name, level, date).
    /// </summary>
    public class GameSaveData
    {
        /// <summary>Key of the cloud record the save came from.</summary>
        public string CloudKey;

        public string Text { get; private set; }

        /// <summary>The save bytes (device save format) the text was read from; null for a new save.</summary>
        public byte[] TextBytes { get; private set; }

        public byte[] CryptedBytes { get; private set; }

        public string Name { get; private set; }

        public int Level { get; private set; }

        public DateTime CreateDate { get; private set; }

        public void SetText(string text, byte[] textBytes)
        {
            Text = text;
            TextBytes = textBytes;
        }

        public void SetCryptedBytes(byte[] bytes)
        {
            CryptedBytes = bytes;
        }

        /// <summary>The text in the save's crypted form (the byte noise of the device save).</summary>
        public void Crypt()
        {
            var bytes = Text.GetBytes();
            bytes.Apply();
            CryptedBytes = bytes;
        }

        /// <summary>The text back from the crypted bytes.</summary>
        public void Encrypt()
        {
            var bytes = (byte[])CryptedBytes.Clone();
            bytes.UnApply();
            SetText(bytes.GetString(), CryptedBytes);
        }

        public Dictionary<string, object> JsonDict
        {
            get { return (Dictionary<string, object>)MiniJSON.Json.Deserialize(Text); }
        }

        /// <summary>Reads the commander name, level and save date out of the save (game.player, game.date).</summary>
        public void FillBaseData()
        {
            var game = JsonUtils.JsonTryGet<Dictionary<string, object>>("game", JsonDict, null);
            if (game == null)
                return;
            DateTime date;
            if (DateTime.TryParse(JsonUtils.JsonGetString("date", game, string.Empty), out date))
                CreateDate = date;
            var player = JsonUtils.JsonTryGet<Dictionary<string, object>>("player", game, null);
            if (player != null)
            {
                Level = JsonUtils.JsonGetInt("level", player, 0);
                Name = JsonUtils.JsonGetString("userName", player, string.Empty);
            }
        }
    }
}
