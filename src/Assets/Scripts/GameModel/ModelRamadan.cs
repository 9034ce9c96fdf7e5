/*
 * Holds a reactive flag for showing an NPC and a last-gift date stored under a fixed key in
 * ModelGame's value store. It subscribes to internet time when constructed and releases that
 * subscription on Dispose. Restart hides the NPC and resets the cached current day; Save and Load
 * move only the last-gift date.
 */
using System;
using UnityEngine;
using Evolution.Protocols;
using Yarx;
using Yarx.Collections;

namespace Assets.Plugins.GameModel
{
    class ModelRamadan : IDisposable
    {
        private const string SaveKey = "RamadanLastGiftDay";

        /// <summary>
        /// Starts false; Restart and RamadanOff push false to subscribers.
        /// </summary>
        public Yarx.Subjects.UnityBehavior<bool> IsShowNpc = new Yarx.Subjects.UnityBehavior<bool>(false);

        private DateTime _today = DateTime.MinValue;
        private DateTime _lastGiftDay = DateTime.MinValue;
        private CompositeDisposable _subscriptions;

        public ModelRamadan()
        {
            _subscriptions = new CompositeDisposable();

            _subscriptions.Add(CommandsStreams.InternetTime.Subscribe(OnInternetTime));
        }

        public void Dispose()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        public void GiveBonus(global::ServerData.Bonus bonus)
        {
        }

        public void Restart()
        {
            IsShowNpc.OnNext(false);
            _today = DateTime.MinValue;
        }

        public void Save()
        {
            ModelGame.I.Values.Set(SaveKey, _lastGiftDay);
        }

        public void Load()
        {
            // A missing key yields DateTime.MinValue, the same value the field starts with.
            _lastGiftDay = ModelGame.I.Values.GetDateTime(SaveKey, DateTime.MinValue);
        }

        private void OnInternetTime(Tuple<bool, DateTime> msg)
        {
        }

        private void RamadanOff()
        {
            IsShowNpc.OnNext(false);
        }

        private void NewRamadanDay()
        {
        }
    }
}
