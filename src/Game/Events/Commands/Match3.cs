/*
 * Two commands carry match-3 results. Match3Result copies the given dictionaries into its own, so
 * later changes to the caller's dictionaries do not reach it. Match3SecondResult keeps the very
 * list it receives.
 */
using Evolution.Protocols;
using Evolution.Protocols.Game;
using System.Collections.Generic;
using System;

namespace Evolution.Protocols.Game
{
    sealed class Match3Result : Command
    {
        /// <summary>
        /// Result keys are one-element tuples of an item type, while Pickups keys pair a type with
        /// an int.
        /// </summary>
        public readonly Dictionary<Tuple<ServerData.Item.TypeE>, int> Result = new Dictionary<Tuple<ServerData.Item.TypeE>, int>();
        public readonly Dictionary<Tuple<ServerData.Item.TypeE, int>, int> Pickups = new Dictionary<Tuple<ServerData.Item.TypeE, int>, int>();
        public Match3Result(Dictionary<Tuple<ServerData.Item.TypeE>, int> result, Dictionary<Tuple<ServerData.Item.TypeE, int>, int> pickups)
        {
            // Passing null for either argument throws as soon as the foreach starts.
            foreach( var d in result)
                Result.Add(d.Key, d.Value);
            foreach (var d in pickups)
                Pickups.Add(d.Key, d.Value);
        }
    }

    sealed class Match3SecondResult : Command
    {
        public readonly List<ServerData.Item> Items;
        public readonly int Count;
        public readonly ServerData.Item.TypeE CountItemType;

        public Match3SecondResult(List<ServerData.Item> items, ServerData.Item.TypeE countItemType, int count)
        {
            Items = items;
            CountItemType = countItemType;
            Count = count;
        }
    }
}
