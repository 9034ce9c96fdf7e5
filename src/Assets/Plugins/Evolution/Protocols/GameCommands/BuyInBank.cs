/*
 * Carries a bank purchase: the BankGood, the bought item with its count as a Tuple<Item, int>, and
 * a bonus percentage, all stored unchanged.
 */
using Evolution.GameModel;
using Evolution.Protocols.Game;
using ServerData;
using System;

namespace Evolution.Protocols.Game
{
    /// <summary>Покупка в банке</summary>
    sealed class BuyInBank : Command
    {
        /// <summary>
        /// The argument order differs from the field order: good comes second and bonusPercent
        /// third.
        /// </summary>
        public BuyInBank(BankGood what, Tuple<Item, int> good, int bonusPercent)
        {
            What = what;
            BonusPercent = bonusPercent;
            Good = good;
        }

        /// <summary>Цели покупок</summary>
        public readonly BankGood What;
        /// <summary>Бонус процентов от покупки</summary>
        public readonly int BonusPercent;
        /// <summary>Покупаемый предмет</summary>
        public readonly Tuple<Item, int> Good;
    }
}
