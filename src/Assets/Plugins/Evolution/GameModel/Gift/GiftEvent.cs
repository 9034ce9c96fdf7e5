using Evolution.Protocols;
using System;

namespace Assets.Plugins.Evolution.Protocols
{
    /// <summary> Сообщает о действии с подарком.
    /// </summary>
    internal sealed class GiftEvent : Command
    {
        public enum ActionE
        {
            TakeGift, //Получение подарка
        }

        public enum ActionResultE
        {
            Fail, // неудача
            Success, // удача
        }

        internal GiftEvent(FacebookGifts.IncomeGiftData gift, ActionE action, ActionResultE actionResult)
        {
            Gift = gift;
            Action = action;
            ActionResult = actionResult;
        }

        /// <summary>
        /// Подарок к которому относится ответ сервера
        /// </summary>
        internal readonly FacebookGifts.IncomeGiftData Gift;

        /// <summary>
        /// Действие с подарком
        /// </summary>
        internal readonly ActionE Action;

        /// <summary>
        /// Результат выполнения
        /// </summary>
        internal readonly ActionResultE ActionResult;
    }
}
