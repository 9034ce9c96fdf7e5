/*
 * Holds one integer resource value and lets subscribers observe it. Every write refreshes this
 * resource's row in the shared ResChan table, holding the value and the warehouse capacity, and
 * republishes that table; only a real change also publishes the type with its old and new values
 * on LastChangedResource. Subscribe replays the current value at once, refuses the same delegate
 * twice and returns a handle that detaches it.
 */
using UnityEngine;
using System;
using Yarx.Subjects;
using Evolution.Client;
using Yarx;
using ServerData;
using System.Net.Security;
using Yarx.Collections;

namespace Assets.Plugins.GameModel
{
    public class CountableBehavior: IUnityReadonlyBehavior<int>
    {
        /// <summary>
        /// The one-element tuple serves as this resource's key in the shared ResChan table.
        /// </summary>
        private Tuple<Item.TypeE> _key;
        private event Action<int> Handler;

        private Common.IntEx _currentValue = Common.IntEx.Create();

        public CountableBehavior(int @default, Item.TypeE type)
        {
            _currentValue = Common.IntEx.Create();
            _key = new Tuple<Item.TypeE>(type);
        }

        public int CurrentValue
        {
            get { return _currentValue.Val; }
            // The table is refreshed on every write, even when the value stays the same.
            private set
            {
                var oldValue = _currentValue.Val;
                _currentValue.Val = value;
                if (oldValue != value)
                {
                    CommandsStreams.LastChangedResource.OnNext(Tuple.Create(this._key.Item1, oldValue, value));
                }
                UpdateMax();
            }
        }

        public void UpdateMax()
        {
            var table = CommandsStreams.ResChan.CurrentValue;
            var max = ModelGame.I.Warehouse == null ? -666 /*enshure not equal default*/ : ModelGame.I.Warehouse.GetMaxCapacityForResource(this._key.Item1); ;
            // Mutates the current table in place and then pushes it through OnNext so listeners
            // see the update.
            table[_key] = Tuple.Create(this._currentValue.Val, max);
            CommandsStreams.ResChan.OnNext(table);
        }

        /// <summary>
        /// Stores the value first, so handlers and the table already agree on it when the handlers
        /// run.
        /// </summary>
        public void OnNext(int value)
        {
            CurrentValue = value;
            if (Handler != null)
            {
                Handler(value);
            }
        }

        /// <summary>
        /// Delegate equality means the same method on the same target, so subscribing that pair
        /// again throws ArgumentException. The table is refreshed and the action called with the
        /// current value before it is attached.
        /// </summary>
        public IDisposable Subscribe(Action<int> action)
        {
            if (Handler != null && Array.Find(Handler.GetInvocationList(), d => d.Equals(action)) != null)
               throw new ArgumentException("action added twice");

            var triple = CommandsStreams.ResChan.CurrentValue; 
            UpdateMax();

            action(_currentValue.Val);
            Handler += action;
            return new AnonymousDisposable(() => Handler -= action);
        }

        /// <summary>
        /// Detaches every handler at once; handles returned by Subscribe then have nothing left to
        /// remove.
        /// </summary>
        public void Dispose()
        {
            Handler = null;
        }
    }
}
