/*
 * Grants a time-limited bank bonus percentage and tracks whether it is running, driven by the
 * InternetTime stream subscribed to in the constructor. Each (available, time) message either
 * turns the published state off, confirms it is on, picks a new discount from the server's bank
 * settings or drops one that no longer applies. Dropping a discount records the player's level,
 * and no new discount starts until the level rises above it. LoadFromNamedValues and
 * SaveToNamedValues persist that level, the start time and the discount itself.
 */
using Assets.Plugins.Common;
using ServerData;
using Yarx.Collections;
using Yarx.Subjects;

namespace Assets.Plugins.GameModel.Bank
{
    using System;

    using Yarx;

    using UnityEngine;

    internal class BankDiscounts : LogBase, IDisposable
    {
        private DateTime _discountStartDate = DateTime.MinValue;
        /// <summary>
        /// This is the level at which the last discount ended; TryActivateDicount needs the player
        /// level strictly above it, so with the default 1 a level 1 player gets none.
        /// </summary>
        private int _disabledLevel = 1;
        private DiscountInBank _currentDiscount;
        private Tuple<bool, DateTime> _lastInternetTime = Tuple.Create(false, DateTime.MinValue);
        const string _sep = ":";

        const string _namedValueDiscountDisabledLevel = "bankDiscountDisabledLevel";
        const string _namedValueDiscountData = "bankDiscountData";
        const string _namedValueDiscountStartDate = "bankDiscountIdStartDate";
        const string _namedValueDiscountPercent = "bankDiscountPercent";

        private CompositeDisposable _subscriptions = new CompositeDisposable();

        private readonly UnityBehavior<bool> _isDiscountActiveForExternalViewer = new UnityBehavior<bool>(false);

        public BankDiscounts()
        {
            _logPrefix = () => "BANKDISCOUNTS";
            LogAction = LogBase.BankDiscountsAspect;

            Reset();

            _subscriptions.Add(CommandsStreams.InternetTime.Subscribe(OnInternetTime));
        }

        public IUnityReadonlyBehavior<bool> IsDiscountActive { get { return _isDiscountActiveForExternalViewer; } }

        private bool IsDiscountApply
        {
            get
            {
                // True only inside [start, start + DiscountTime), measured in internet time. With
                // start 12:00 and DiscountTime 2h, it applies at 13:30 with 30 min left in
                // DiscountTimeLeft, and it stops at 14:00 or if the clock reads before 12:00.
                return _discountStartDate != DateTime.MinValue && _lastInternetTime.Item1 && _currentDiscount != null && _lastInternetTime.Item2 >= _discountStartDate && _lastInternetTime.Item2 - _discountStartDate < _currentDiscount.DiscountTime;
            }
        }

        public TimeSpan DiscountTimeLeft
        {
            get
            {
                if (IsDiscountApply)
                {
                    return _currentDiscount.DiscountTime - (_lastInternetTime.Item2 - _discountStartDate);
                }
                return TimeSpan.Zero;
            }
        }

        public int AddPercents { get { return !IsDiscountApply || _currentDiscount.BonusPercent <= 0 ? 0 : _currentDiscount.BonusPercent; } }
        /// <summary>
        /// Both tuple items carry the same bonus percent, and both are 0 when no discount applies.
        /// </summary>
        public Tuple<int, int> AddPercentsWithDiscount { get { return !IsDiscountApply || _currentDiscount.BonusPercent <= 0 ? Tuple.Create(0, 0) : Tuple.Create(_currentDiscount.BonusPercent, _currentDiscount.BonusPercent); } }

        public void Reset()
        {
            // This only clears the published flag; the held discount, start time and disabled
            // level stay as they are.
            _isDiscountActiveForExternalViewer.OnNext(false);
        }

        private void OnInternetTime(Tuple<bool, DateTime> msg)
        {
            // Messages arriving before the server bank settings exist are dropped without updating
            // _lastInternetTime.
            if (ModelGame.I == null || ModelGame.I.ServerData == null || ModelGame.I.ServerData.SettingsBank == null)
            {
                return;
            }
            var internetWasChanged = _lastInternetTime.Item1 != msg.Item1;

            if (internetWasChanged)
            {
                Log("INTERNET TIME availabality changed", _lastInternetTime.Item1, ">>", msg.Item1);
            }

            _lastInternetTime = msg;

            if (!msg.Item1)
            {
                if (_isDiscountActiveForExternalViewer.CurrentValue)
                {
                    Log("_isDiscountActiveForExternalViewer.OnNext(false)");
                    _isDiscountActiveForExternalViewer.OnNext(false);
                }
            }
            else if (IsDiscountApply)
            {
                if (!_isDiscountActiveForExternalViewer.CurrentValue)
                {
                    _isDiscountActiveForExternalViewer.OnNext(true);
                }
            }
            else if (_currentDiscount == null)
            {
                TryActivateDicount();
            }
            else if (DiscountTimeLeft <= TimeSpan.Zero)
            {
                // IsDiscountApply is already false here, so DiscountTimeLeft is zero and any held
                // discount that no longer applies, expired or with internet time before its start,
                // is disabled.
                DisableDiscount();
            }

        }

        private void TryActivateDicount()
        {
            IntEx playerLevel = ModelGame.I.Player.Level.CurrentValue;
            if (playerLevel > _disabledLevel)
            {
                var playerVip = ModelGame.I.VipLevel.CurrentValue;
                var discounts = ModelGame.I.ServerData.SettingsBank.Discounts;
                DiscountInBank discount = null;
                // An exact level match whose VipLevel is above the player's VIP wins at once;
                // otherwise the qualifying discount with the highest Level below the player's
                // wins, the earlier one on ties. Player level 7, VIP 1 with [L5 V3, L6 V2, L7 V1]
                // picks L6, since L7 needs VIP below 1.
                for (int i = 0; i < discounts.Length; i++)
                {
                    var disc = discounts[i];
                    if (playerLevel == disc.Level && playerVip < disc.VipLevel)
                    {
                        discount = disc;
                        break;
                    }
                    if (playerVip < disc.VipLevel && playerLevel > disc.Level && playerLevel > _disabledLevel)
                    {
                        if (discount != null)
                        {
                            if (discount.Level < disc.Level)
                            {
                                discount = disc;
                            }
                        }
                        else
                        {
                            discount = disc;
                        }
                    }
                }
                if (discount != null)
                {
                    _discountStartDate = _lastInternetTime.Item2;
                    _currentDiscount = discount;
                    NewsInBank.NewNewsInBank = true;
                    _isDiscountActiveForExternalViewer.OnNext(true);
                    Log("Activate discount", _discountStartDate, _currentDiscount.BonusPercent, _currentDiscount.VipLevel, _currentDiscount.Level);
                }
            }
        }

        private void DisableDiscount()
        {
            _discountStartDate = DateTime.MinValue;
            _currentDiscount = null;
            // No discount can activate again until the player's level rises above this one.
            _disabledLevel = ModelGame.I.Player.Level.CurrentValue;
            _isDiscountActiveForExternalViewer.OnNext(false);
            Log("disable discount");
        }

        internal void LoadFromNamedValues()
        {
            // IsDiscountActive is not updated here; the next InternetTime message settles it.
            _disabledLevel = ModelGame.I.Values.Get(_namedValueDiscountDisabledLevel, 1);
            _discountStartDate = ModelGame.I.Values.GetDateTime(_namedValueDiscountStartDate, DateTime.MinValue);
            var data = ModelGame.I.Values.Get(_namedValueDiscountData, string.Empty);
            // The saved form is Level:VipLevel:BonusPercent:Ticks, such as 5:2:20:36000000000 for
            // a one-hour DiscountTime. Any other part count leaves no discount, and a non-numeric
            // part makes Parse throw.
            var args = data.Split(new [] {_sep}, StringSplitOptions.RemoveEmptyEntries);
            if (args.Length == 4)
            {
                _currentDiscount = new DiscountInBank(ModelGame.I.ServerData, int.Parse(args[0]), int.Parse(args[1]), int.Parse(args[2]), new TimeSpan(long.Parse(args[3])));
            }
            else
            {
                _currentDiscount = null;
            }
        }

        internal void SaveToNamedValues()
        {
            ModelGame.I.Values.Set(_namedValueDiscountDisabledLevel, _disabledLevel);
            if (_currentDiscount == null)
            {
                ModelGame.I.Values.Set(_namedValueDiscountData, string.Empty);
            }
            else
            {
                // The field order here must match the parse in LoadFromNamedValues.
                ModelGame.I.Values.Set(_namedValueDiscountData, string.Empty + _currentDiscount.Level + _sep + _currentDiscount.VipLevel + _sep + _currentDiscount.BonusPercent + _sep + _currentDiscount.DiscountTime.Ticks);
            }
            ModelGame.I.Values.Set(_namedValueDiscountStartDate, _discountStartDate);
        }

        public void Dispose()
        {
            // This ends the InternetTime subscription, so no further messages change the discount
            // state.
            Utils.DisposeAndSetNull(ref _subscriptions);
        }
    }
}
