using System.Collections.Generic;
using Assets.Plugins.GameModel;
using Evolution.GameModel;
using Evolution.GameModel.Assaults;
using Evolution.GameModel.LocationExplorer;
using Evolution.GameModel.Quests;
using Evolution.Protocols.External;
using Evolution.Protocols.Locations;
using Evolution.Protocols.PVP;
using global::ServerData;
using System;
using UnityEngine;

namespace Evolution.Protocols.Locations
{
    /// <summary>
    /// Здание снабжения меняется: производство, получение продукта, открытие слота.
    /// </summary>
    public sealed class BuildingSupplyEvent : Command
    {
        public enum EventTypeE
        {
            StartProduce,
            CompleteProduce,
            TakeProduct,
            UnlockSlot,
            NewDeliveryEvent
        }

        internal BuildingSupplyEvent(ModelBuildingSupply model, EventTypeE eventType, ModelBuildingSupply.SupplyItem item)
        {
            Model = model;
            EventType = eventType;
            Item = item;
        }

        internal Tuple<Item, int>[] Price;

        /// <summary>
        /// Модель, породившая событие.
        /// </summary>
        internal ModelBuildingSupply Model { get; private set; }


        /// <summary>
        /// Тип события (переход?).
        /// </summary>
        public EventTypeE EventType { get; private set; }

        internal ModelBuildingSupply.SupplyItem Item { get; private set; }
    }

    /// <summary>
    /// Мастерская меняется: начало, завершение или отмена производства, получение продукта.
    /// </summary>
    public sealed class BuildingWorkshopEvent : Command
    {
        public enum EventTypeE
        {
            StartProduce,
            ProduceComplete,
            ProduceCancel,
            ProductTake,
        }

        internal readonly Tuple<Item, int>[] Price;

        internal readonly ModelBuildingWorkshop Model;

        internal readonly EventTypeE EventType;

        internal readonly Building.Workshop.WorkshopItem Item;

        internal readonly ModelWarehouse.UniqueItem UniqueItem;

        internal BuildingWorkshopEvent(ModelBuildingWorkshop model, EventTypeE eventType, Building.Workshop.WorkshopItem item, Tuple<Item, int>[] price = null, ModelWarehouse.UniqueItem uniqueItem = null)
        {
            Model = model;
            EventType = eventType;
            Item = item;
            Price = price;
            UniqueItem = uniqueItem;
        }
    }

    /// <summary>
    /// Доминион изменяется: захват или освобождение.
    /// </summary>
    public sealed class DominionEvent : Command
    {
        public enum EventTypeE
        {
            /// <summary>
            /// Доминион захвачен.
            /// </summary>
            Captured,

            /// <summary>
            /// Освобожден после использования бомбы.
            /// </summary>
            ReleasedBomb,

            /// <summary>
            /// Освобожден после использования хакинга.
            /// </summary>
            ReleasedHack,

            /// <summary>
            /// Освобожден автоматически после истечения времени захвата.
            /// </summary>
            ReleasedTime
        }

        public DominionEvent(ModelDominion model, EventTypeE eventType)
        {
            Model = model;
            EventType = eventType;
        }

        /// <summary>
        /// Модель, породившая событие.
        /// </summary>
        public ModelDominion Model { get; private set; }

        /// <summary>
        /// Тип события.
        /// </summary>
        public EventTypeE EventType { get; private set; }
    }

    /// <summary>
    /// Посольство меняется.
    /// </summary>
    public sealed class EmbassyEvent : Command
    {
        public enum EventTypeE
        {
            /// <summary>
            /// Синхронизация начата.
            /// </summary>
            SyncStarted,

            /// <summary>
            /// Синхронизация успешна, лист друзей обновлен.
            /// </summary>
            SyncSuccess,

            /// <summary>
            /// Синхронизация неудачна.
            /// </summary>
            SyncFailed,

            /// <summary>
            /// Что-то не так.
            /// </summary>
            Failed,
            /// <summary>
            /// Кнопка 'Взять'
            /// </summary>
            TakeBonusFriend,
            /// <summary>
            /// Кнопка 'Facebook' не авторизированы
            /// </summary>
            FacebookLogin,
            /// <summary>
            /// Кнопка 'Facebook' Authorized - internetForum
            /// </summary>
            CommunityVisit,
            PhotoLoaded,
            /// <summary>
            /// Пробный обмен на стадии выбора друзей - отмечен друг
            /// </summary>
            CheckedFriend,
            /// <summary>
            /// Пробный обмен на стадии выбора друзей - друг не отмечен
            /// </summary>
            UncheckedFriend,
            /// <summary>
            /// Пробный обмен на стадии подтверждения
            /// </summary>
            CheckedConfirm,
            /// <summary>
            /// Посольство закрыто
            /// </summary>
            Close,

        }

        internal readonly ModelBuildingEmbassy Model;

        internal readonly ModelBuildingEmbassy.Friend Friend;

        public readonly EventTypeE EventType;

        public readonly string NetId;

        public readonly string Action;

        public readonly string Error;

        internal EmbassyEvent(ModelBuildingEmbassy model, EventTypeE eventType, UsersEvent ext = null, ModelBuildingEmbassy.Friend friend = null)
        {
            Model = model;
            EventType = eventType;
            Friend = friend;

            if (ext != null)
            {
                NetId = ext.NetId;
                Action = ext.Action;
                Error = ext.Error;
            }
        }
    }

    /// <summary>
    /// Изменение ландшафта локации при загрузке сохранения.
    /// </summary>
    sealed class HackTerraformFromSaveGame : Command
    {
        public readonly ModelLocation Location;

        public HackTerraformFromSaveGame(ModelLocation location)
        {
            Location = location;
        }
    }

    /// <summary>
    /// Положение Aномалии изменяется: Появление, смерть, сбор
    /// </summary>
    sealed class LocationAnomalyEvent : Command
    {

        public enum EventTypeE
        {
            /// <summary>
            /// Появились.
            /// </summary>
            Added,

            /// <summary>
            /// Убиты.
            /// </summary>
            Removed,

            /// <summary>
            /// Собрали
            /// </summary>
            Collected
        }

        public LocationAnomalyEvent(AnomalyGenerator owner, ModelAnomaly[] modelList, EventTypeE eventType)
        {
            Owner = owner;
            ModelList = modelList;
            EventType = eventType;
        }

        /// <summary>
        /// Владелец аномалий.
        /// </summary>
        public AnomalyGenerator Owner { get; private set; }

        public ModelLocation Location { get { return Owner.Location; } }

        /// <summary>
        /// Модель, породившая событие.
        /// </summary>
        public ModelAnomaly[] ModelList { get; private set; }

        /// <summary>
        /// Тип события.
        /// </summary>
        public EventTypeE EventType { get; private set; }
    }

    /// <summary>
    /// Положение ассаулt изменяется: начало атаки, окончание атаки, появление юнитов, смерть юнита.
    /// </summary>
    public sealed class LocationAssaultEvent : Command
    {
        public enum EventTypeE
        {
            SpawnUnits,
            KillUnits,
            DeadUnits,
            AttackStarted,
            AttackStopped,
            KillUnitsTap
        }

        public readonly LocationAssault Model;

        public readonly EventTypeE EventType;

        public readonly List<Assaulter> Units;

        public LocationAssaultEvent(LocationAssault model, EventTypeE eventType)
        {
            Model = model;
            EventType = eventType;
        }

        public LocationAssaultEvent(LocationAssault model, EventTypeE eventType, List<Assaulter> units)
            : this(model, eventType)
        {
            Units = units;
        }
    }

    /// <summary>
    /// Бонус локации меняется: появление, смена или убирание.
    /// </summary>
    sealed class LocationBonusEvent : Command
    {
        public enum EventTypeE
        {
            /// <summary>
            /// Появился.
            /// </summary>
            Added,

            /// <summary>
            /// Убит.
            /// </summary>
            Removed,

            /// <summary>
            /// Собран
            /// </summary>
            Collected
        }



        public LocationBonusEvent(ModelLocation location, ModelBonus bonus, EventTypeE eventType)
            : this(location, new[] { bonus }, eventType)
        { }

        public LocationBonusEvent(ModelLocation location, ModelBonus[] bonuses, EventTypeE eventType)
        {
            Location = location;
            Bonuses = bonuses;
            EventType = eventType;
        }

        /// <summary>
        /// Модель, породившая событие.
        /// </summary>
        public readonly ModelLocation Location;

        public readonly ModelBonus[] Bonuses;

        /// <summary>
        /// Тип события.
        /// </summary>
        public readonly EventTypeE EventType;

    }

    /// <summary>
    /// Закончен сценарий ТУТОРИАЛА. Все убито, осталось только забрать третьего бота.
    /// </summary>
    sealed class BotDeadScenarioEnd : Command
    {
    }

    /// <summary>
    /// Строительство изменяется: построено, в процессе, поломка.
    /// </summary>
    sealed class LocationBuildingEvent : Command
    {
        public enum EventE
        {
            InProcess,
            Constructed,
            Broken,
            StartRepair,
            Repair
        }

        public LocationBuildingEvent(ModelBuilding building, EventE eventType, Tuple<Item, int>[] price = null)
        {
            Building = building;
            EventType = eventType;
            Price = price;
        }

        public readonly Tuple<Item, int>[] Price;

        public ModelBuilding.FinishBuildReasonE BuildReason;

        /// <summary>
        /// Модель, породившая событие.
        /// </summary>
        public readonly ModelBuilding Building;

        /// <summary>
        /// Тип события.
        /// </summary>
        public readonly EventE EventType;
    }

    /// <summary>
    /// Сменилось текущее строение на локации.
    /// </summary>
    sealed class LocationCurrentBuildingChange : Command
    {
        public ModelBuilding Building;
    }

    /// <summary>
    /// "Кит" сообщает о появлении чего-то нового.
    /// </summary>
    public sealed class LocationExplorerEvent : Command
    {

        public enum EventTypeE
        {
            ExpPointVisible,
            ExpPointOpen,
            GamePointOpen,
            GamePointStart,
            GamePointComplete,
            GamePointBuyHint,
            TrashPointComplete,
            News,
        }

        /// <summary>
        /// Кит сообщает о появлении новой экспедиции.
        /// </summary>
        /// <param name="explorer"></param>
        /// <param name="eventType"></param>
        public LocationExplorerEvent(LocationExplorer explorer, EventTypeE eventType)
        {
            Explorer = explorer;
            EventType = eventType;
            ForMoney = false;
        }

        /// <summary>
        /// Кит сообщает об изменении экспедиции.
        /// </summary>
        /// <param name="explorer"></param>
        /// <param name="eventType"></param>
        /// <param name="expPoint"></param>
        public LocationExplorerEvent(LocationExplorer explorer, EventTypeE eventType, ExpPoint expPoint)
            : this(explorer, eventType)
        {
            ExpPoint = expPoint;
        }

        /// <summary>
        /// Кит сообщает о появлении новой мини-игры.
        /// </summary>
        /// <param name="explorer"></param>
        /// <param name="eventType"></param>
        /// <param name="gamePoint"></param>
        /// <param name="forMoney"></param>
        public LocationExplorerEvent(LocationExplorer explorer, EventTypeE eventType, GamePoint gamePoint, bool forMoney=false)
            : this(explorer, eventType)
        {
            GamePoint = gamePoint;
            ForMoney = forMoney;
        }

        public LocationExplorerEvent(LocationExplorer explorer, EventTypeE eventType, TrashGamePoint trashPoint)
            : this(explorer, eventType)
        {
            TrashGamePoint = trashPoint;
        }

        /// <summary>
        /// Кит.
        /// </summary>
        public readonly LocationExplorer Explorer;

        public readonly EventTypeE EventType;

        public readonly ExpPoint ExpPoint;

        public readonly GamePoint GamePoint;

        public readonly TrashGamePoint TrashGamePoint;

        public readonly bool ForMoney;
    }

    /// <summary>
    /// Положение изменяется: нужно обновить кнопку со временем для строений и юнитов на локации.
    /// </summary>
    sealed class LocationModelChanged : Command
    {
        public enum ChangeE
        {
            Unknown,

            /// <summary>
            /// Ландшафт изменен.
            /// </summary>
            Terraform,

            /// <summary>
            /// Убиты юниты.
            /// </summary>
            UnitsKilled,
        }
        public LocationModelChanged(ModelLocation location,ChangeE change, Tuple<Item, int>[] price)
        {
            Change = change;
            Location = location;
            Price = price;
            Units = null;
            DieReason = ModelLocation.UnitGroupData.DieReasonE.InBattle;
        }

        public LocationModelChanged(ModelLocation location, ChangeE change, List<ModelLocation.UnitGroupData> units, ModelLocation.UnitGroupData.DieReasonE dieReason)
        {
            Change = change;
            Location = location;
            Price = null;
            Units = units;
            DieReason = dieReason;
        }
        public readonly ChangeE Change;
        public readonly ModelLocation Location;
        public readonly Tuple<Item, int>[] Price;
        public readonly List<ModelLocation.UnitGroupData> Units;
        public readonly  ModelLocation.UnitGroupData.DieReasonE DieReason;
    }

    /// <summary>
    /// NPC бот меняется: завербован.
    /// </summary>
    public sealed class LocationNpcEvent : Command
    {
        public enum EventTypeE
        {
            /// <summary>
            /// Завербован.
            /// </summary>
            Recruited,
        }

        public LocationNpcEvent(LocationNpc owner, EventTypeE eventType, LocationNpc.NpcBot bot)
        {
            Owner = owner;
            EventType = eventType;
            Bot = bot;
        }

        /// <summary>
        /// Владелец всех ботов.
        /// </summary>
        public LocationNpc Owner { get; private set; }

        /// <summary>
        /// Тип события.
        /// </summary>
        public EventTypeE EventType { get; private set; }

        public LocationNpc.NpcBot Bot { get; private set; }
    }

    /// <summary>
    /// Локация производит ресурс.
    /// </summary>
    sealed class LocationProduceResource : Command
    {
        public readonly ModelLocation Location;

        public readonly float Amount;

        public readonly float Capacity;

        public readonly Item.TypeE ResourceType;

        public readonly ModelBuilding Building;

        public LocationProduceResource(ModelLocation location, float amount, float capacity, Item.TypeE resourceType, ModelBuilding building)
        {
            Location = location;
            Amount = amount;
            Capacity = (capacity < 1f) ? 1f : capacity;
            ResourceType = resourceType;
            Building = building;
        }

        public override string ToString()
        {
            return string.Format("LocationProduceResource -- Location: {0}, Amount: {1}, Capacity: {2}, ResourceType: {3}", Location.Title, Amount, Capacity, ResourceType);
        }
    }
    /// <summary>
    /// Добыча
    /// </summary>
    sealed class MineCollectResources : Command
    {
        public readonly ModelBuilding Building;
        public readonly int Amount;
        public readonly Item Item;
        public MineCollectResources(ModelBuilding building, int amount, Item item)
        {
            Building = building;
            Amount = amount;
            Item = item;
        }
    }

    /// <summary>
    /// Шахта не принимает ресурсы, так как она гружена
    /// </summary>
    sealed class MineResourcesLimit : Command
    {
        public readonly ModelBuilding Building;

        public MineResourcesLimit(ModelBuilding building)
        {
            Building = building;
        }
    }

    /// <summary>
    /// Положение саботажа изменяется: захвачен, потерян
    /// </summary>
    sealed class LocationSabotageEvent : Command
    {
        public enum EventE
        {
            Captured,
            Released
        }

        public LocationSabotageEvent(ModelSabotage sabotage, EventE eventType, Tuple<Item, int>[] price)
        {
            Sabotage = sabotage;
            EventType = eventType;
            Price = price;
            ReleaseReason = ModelSabotage.ReleaseReasonE.Killed;
        }

        public LocationSabotageEvent(ModelSabotage sabotage, Tuple<Item, int>[] price, ModelSabotage.ReleaseReasonE releaseReason)
        {
            Sabotage = sabotage;
            EventType = EventE.Released;
            Price = price;
            ReleaseReason = releaseReason;
        }

        /// <summary>
        /// Модель, породившая событие.
        /// </summary>
        public ModelBuilding Building
        {
            get { return Sabotage.Model; }
        }

        public readonly ModelSabotage Sabotage;

        internal ModelSabotage.ReleaseReasonE ReleaseReason;

        /// <summary>
        /// Тип события.
        /// </summary>
        public readonly EventE EventType;

        internal readonly Tuple<Item, int>[] Price;
    }
    #region Search
    public sealed class LocationSearchFinish:Command
    {
        internal Mine Search;
    }

    sealed class LocationSearchChanged : Command
    {
        internal Mine Search;
    }

    public sealed class LocationSearchStart:Command
    {
        internal readonly Mine Search;

        internal readonly Tuple<Item, int>[] Price;

        internal LocationSearchStart(Mine search, Tuple<Item, int>[] price)
        {
            Price = price;
            Search = search;
        }
    }
    #endregion

}



#region [Location]
/// <summary>
/// Подтверждение переноса столкновения с зерклом на внешний команд менеджер
/// </summary>
sealed class LocationUnitBattleConfirm : Evolution.Protocols.Command
{
    internal readonly ModelLocation Location;

    internal readonly int UnitsGroupId;

    internal LocationUnitBattleConfirm(ModelLocation location, int unitsGroupId)
    {
        Location = location;
        UnitsGroupId = unitsGroupId;
    }
}

/// <summary>
/// Запрос на столкновение с зерклом неизвестной локации
/// </summary>
public sealed class LocationUnitBattleRequest : Evolution.Protocols.Command
{
    internal readonly int LocationId;

    internal readonly int UnitsGroupIndex;

    public LocationUnitBattleRequest(int locationId, int unitsGroupIndex)
    {
        LocationId = locationId;
        UnitsGroupIndex = unitsGroupIndex;
    }
}

/// <summary>
/// Ответ на запрос на столкновение с зерклом неизвестной локации
/// </summary>
sealed class LocationUnitBattleResponse : Evolution.Protocols.Command
{
    internal readonly ModelLocation Location;

    internal readonly int UnitsGroupIndex;

    internal LocationUnitBattleResponse(ModelLocation location, int unitsGroupIndex)
    {
        Location = location;
        UnitsGroupIndex = unitsGroupIndex;
    }
}

#endregion

namespace Evolution.Protocols.Locations
{
    /// <summary>
    /// Событие на локации ПВО
    /// </summary>
    sealed class LocationZrkEvent : Command
    {
        public enum EventTypeE
        {
            BombCreated,
            BombUsed,
            BombTaked,
            BuildStarted
        }

        public LocationZrkEvent(ModelBuildingZrk building, EventTypeE eventType)
        {
            Building = building;
            EventType = eventType;
        }

        public LocationZrkEvent(ModelBuildingZrk building, EventTypeE eventType, ModelLocation.UnitGroupData target)
        {
            Building = building;
            EventType = eventType;
            Target = target;
        }

        public LocationZrkEvent(ModelBuildingZrk building, EventTypeE eventType, ModelDominion dominion)
        {
            Building = building;
            EventType = eventType;
            Dominion = dominion;
        }

        public LocationZrkEvent(ModelBuildingZrk building, EventTypeE eventType, Tuple<Item, int>[] price)
        {
            Building = building;
            EventType = eventType;
            Price = price;
        }

        public readonly Tuple<Item, int>[] Price;

        /// <summary>
        /// Модель, породившая событие.
        /// </summary>
        public readonly ModelBuildingZrk Building;
        /// <summary>
        /// Тип события.
        /// </summary>
        public readonly EventTypeE EventType;
        /// <summary>
        /// Цель запуска.
        /// </summary>
        public readonly ModelLocation.UnitGroupData Target;
        /// <summary>
        /// Доминион на котором сработала бомба.
        /// </summary>
        public readonly ModelDominion Dominion;
    }
    /// <summary>
    /// Событие повелителя
    /// </summary>
    public sealed class OverlordEvent : Command
    {
        public enum EventTypeE
        {
            /// <summary>
            /// Появился повелитель
            /// </summary>
            StartMission,

            /// <summary>
            /// Покинул локацию
            /// </summary>
            EndMission,
        }

        public OverlordEvent(ModelOverlord model, EventTypeE eventType)
        {
            Model = model;
            EventType = eventType;
        }

        /// <summary>
        /// Модель, породившая событие.
        /// </summary>
        public readonly ModelOverlord Model;

        /// <summary>
        /// Тип события.
        /// </summary>
        public readonly EventTypeE EventType;
    }

    /// <summary>
    /// Квест ассаулт
    /// </summary>
	public sealed class QuestManagerEvent : Command
	{
	    public enum EventTypeE
	    {
	        /// <summary>
	        /// Старт квеста.
	        /// </summary>
	        StartAssaultQuest,

            /// <summary>
            /// Конец квеста
            /// </summary>
            EndAssaultQuest,

            /// <summary>
            /// Квест. Убит юнит.
            /// </summary>
            KillUnit,

            /// <summary>
            ///  Юнит выбросил дроп
            /// </summary>
            DropTaken,

            /// <summary>
            /// Квесты перезапущены
            /// </summary>
            Reset
        }

        public QuestManagerEvent(AssaultQuest assaultQuest, EventTypeE eventType, QuestAssaultUnit unit = null, bool completed = false, AssaultLocation location = null, Item drop = null, int dropCount = 0) 
		{
			AssaultQuest = assaultQuest; 
			EventType = eventType;
			Unit = unit;
            Completed = completed;
		    Location = location;
            TakenDropItem = drop;
            TakenDropItemCount = dropCount;
		}

		public readonly AssaultQuest AssaultQuest;
        public readonly QuestAssaultUnit Unit;
        public readonly EventTypeE EventType;
        public readonly bool Completed;
	    public readonly AssaultLocation Location;
        public readonly Item TakenDropItem;
        public readonly int TakenDropItemCount;
	}

    /// <summary>
	/// Событие торговца
	/// </summary>
	public sealed class TraderEvent : Command
    {
        public enum EventTypeE
        {
            /// <summary>
            /// Появился торговец
            /// </summary>
            StartMission,

            /// <summary>
            /// Покинул локацию
            /// </summary>
            EndMission,

            /// <summary>
            /// Куплен товар
            /// </summary>
            TakeGood
        }

        public TraderEvent(ModelTrader model, EventTypeE eventType, bool attacked, StoreGood storeGood = null)
        {
            Model = model;
            EventType = eventType;
            Attacked = attacked;
            StoreGood = storeGood;
        }

        /// <summary>
        /// Модель, породившая событие.
        /// </summary>
        public readonly ModelTrader Model;

        /// <summary>
        /// Тип события.
        /// </summary>
        public readonly EventTypeE EventType;

        /// <summary>
        /// Если атаковали и он не успел купить.
        /// </summary>
        public readonly bool Attacked;

        /// <summary>
        /// Куплен товар.
        /// </summary>
        public readonly StoreGood StoreGood;
    }

    /// <summary>
    /// Укрепления изменяются: первод в другое состояние, освобождено.
    /// </summary>
    public sealed class TurelEvent : Command
    {
        public enum EventTypeE
        {
            /// <summary>
            /// Время состояния стрельбы.
            /// </summary>
            ShotState,
        }

        internal TurelEvent(ModelBuildingTurel model, EventTypeE eventType, Assaulter unit)
        {
            Model = model;
            EventType = eventType;
            Unit = unit;
        }

        /// <summary>
        /// Модель, породившая событие.
        /// </summary>
        internal readonly ModelBuildingTurel Model;

        /// <summary>
        /// Тип события (переход?).
        /// </summary>
        public readonly EventTypeE EventType;

        /// <summary>
        /// Юнит цель.
        /// </summary>
        public readonly Assaulter Unit;
    }
}

namespace Evolution.Protocols
{
    /// <summary>
    /// Мини-игра завершена
    /// </summary>
	sealed class MiniGameBuyed : Command
	{
		public enum MiniGameTypeE
		{
			Wires=1,
			Pair,
			Numbers,
			Puzzle
		}

        public enum BuyKindE
        {
            Win = 1
        }

		public MiniGameBuyed(MiniGameTypeE miniGameType, BuyKindE buyKind, Tuple<Item, int>[] price)
		{
		    this.Price = price;
			MiniGameType = miniGameType;
		    BuyKind = buyKind;
		}

		public readonly Tuple<Item,int>[] Price;
        public readonly MiniGameTypeE MiniGameType;
	    public readonly BuyKindE BuyKind;
	}

}
