using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using System;
using ServerData;

namespace Evolution.Protocols
{
    /// <summary> Нехватка ресурсов.
    /// </summary>
    sealed class NotEnoughResource : Command
    {
        public readonly List<Tuple<Item.TypeE, int>> Shortage;

        public readonly string Reason = string.Empty;

        public readonly Transform Button;

        public NotEnoughResource(IEnumerable<Tuple<Item.TypeE, int>> shortage, string reason, Transform button)
        {
            this.Shortage = shortage.ToList();
            this.Reason = reason;
            Button = button;
        }

        public NotEnoughResource(IEnumerable<Tuple<Item, int>> shortage, string reason, Transform button)
        {
            Shortage = (from ii in shortage select new Tuple<Item.TypeE, int>(ii.Item1.Type, ii.Item2)).ToList();
            Reason = reason;
            Button = button;
        }
    }

    sealed class NotEnoughtMoney : Command
    { }

    // сообщения о неудачной или удачной операции с ресурсами

    sealed class OperationFailed<T> : Command where T : Command
    {
        internal readonly T Original;

        internal readonly string Reason;

        internal OperationFailed(T original, string reason)
        {
            Original = original;
            Reason = reason;
        }
    }

    /// <summary>
    /// Ведет исходное сообщение
    /// </summary>
    /// <typeparam name="T"></typeparam>
    sealed class OperationSuccessfully<T> : Command where T : Command
    {
        internal readonly T Original;

        internal OperationSuccessfully(T original)
        {
            Original = original;
        }
    }
}


namespace Evolution.Protocols.PVP
{
    /// <summary>
    /// Ответ от PVP
    /// </summary>
    public sealed class ModelPVPResponse : Command
    {
        public enum EventTypeE
        {
            /// <summary>
            /// Исследование в арене.
            /// </summary>
            ExploreOpponents,

            /// <summary>
            /// Ответ от PVP с данными о локации реванша - захват
            /// </summary>
            RevengeRequest,
            /// <summary>
            /// Ответ на запрос реванша
            /// </summary>
            RevengeResponse,

            /// <summary>
            /// Запрос на получение список противников
            /// </summary>
            OpponentsRequest,

            /// <summary>
            /// Ответ на запрос на получение списка противников
            /// </summary>
            OpponentsResponse,

            /// <summary>
            /// Запрос на атаку выбранного противника
            /// </summary>
            AttackOpponentRequest,
            /// <summary>
            /// Ответ на запрос атаки
            /// </summary>
            AttackOpponentResponse,

            /// <summary>
            /// Запрос на получение списка пользователей соотв. рейтингу
            /// </summary>
            RaitingRequest,
            /// <summary>
            /// Ответ на запрос на получение списка пользователей соотв. рейтингу
            /// </summary>
            RaitingResponse,

            /// <summary>
            /// Запрос информации о пользователе
            /// </summary>
            UserDataRequest,
            /// <summary>
            /// Ответ на запрос информации о пользователе
            /// </summary>
            UserDataResponse,

            /// <summary>
            /// Изменилось состояние соединения с сервером аккаунтов.
            /// </summary>
            ConnectionChanged,

            PlayerProxyPost,

            /// <summary>
            /// Запрос информации о друзьях
            /// </summary>
            FriendDataRequest,
            /// <summary>
            /// Ответ на запрос друзей
            /// </summary>
            FriendDataResponse,

            ReplaceValidated,
        }

        /// <summary>
        /// Значения пользователя, передаваемые между запросами
        /// </summary>
        public object UserCallbackData;

        public ModelPVPResponse(Client.ModelPVP pvp, EventTypeE eventType, bool success = true, Client.PlayerProxy.UserData userData = null, int userId = 0, string userCountry="")
        {
            PVP = pvp;
            EventType = eventType;
            Success = success;
            UserData = userData;
            UserId = userId;
            UserCountry = userCountry;
        }

        /// <summary>
        /// Модель, вызвавшая событие.
        /// </summary>
        public Client.ModelPVP PVP { get; private set; }

        /// <summary>
        /// Тип события.
        /// </summary>
        public ModelPVPResponse.EventTypeE EventType { get; private set; }

        /// <summary>
        /// Успешен ли был запрос.
        /// </summary>
        public bool Success { get; private set; }

        /// <summary>
        /// Данные пользователя
        /// </summary>
        public Client.PlayerProxy.UserData UserData { get; private set; }

        /// <summary>
        /// Идентификатор пользователя (хозяина базы)
        /// </summary>
        public int UserId { get; private set; }

        /// <summary>
        /// Страна пользователя (хозяина базы)
        /// </summary>
        public string UserCountry { get; private set; }

        public System.Tuple<Item, int> Price;
    }

}

namespace Evolution.Protocols
{
    sealed class PartialBuyCancelled : Command { }
}

namespace Assets.Plugins.Evolution.Protocols
{
    /// <summary>
    /// Данные для дебаг информации о юнитах игрока.
    /// </summary>
    sealed class PlayerInfoViewerData : global::Evolution.Protocols.Command
    {
        internal readonly global::Evolution.Protocols.BattleUnitInfo[] Units;

        internal PlayerInfoViewerData(params global::Evolution.Protocols.BattleUnitInfo[] units)
        {
            Units = units;
        }
    }
}

namespace Evolution.Protocols
{
    /// <summary>
    /// Команда для локации.
    /// </summary>
    public sealed class PlayerOutputCommand : Command
    {
        public PlayerOutputCommand(BattleCommands type, float payload = 0f)
        {
            Type = type;
            Payload = payload;
        }

        /// <summary>
        /// Тип команды.
        /// </summary>
        public BattleCommands Type { get; private set; }
        /// <summary>
        /// Дополнительная информация к команде.
        /// </summary>
        public float Payload { get; private set; }

        public override string ToString()
        {
            return string.Format("Type: {0}, Payload: {1}", Type, Payload);
        }
    }

    /// <summary>
    /// Промо код взят с сервера. Нужно произвести дальнейшие действия с ним.
    /// </summary>
    sealed class PromoCodeTaken : Command
    {
        public readonly Tuple<Item, int>[] Items;

        public PromoCodeTaken(Tuple<Item, int>[] items)
        {
            Items = items;
        }
    }

    sealed class ResourceTransactionSuccess : Command
    {
        /// <summary>
        /// Что было потрачено
        /// </summary>
        public readonly List<Tuple<Item.TypeE, int>> Spended;
        
        /// <summary>
        /// Ничего не было потрачено
        /// </summary>
        public bool IsNothingSpended
        {
            get
            {
                if (Spended != null)
                {
                    if (Spended.Count == 0)
                    {
                        return true;
                    }

                    return Spended.Find(x => x.Item2 > 0) == null;
                }

                return false;
            }
        }

        public readonly string Reason = string.Empty;

        public ResourceTransactionSuccess(IEnumerable<Tuple<Item, int>> spended, string reason = "")
        {
            this.Spended = spended.Select(ii=>new Tuple<Item.TypeE, int>(ii.Item1.Type,ii.Item2)).ToList();
            this.Reason = reason;
        }
    }
}

namespace Assets.Plugins.Evolution.Protocols
{
    /// <summary>
    /// Абстрактный бегун закончил выполнение своей работы.
    /// </summary>
    sealed class RunnerResult : global::Evolution.Protocols.Command
    {
        public readonly global::Evolution.GameModel.Quests.ModelQuestRunner Runner;

        public readonly bool IsWin;

        public RunnerResult(global::Evolution.GameModel.Quests.ModelQuestRunner runner, bool isWin)
        {
            Runner = runner;
            IsWin = isWin;
        }
    }
}

namespace Evolution.Protocols
{
    sealed class ServerDataIncome : Command
    {
    }

    sealed class ServerDataStorageChanged : Command
    {
        internal readonly global::ServerData.Storage New;

        internal ServerDataStorageChanged(global::ServerData.Storage @new)
        {
            New = @new;
        }
    }

    /// <summary>
    /// Запрос на покупку.
    /// </summary>
    sealed class ShopBuy : Command
    {
        /// <summary>
        /// Товар, который нужно купить.
        /// </summary>
        public readonly StoreGood ShopGood;

        /// <summary>
        /// Сколько стоит в золоте данный товар.
        /// </summary>
        public readonly int GoldPrice;

        /// <summary>
        /// Сколько стоит в кристаллах данный товар.
        /// </summary>
        public readonly int DiamondPrice;

        /// <summary>
        /// Цена для остальных покупок по золоту и алмазам.
        /// </summary>
        public readonly Tuple<Item,int> Price;

        public readonly bool PreferCorner;

        /// <summary>
        /// Кнопка, привязанная к покупке, чтобы сразу не нарывался на тот же диалог покупки.
        /// </summary>
        public readonly GameObject Button;

        /// <summary>
        /// Запрос на покупку данного товара.
        /// </summary>
        /// <param name="shopGood">Товар, который необходимо купить.</param>
        /// <param name="goldPrice">Сколько стоит в золоте данный товар.</param>
        /// <param name="diamondPrice">Сколько стоит в кристаллах данный товар.</param>
        /// <param name="button">Кнопка, привязанная к покупке, чтобы сразу не нарывался на тот же диалог покупки.</param>
        /// <param name="price">Цена для остальных покупок по золоту и алмазам.</param>
        /// <param name="preferCorner">Расположить диалоги покупки в нижнем углу</param>
        public ShopBuy(StoreGood shopGood, int goldPrice, int diamondPrice, GameObject button,Tuple<Item,int> price=null, bool preferCorner=false)
        {
            ShopGood = shopGood;
            GoldPrice = goldPrice;
            DiamondPrice = diamondPrice;
            Button = button;
            Price = price;
            PreferCorner = preferCorner;
        }

        public override string ToString()
        {
            return string.Format("[ShopBuy] ShopGood: {0}, GoldPrice: {1}, DiamondPrice: {2}", ShopGood.Item.Title, GoldPrice, DiamondPrice);
        }
    }

    /// <summary>
    /// Сообщение о том, что был куплен какой-либо предмет в магазине.
    /// </summary>
    sealed class ShopGoodBuyed : Command
    {
        /// <summary>
        /// Сообщение запроса.
        /// </summary>
        public readonly ShopBuy QueryMessage;

        /// <summary>
        /// Купленный предмет.
        /// </summary>
        public readonly Item Item;

        /// <summary>
        /// Купленное количество предметов для выдачи.
        /// </summary>
        public readonly int Count;

        /// <summary>
        /// На какое число изменилось количество предмета.
        /// </summary>
        public readonly int AddedCount;

        public readonly bool PreferCorner;

        public StoreGood ShopGood
        {
            get { return QueryMessage.ShopGood; }
        }

        public ShopGoodBuyed(ShopBuy query, Item item, int count, int addedCount, bool preferCorner)
        {
            QueryMessage = query;
            Item = item;
            Count = count;
            AddedCount = addedCount;
            PreferCorner = preferCorner;
        }
    }
}

namespace Assets.Plugins.Evolution.Protocols
{
    /// <summary>
    /// Нужно запустить бегуна.
    /// </summary>
    sealed class StartRunner : global::Evolution.Protocols.Command
    {
        public readonly global::ServerData.Quest Quest;

        public StartRunner(global::ServerData.Quest quest)
        {
            Quest = quest;
        }
    }
}

/// <summary>
/// Пришла пора перезагрузить таргет для союзника. Обычно это делается после смерти текущего таргета или уничтожения строения.
/// </summary>
public class TapToAllyReload : Evolution.Protocols.Command
{
}

namespace Evolution.Protocols
{
    /// <summary>
    /// Закончено проигрывание видео. 
    /// </summary>
    sealed class VideoPlayFinished : Command
    {
        public readonly string VideoName;
        public VideoPlayFinished(string videoName)
        {
            VideoName = videoName;
        }
    }

    sealed class WarehouseBagCreated : Command { }
}
