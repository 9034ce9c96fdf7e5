/*
 * Ties a named zone to a puzzle game by id. Both are read from a hash, with an empty zone name and
 * id 0 as defaults. The PuzzleGame property looks the id up in Storage.PuzzleGames on each read,
 * and IsAllLinksValid lets a loader check that lookup before the point is used.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Assets.Plugins.Common;

namespace ServerData
{
    /// <summary>
    /// Windows with puzzles.
    /// </summary>
    public class PuzzlePoint
    {
        internal readonly Storage Storage;
        internal readonly string ZoneName;
        private readonly int _PuzzleGame;

        internal PuzzlePoint(PuzzlePoint other)
        {
            Storage = other.Storage;
            ZoneName = other.ZoneName;
            this._PuzzleGame = other._PuzzleGame;
        }

        internal PuzzlePoint(Storage storage, Dictionary<string, object> hash)
        {
            Storage = storage;
            var tmp = new JsonUtils.GetValues(null, hash);
            tmp.Get(out ZoneName, "zoneName", string.Empty);

            tmp.Get(out _PuzzleGame, "puzzleGame", 0);
        }

        internal PuzzlePoint(
            Storage storage,
            string ZoneName_,
            int PuzzleGame_)
        {
            Storage = storage;
            ZoneName = ZoneName_;
            this._PuzzleGame = PuzzleGame_;
        }

        internal PuzzleGame PuzzleGame
        {
            // Nothing is cached, so the game returned follows the current contents of
            // Storage.PuzzleGames.
            get { return Utils.GetFrom(Storage.PuzzleGames, _PuzzleGame, "PuzzleGame"); }
        }

        public override string ToString()
        {
            // Prints the puzzle game id rather than the resolved game, so no storage lookup
            // happens.
            return string.Format("ZoneName={0}, PuzzleGame={1}", Utils.ToString(ZoneName), Utils.ToString(_PuzzleGame));
        }

        /// <summary>
        /// Convert all ids to pointers in a fields of an object.
        /// </summary>
        /// <returns>True - all ok. False - some error was occurred. <see cref="StorageBase.ProcessErrors(RestrictedStack{ServerException})"/><see cref="ServerDataException"/></returns>
        internal bool IsAllLinksValid()
        {
            // This is the only link the type has, so its result decides the whole check.
            if (!(Utils.IsGetFromValid(Storage.PuzzleGames, _PuzzleGame, "PuzzleGame"))) return false;

            return true;
        }
    }
}
