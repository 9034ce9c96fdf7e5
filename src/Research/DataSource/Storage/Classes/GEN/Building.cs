namespace ServerData
{
	using System.Collections.Generic;
	using Assets.Plugins.Common;
	using System;
	
	/// <summary>
	/// Описание типа постройки
	/// </summary>
	public class Building : ServerDataEntry
	{
		/// <summary>
		/// Хранилище для доступа к данным
		/// </summary>
		internal readonly Storage Storage;
		
		/// <summary>
		/// Картинка
		/// </summary>
		internal readonly string Picture;
		/// <summary>
		/// Название
		/// </summary>
		internal readonly string Title;
		/// <summary>
		/// Описание
		/// </summary>
		internal readonly string Description;
		/// <summary>
		/// Цена на Строительство
		/// </summary>
		private readonly Dictionary<int, int> _Price = new Dictionary<int, int>();
		private readonly IntEx PlayerLevel_countable_helper__ = IntEx.Create();
		/// <summary>
		/// Цена на Ремонт
		/// </summary>
		private readonly Dictionary<int, int> _RepairPrice = new Dictionary<int, int>();
		private readonly IntEx RepairTime_countable_helper__ = IntEx.Create();
		private readonly IntEx Level_countable_helper__ = IntEx.Create();
		/// <summary>
		/// Скин
		/// </summary>
		internal readonly string Swf;
		/// <summary>
		/// Скин Голограмы
		/// </summary>
		internal readonly string SwfHolo;
		private readonly IntEx BuildTime_countable_helper__ = IntEx.Create();
		/// <summary>
		/// Условия открытия постройки
		/// </summary>
		internal readonly object OpenCondition; // NeedBuilding or None
		internal readonly object Meta;
		/// <summary>
		/// Copy constructor
		/// </summary>
		internal Building(Building other) : base(other.Id)
		{
			Storage = other.Storage;
			Picture = other.Picture;
			Title = other.Title;
			Description = other.Description;
			_Price = other._Price;
			BuildTime_countable_helper__.Val = other.BuildTime_countable_helper__.Val;
			PlayerLevel_countable_helper__.Val = other.PlayerLevel_countable_helper__.Val;
			_RepairPrice = other._RepairPrice;
			RepairTime_countable_helper__.Val = other.RepairTime_countable_helper__.Val;
			Level_countable_helper__.Val = other.Level_countable_helper__.Val;
			Swf = other.Swf;
			SwfHolo = other.SwfHolo;
			OpenCondition = other.OpenCondition;
			Meta = other.Meta;
		}
		
		/// <summary>
		/// Constructor from typed Raw type object
		/// </summary>
		internal Building(int id, Storage storage, Dictionary<string, object> hash) : base(id)
		{
			Storage = storage;
			var Values = new JsonUtils.GetValues(null, hash);
			Values.Get(out Picture, "picture", string.Empty);
			Values.Get(out Title, "title", string.Empty);
			Values.Get(out Description, "description", string.Empty);
			Values.Get(_Price, "price");
			PlayerLevel_countable_helper__.Val = JsonUtils.JsonGetInt("playerLevel", hash, 0);
			Values.Get(_RepairPrice, "repairPrice");
			RepairTime_countable_helper__.Val = JsonUtils.JsonGetInt("repairTime", hash, 0);
			Level_countable_helper__.Val = JsonUtils.JsonGetInt("level", hash, 0);
			Values.Get(out Swf, "swf", string.Empty);
			Values.Get(out SwfHolo, "swfHolo", string.Empty);
			BuildTime_countable_helper__.Val = JsonUtils.JsonGetInt("buildTime", hash, 0);
			var OpenCondition_tmp__ = default(Dictionary<string, object>);
			Values.Get(out OpenCondition_tmp__, "openCondition");
			OpenCondition = CreateOpenCondition(OpenCondition_tmp__);
			var Meta_tmp__ = default(Dictionary<string, object>);
			Values.Get(out Meta_tmp__, "meta");
			Meta = CreateMeta(Meta_tmp__);
		}
		
		/// <summary>
		/// New instance constructor
		/// </summary>
		internal Building(Storage storage, int id, string Picture_, string Title_, string Description_, Dictionary<int, int> Price_, int PlayerLevel_, Dictionary<int, int> RepairPrice_, int RepairTime_, int Level_, string Swf_, string SwfHolo_, int BuildTime_, object OpenCondition_, object Meta_) : base(id)
		{
			Storage = storage;
			Picture = Picture_;
			Title = Title_;
			Description = Description_;
			_Price = Price_;
			PlayerLevel = PlayerLevel_;
			_RepairPrice = RepairPrice_;
			RepairTime = RepairTime_;
			Level = Level_;
			Swf = Swf_;
			SwfHolo = SwfHolo_;
			BuildTime = BuildTime_;
			OpenCondition = OpenCondition_;
			Meta = Meta_;
		}
		
		public override bool IsHasMinMaxVersions { get { return true; } }
		
		/// <summary>
		/// Время на постройку
		/// </summary>
		internal int BuildTime {
			get { return BuildTime_countable_helper__.Val; }
			private set { BuildTime_countable_helper__.Val = value; }
		}
		
		/// <summary>
		/// Максимальный уровень
		/// </summary>
		internal int Level {
			get { return Level_countable_helper__.Val; }
			private set { Level_countable_helper__.Val = value; }
		}
		
		/// <summary>
		/// Необходимый уровень игрока
		/// </summary>
		internal int PlayerLevel {
			get { return PlayerLevel_countable_helper__.Val; }
			private set { PlayerLevel_countable_helper__.Val = value; }
		}
		
		/// <summary>
		/// Время ремонта
		/// </summary>
		internal int RepairTime {
			get { return RepairTime_countable_helper__.Val; }
			private set { RepairTime_countable_helper__.Val = value; }
		}
		
		public override string ToString()
		{
			return string.Format("Picture={0}, Title={1}, Description={2}, Price={3}, PlayerLevel={4}, RepairPrice={5}, RepairTime={6}, Level={7}, Swf={8}, SwfHolo={9}, BuildTime={10}, OpenCondition={11}, Meta={12}", Utils.ToString(Picture), Utils.ToString(Title), Utils.ToString(Description), Utils.ToString(_Price), Utils.ToString(PlayerLevel), Utils.ToString(_RepairPrice), Utils.ToString(RepairTime), Utils.ToString(Level), Utils.ToString(Swf), Utils.ToString(SwfHolo), Utils.ToString(BuildTime), Utils.ToString(OpenCondition), Utils.ToString(Meta));
		}
		
		/// <summary>
		/// Price в виде наборов Item, количество
		/// </summary>
		internal IEnumerable<Tuple<Item, int>> Price {
			get {
				var em__0 = _Price.GetEnumerator();
				while(em__0.MoveNext())
				{
					var it = em__0.Current;
					yield return Tuple.Create(Storage.Items[it.Key], it.Value);
				}
			}
		}
		
		/// <summary>
		/// RepairPrice в виде наборов Item, количество
		/// </summary>
		internal IEnumerable<Tuple<Item, int>> RepairPrice {
			get {
				var em__0 = _RepairPrice.GetEnumerator();
				while(em__0.MoveNext())
				{
					var it = em__0.Current;
					yield return Tuple.Create(Storage.Items[it.Key], it.Value);
				}
			}
		}
		
		/// <summary>
		/// Проверка всех ссылок данного Building
		/// </summary>
		internal bool IsAllLinksValid()
		{
			if(!GeneratorUtils.IsAllLinksValid(OpenCondition)) return false;
			if(!GeneratorUtils.IsAllLinksValid(Meta)) return false;
			return true;
		}
		
		
		/// <summary>
		/// Creates object by data
		/// </summary>
		private object CreateMeta(Dictionary<string, object> data)
		{
			if(!data.ContainsKey("choice")) return null;
			var ObjType = JsonUtils.JsonGet<string>("choice", data);
			if(ObjType == "inDevelopment") return new InDevelopment(Storage, data);
			if(ObjType == "base") return new Base(Storage, data);
			if(ObjType == "mine") return new Mine(Storage, data);
			if(ObjType == "mineMagmatit") return new MineMagmatit(Storage, data);
			if(ObjType == "mineKristalit") return new MineKristalit(Storage, data);
			if(ObjType == "barracks") return new Barracks(Storage, data);
			if(ObjType == "workshop") return new Workshop(Storage, data);
			if(ObjType == "airport") return new Airport(Storage, data);
			if(ObjType == "resourceStorage") return new ResourceStorage(Storage, data);
			if(ObjType == "zrk") return new Zrk(Storage, data);
			if(ObjType == "shootingRange") return new ShootingRange(Storage, data);
			if(ObjType == "embassy") return new Embassy(Storage, data);
			if(ObjType == "turel") return new Turel(Storage, data);
			if(ObjType == "laboratory") return new Laboratory(Storage, data);
			if(ObjType == "factory") return new Factory(Storage, data);
			if(ObjType == "supplyCenter") return new SupplyCenter(Storage, data);
			if(ObjType == "radar") return new Radar(Storage, data);
			if(ObjType == "analyticalCenter") return new AnalyticalCenter(Storage, data);
			Utils.Log("CreateMeta failed " + ObjType);
			return null;
		}
		
		/// <summary>
		/// Creates object by data
		/// </summary>
		private object CreateOpenCondition(Dictionary<string, object> data)
		{
			if(!data.ContainsKey("choice")) return null;
			var ObjType = JsonUtils.JsonGet<string>("choice", data);
			if(ObjType == "none") return new None(Storage, data);
			if(ObjType == "needBuilding") return new NeedBuilding(Storage, data);
			Utils.Log("CreateOpenCondition failed " + ObjType);
			return null;
		}
		
		/// <summary>
		/// Аэропорт
		/// </summary>
		internal class Airport
		{
			/// <summary>
			/// Хранилище для доступа к данным
			/// </summary>
			internal readonly Storage Storage;
			
			/// <summary>
			/// Constructor from typed Raw type object
			/// </summary>
			internal Airport(Storage storage, Dictionary<string, object> data)
			{
				Storage = storage;
			}
			internal Airport(Storage storage)
			{
				Storage = storage;
			}
		}
		
		/// <summary>
		/// Аналитический центра
		/// </summary>
		internal class AnalyticalCenter
		{
			/// <summary>
			/// Хранилище для доступа к данным
			/// </summary>
			internal readonly Storage Storage;
			
			/// <summary>
			/// Constructor from typed Raw type object
			/// </summary>
			internal AnalyticalCenter(Storage storage, Dictionary<string, object> data)
			{
				Storage = storage;
			}
			internal AnalyticalCenter(Storage storage)
			{
				Storage = storage;
			}
		}
		
		/// <summary>
		/// Казарма
		/// </summary>
		internal class Barracks
		{
			/// <summary>
			/// Хранилище для доступа к данным
			/// </summary>
			internal readonly Storage Storage;
			
			/// <summary>
			/// Юниты для строительства
			/// </summary>
			internal readonly List<UnitRebind> Units = new List<UnitRebind>();
			
			/// <summary>
			/// Войска пришедшие на помощь
			/// </summary>
			internal readonly List<Ally> Allys = new List<Ally>();
			
			/// <summary>
			/// Constructor from typed Raw type object
			/// </summary>
			internal Barracks(Storage storage, Dictionary<string, object> data)
			{
				Storage = storage;
				Units = new List<UnitRebind>();
				if (data.ContainsKey("units"))
				{
					var em__0 = (data["units"] as Dictionary<string, object>).GetEnumerator();
					while(em__0.MoveNext())
					{
						var val = em__0.Current;
						Units.Add(new UnitRebind(storage, val.Value as Dictionary<string, object>));
					}
				}
				Allys = new List<Ally>();
				if (data.ContainsKey("allys"))
				{
					var em__1 = (data["allys"] as Dictionary<string, object>).GetEnumerator();
					while(em__1.MoveNext())
					{
						var val = em__1.Current;
						Allys.Add(new Ally(storage, val.Value as Dictionary<string, object>));
					}
				}
			}
			internal Barracks(Storage storage, List<UnitRebind> units, List<Ally> allys)
			{
				Storage = storage;
				Units = units;
				Allys = allys;
			}
			
			/// <summary>
			/// Юнит в ремонте или лечении в казарме
			/// </summary>
			internal class UnitRebind : IIsAllLinksValid
			{
				/// <summary>
				/// Хранилище для доступа к данным
				/// </summary>
				internal readonly Storage Storage;
				private readonly int _Unit;
				private readonly IntEx Level_countable_helper__ = IntEx.Create();
				
				/// <summary>
				/// Constructor from typed Raw type object
				/// </summary>
				internal UnitRebind(Storage storage, Dictionary<string, object> data)
				{
					Storage = storage;
					_Unit = JsonUtils.JsonGetInt("unit", data, 0);
					Level_countable_helper__.Val = JsonUtils.JsonGetInt("level", data, 0);
				}
				internal UnitRebind(Storage storage, Unit unit, int level)
				{
					Storage = storage;
					_Unit = unit == null ? 0 : unit.Id;
					Level_countable_helper__.Val = level;
				}
				/// <summary>
				/// Unit link
				/// </summary>
				internal Unit Unit { get { return Utils.GetFrom<Unit>(Storage.Units, _Unit, "Building"); } }
				
				/// <summary>
				/// Уровень юнита в казарме
				/// </summary>
				internal int Level {
					get { return Level_countable_helper__.Val; }
					private set { Level_countable_helper__.Val = value; }
				}
				bool IIsAllLinksValid.IsAllLinksValid() { if(!Utils.IsGetFromValid<Unit>(Storage.Units, _Unit, "Building")) return false; return true; }
			}
			
			/// <summary>
			/// Войска пришедшие на помощь
			/// </summary>
			internal class Ally : IIsAllLinksValid
			{
				/// <summary>
				/// Хранилище для доступа к данным
				/// </summary>
				internal readonly Storage Storage;
				private readonly int _Unit;
				
				/// <summary>
				/// Constructor from typed Raw type object
				/// </summary>
				internal Ally(Storage storage, Dictionary<string, object> data)
				{
					Storage = storage;
					_Unit = JsonUtils.JsonGetInt("unit", data, 0);
				}
				internal Ally(Storage storage, Player unit)
				{
					Storage = storage;
					_Unit = unit == null ? 0 : unit.Id;
				}
				/// <summary>
				/// Unit link
				/// </summary>
				internal Player Unit { get { return Utils.GetFrom<Player>(Storage.Players, _Unit, "Building"); } }
				
				bool IIsAllLinksValid.IsAllLinksValid() { if(!Utils.IsGetFromValid<Player>(Storage.Players, _Unit, "Building")) return false; return true; }
			}
		}
		
		/// <summary>
		/// База  общая
		/// </summary>
		internal class Base : IIsAllLinksValid
		{
			/// <summary>
			/// Хранилище для доступа к данным
			/// </summary>
			internal readonly Storage Storage;
			private readonly IntEx Capacity_countable_helper__ = IntEx.Create();
			private readonly IntEx IncomeResourcePerHour_countable_helper__ = IntEx.Create();
			private readonly int _Resource;
			/// <summary>
			/// Зона
			/// </summary>
			internal readonly string Zone;
			
			/// <summary>
			/// Constructor from typed Raw type object
			/// </summary>
			internal Base(Storage storage, Dictionary<string, object> data)
			{
				Storage = storage;
				IncomeResourcePerHour_countable_helper__.Val = JsonUtils.JsonGetInt("incomeResourcePerHour", data, 0);
				Capacity_countable_helper__.Val = JsonUtils.JsonGetInt("capacity", data, 0);
				_Resource = JsonUtils.JsonGetInt("resource", data, 0);
				Zone = JsonUtils.JsonGet<string>("zone", data, string.Empty);
			}
			internal Base(Storage storage, int incomeResourcePerHour, int capacity, Item resource, string zone)
			{
				Storage = storage;
				IncomeResourcePerHour_countable_helper__.Val = incomeResourcePerHour;
				Capacity_countable_helper__.Val = capacity;
				_Resource = resource == null ? 0 : resource.Id;
				Zone = zone;
			}
			/// <summary>
			/// Resource link
			/// </summary>
			internal Item Resource { get { return Utils.GetFrom<Item>(Storage.Items, _Resource, "Building"); } }
			
			/// <summary>
			/// Ресурс в час
			/// </summary>
			internal int IncomeResourcePerHour {
				get { return IncomeResourcePerHour_countable_helper__.Val; }
				private set { IncomeResourcePerHour_countable_helper__.Val = value; }
			}
			
			/// <summary>
			/// Ёмкость
			/// </summary>
			internal int Capacity {
				get { return Capacity_countable_helper__.Val; }
				private set { Capacity_countable_helper__.Val = value; }
			}
			bool IIsAllLinksValid.IsAllLinksValid() { if(!Utils.IsGetFromValid<Item>(Storage.Items, _Resource, "Building")) return false; return true; }
		}
		
		/// <summary>
		/// Посольство
		/// </summary>
		internal class Embassy
		{
			/// <summary>
			/// Хранилище для доступа к данным
			/// </summary>
			internal readonly Storage Storage;
			
			/// <summary>
			/// Constructor from typed Raw type object
			/// </summary>
			internal Embassy(Storage storage, Dictionary<string, object> data)
			{
				Storage = storage;
			}
			internal Embassy(Storage storage)
			{
				Storage = storage;
			}
		}
		
		/// <summary>
		/// Завод
		/// </summary>
		internal class Factory
		{
			/// <summary>
			/// Хранилище для доступа к данным
			/// </summary>
			internal readonly Storage Storage;
			
			/// <summary>
			/// Constructor from typed Raw type object
			/// </summary>
			internal Factory(Storage storage, Dictionary<string, object> data)
			{
				Storage = storage;
			}
			internal Factory(Storage storage)
			{
				Storage = storage;
			}
		}
		
		/// <summary>
		/// Строительство
		/// </summary>
		internal class InDevelopment
		{
			/// <summary>
			/// Хранилище для доступа к данным
			/// </summary>
			internal readonly Storage Storage;
			
			/// <summary>
			/// Constructor from typed Raw type object
			/// </summary>
			internal InDevelopment(Storage storage, Dictionary<string, object> data)
			{
				Storage = storage;
			}
			internal InDevelopment(Storage storage)
			{
				Storage = storage;
			}
		}
		
		/// <summary>
		/// Лаборатория
		/// </summary>
		internal class Laboratory
		{
			/// <summary>
			/// Хранилище для доступа к данным
			/// </summary>
			internal readonly Storage Storage;
			
			/// <summary>
			/// Constructor from typed Raw type object
			/// </summary>
			internal Laboratory(Storage storage, Dictionary<string, object> data)
			{
				Storage = storage;
			}
			internal Laboratory(Storage storage)
			{
				Storage = storage;
			}
		}
		
		/// <summary>
		/// Шахта общая
		/// </summary>
		internal class Mine : IIsAllLinksValid
		{
			/// <summary>
			/// Хранилище для доступа к данным
			/// </summary>
			internal readonly Storage Storage;
			private readonly IntEx Capacity_countable_helper__ = IntEx.Create();
			private readonly IntEx IncomeResourcePerHour_countable_helper__ = IntEx.Create();
			private readonly int _Resource;
			/// <summary>
			/// Зона
			/// </summary>
			internal readonly string Zone;
			
			/// <summary>
			/// Constructor from typed Raw type object
			/// </summary>
			internal Mine(Storage storage, Dictionary<string, object> data)
			{
				Storage = storage;
				IncomeResourcePerHour_countable_helper__.Val = JsonUtils.JsonGetInt("incomeResourcePerHour", data, 0);
				Capacity_countable_helper__.Val = JsonUtils.JsonGetInt("capacity", data, 0);
				_Resource = JsonUtils.JsonGetInt("resource", data, 0);
				Zone = JsonUtils.JsonGet<string>("zone", data, string.Empty);
			}
			internal Mine(Storage storage, int incomeResourcePerHour, int capacity, Item resource, string zone)
			{
				Storage = storage;
				IncomeResourcePerHour_countable_helper__.Val = incomeResourcePerHour;
				Capacity_countable_helper__.Val = capacity;
				_Resource = resource == null ? 0 : resource.Id;
				Zone = zone;
			}
			/// <summary>
			/// Resource link
			/// </summary>
			internal Item Resource { get { return Utils.GetFrom<Item>(Storage.Items, _Resource, "Building"); } }
			
			/// <summary>
			/// Ресурс в час
			/// </summary>
			internal int IncomeResourcePerHour {
				get { return IncomeResourcePerHour_countable_helper__.Val; }
				private set { IncomeResourcePerHour_countable_helper__.Val = value; }
			}
			
			/// <summary>
			/// Ёмкость
			/// </summary>
			internal int Capacity {
				get { return Capacity_countable_helper__.Val; }
				private set { Capacity_countable_helper__.Val = value; }
			}
			bool IIsAllLinksValid.IsAllLinksValid() { if(!Utils.IsGetFromValid<Item>(Storage.Items, _Resource, "Building")) return false; return true; }
		}
		
		/// <summary>
		/// Шахта кристалитов
		/// </summary>
		internal class MineKristalit : IIsAllLinksValid
		{
			/// <summary>
			/// Хранилище для доступа к данным
			/// </summary>
			internal readonly Storage Storage;
			private readonly IntEx Capacity_countable_helper__ = IntEx.Create();
			private readonly IntEx IncomeResourcePerHour_countable_helper__ = IntEx.Create();
			private readonly int _Resource;
			/// <summary>
			/// Зона
			/// </summary>
			internal readonly string Zone;
			
			/// <summary>
			/// Constructor from typed Raw type object
			/// </summary>
			internal MineKristalit(Storage storage, Dictionary<string, object> data)
			{
				Storage = storage;
				IncomeResourcePerHour_countable_helper__.Val = JsonUtils.JsonGetInt("incomeResourcePerHour", data, 0);
				Capacity_countable_helper__.Val = JsonUtils.JsonGetInt("capacity", data, 0);
				_Resource = JsonUtils.JsonGetInt("resource", data, 0);
				Zone = JsonUtils.JsonGet<string>("zone", data, string.Empty);
			}
			internal MineKristalit(Storage storage, int incomeResourcePerHour, int capacity, Item resource, string zone)
			{
				Storage = storage;
				IncomeResourcePerHour_countable_helper__.Val = incomeResourcePerHour;
				Capacity_countable_helper__.Val = capacity;
				_Resource = resource == null ? 0 : resource.Id;
				Zone = zone;
			}
			/// <summary>
			/// Resource link
			/// </summary>
			internal Item Resource { get { return Utils.GetFrom<Item>(Storage.Items, _Resource, "Building"); } }
			
			/// <summary>
			/// Ресурс в час
			/// </summary>
			internal int IncomeResourcePerHour {
				get { return IncomeResourcePerHour_countable_helper__.Val; }
				private set { IncomeResourcePerHour_countable_helper__.Val = value; }
			}
			
			/// <summary>
			/// Ёмкость
			/// </summary>
			internal int Capacity {
				get { return Capacity_countable_helper__.Val; }
				private set { Capacity_countable_helper__.Val = value; }
			}
			bool IIsAllLinksValid.IsAllLinksValid() { if(!Utils.IsGetFromValid<Item>(Storage.Items, _Resource, "Building")) return false; return true; }
		}
		
		/// <summary>
		/// Шахта магматитов
		/// </summary>
		internal class MineMagmatit : IIsAllLinksValid
		{
			/// <summary>
			/// Хранилище для доступа к данным
			/// </summary>
			internal readonly Storage Storage;
			private readonly IntEx Capacity_countable_helper__ = IntEx.Create();
			private readonly IntEx IncomeResourcePerHour_countable_helper__ = IntEx.Create();
			private readonly int _Resource;
			/// <summary>
			/// Зона
			/// </summary>
			internal readonly string Zone;
			
			/// <summary>
			/// Constructor from typed Raw type object
			/// </summary>
			internal MineMagmatit(Storage storage, Dictionary<string, object> data)
			{
				Storage = storage;
				IncomeResourcePerHour_countable_helper__.Val = JsonUtils.JsonGetInt("incomeResourcePerHour", data, 0);
				Capacity_countable_helper__.Val = JsonUtils.JsonGetInt("capacity", data, 0);
				_Resource = JsonUtils.JsonGetInt("resource", data, 0);
				Zone = JsonUtils.JsonGet<string>("zone", data, string.Empty);
			}
			internal MineMagmatit(Storage storage, int incomeResourcePerHour, int capacity, Item resource, string zone)
			{
				Storage = storage;
				IncomeResourcePerHour_countable_helper__.Val = incomeResourcePerHour;
				Capacity_countable_helper__.Val = capacity;
				_Resource = resource == null ? 0 : resource.Id;
				Zone = zone;
			}
			/// <summary>
			/// Resource link
			/// </summary>
			internal Item Resource { get { return Utils.GetFrom<Item>(Storage.Items, _Resource, "Building"); } }
			
			/// <summary>
			/// Ресурс в час
			/// </summary>
			internal int IncomeResourcePerHour {
				get { return IncomeResourcePerHour_countable_helper__.Val; }
				private set { IncomeResourcePerHour_countable_helper__.Val = value; }
			}
			
			/// <summary>
			/// Ёмкость
			/// </summary>
			internal int Capacity {
				get { return Capacity_countable_helper__.Val; }
				private set { Capacity_countable_helper__.Val = value; }
			}
			bool IIsAllLinksValid.IsAllLinksValid() { if(!Utils.IsGetFromValid<Item>(Storage.Items, _Resource, "Building")) return false; return true; }
		}
		
		/// <summary>
		/// Здание в результате которого открывается данное
		/// </summary>
		internal class NeedBuilding : IIsAllLinksValid
		{
			/// <summary>
			/// Хранилище для доступа к данным
			/// </summary>
			internal readonly Storage Storage;
			private readonly int _Building;
			
			/// <summary>
			/// Constructor from typed Raw type object
			/// </summary>
			internal NeedBuilding(Storage storage, Dictionary<string, object> data)
			{
				Storage = storage;
				_Building = JsonUtils.JsonGetInt("building", data, 0);
			}
			internal NeedBuilding(Storage storage, Building building)
			{
				Storage = storage;
				_Building = building == null ? 0 : building.Id;
			}
			/// <summary>
			/// Building link
			/// </summary>
			internal Building Building { get { return Utils.GetFrom<Building>(Storage.Buildings, _Building, "Building"); } }
			
			bool IIsAllLinksValid.IsAllLinksValid() { if(!Utils.IsGetFromValid<Building>(Storage.Buildings, _Building, "Building")) return false; return true; }
		}
		
		/// <summary>
		/// Сразу открывается при появлении уровня
		/// </summary>
		internal class None
		{
			/// <summary>
			/// Хранилище для доступа к данным
			/// </summary>
			internal readonly Storage Storage;
			
			/// <summary>
			/// Constructor from typed Raw type object
			/// </summary>
			internal None(Storage storage, Dictionary<string, object> data)
			{
				Storage = storage;
			}
			internal None(Storage storage)
			{
				Storage = storage;
			}
		}
		
		/// <summary>
		/// Радар
		/// </summary>
		internal class Radar : IIsAllLinksValid
		{
			/// <summary>
			/// Хранилище для доступа к данным
			/// </summary>
			internal readonly Storage Storage;
			private readonly IntEx PriceCount_countable_helper__ = IntEx.Create();
			private readonly int _PriceItem;
			
			/// <summary>
			/// Constructor from typed Raw type object
			/// </summary>
			internal Radar(Storage storage, Dictionary<string, object> data)
			{
				Storage = storage;
				_PriceItem = JsonUtils.JsonGetInt("priceItem", data, 0);
				PriceCount_countable_helper__.Val = JsonUtils.JsonGetInt("priceCount", data, 0);
			}
			internal Radar(Storage storage, Item priceItem, int priceCount)
			{
				Storage = storage;
				_PriceItem = priceItem == null ? 0 : priceItem.Id;
				PriceCount_countable_helper__.Val = priceCount;
			}
			/// <summary>
			/// PriceItem link
			/// </summary>
			internal Item PriceItem { get { return Utils.GetFrom<Item>(Storage.Items, _PriceItem, "Building"); } }
			
			/// <summary>
			/// Цена в минертале
			/// </summary>
			internal int PriceCount {
				get { return PriceCount_countable_helper__.Val; }
				private set { PriceCount_countable_helper__.Val = value; }
			}
			bool IIsAllLinksValid.IsAllLinksValid() { if(!Utils.IsGetFromValid<Item>(Storage.Items, _PriceItem, "Building")) return false; return true; }
		}
		
		/// <summary>
		/// Склад ресурсов
		/// </summary>
		internal class ResourceStorage
		{
			/// <summary>
			/// Хранилище для доступа к данным
			/// </summary>
			internal readonly Storage Storage;
			
			/// <summary>
			/// Resources
			/// </summary>
			internal readonly List<StorageResource> Resources = new List<StorageResource>();
			
			/// <summary>
			/// Constructor from typed Raw type object
			/// </summary>
			internal ResourceStorage(Storage storage, Dictionary<string, object> data)
			{
				Storage = storage;
				Resources = new List<StorageResource>();
				if (data.ContainsKey("resources"))
				{
					var em__0 = (data["resources"] as Dictionary<string, object>).GetEnumerator();
					while(em__0.MoveNext())
					{
						var val = em__0.Current;
						Resources.Add(new StorageResource(storage, val.Value as Dictionary<string, object>));
					}
				}
			}
			internal ResourceStorage(Storage storage, List<StorageResource> resources)
			{
				Storage = storage;
				Resources = resources;
			}
			
			/// <summary>
			/// Ресурс и его ёмкость
			/// </summary>
			internal class StorageResource : IIsAllLinksValid
			{
				/// <summary>
				/// Хранилище для доступа к данным
				/// </summary>
				internal readonly Storage Storage;
				private readonly int _Resource;
				private readonly IntEx Capacity_countable_helper__ = IntEx.Create();
				
				/// <summary>
				/// Constructor from typed Raw type object
				/// </summary>
				internal StorageResource(Storage storage, Dictionary<string, object> data)
				{
					Storage = storage;
					_Resource = JsonUtils.JsonGetInt("resource", data, 0);
					Capacity_countable_helper__.Val = JsonUtils.JsonGetInt("capacity", data, 0);
				}
				internal StorageResource(Storage storage, Item resource, int capacity)
				{
					Storage = storage;
					_Resource = resource == null ? 0 : resource.Id;
					Capacity_countable_helper__.Val = capacity;
				}
				/// <summary>
				/// Resource link
				/// </summary>
				internal Item Resource { get { return Utils.GetFrom<Item>(Storage.Items, _Resource, "Building"); } }
				
				/// <summary>
				/// Ёмкость
				/// </summary>
				internal int Capacity {
					get { return Capacity_countable_helper__.Val; }
					private set { Capacity_countable_helper__.Val = value; }
				}
				bool IIsAllLinksValid.IsAllLinksValid() { if(!Utils.IsGetFromValid<Item>(Storage.Items, _Resource, "Building")) return false; return true; }
			}
		}
		
		internal class ShootingRange
		{
			/// <summary>
			/// Хранилище для доступа к данным
			/// </summary>
			internal readonly Storage Storage;
			
			/// <summary>
			/// Constructor from typed Raw type object
			/// </summary>
			internal ShootingRange(Storage storage, Dictionary<string, object> data)
			{
				Storage = storage;
			}
			internal ShootingRange(Storage storage)
			{
				Storage = storage;
			}
		}
		
		/// <summary>
		/// Центр поставок
		/// </summary>
		internal class SupplyCenter
		{
			/// <summary>
			/// Хранилище для доступа к данным
			/// </summary>
			internal readonly Storage Storage;
			
			/// <summary>
			/// Предметы
			/// </summary>
			internal readonly List<SupplyItem> Items = new List<SupplyItem>();
			
			/// <summary>
			/// Constructor from typed Raw type object
			/// </summary>
			internal SupplyCenter(Storage storage, Dictionary<string, object> data)
			{
				Storage = storage;
				Items = new List<SupplyItem>();
				if (data.ContainsKey("items"))
				{
					var em__0 = (data["items"] as Dictionary<string, object>).GetEnumerator();
					while(em__0.MoveNext())
					{
						var val = em__0.Current;
						Items.Add(new SupplyItem(storage, val.Value as Dictionary<string, object>));
					}
				}
			}
			internal SupplyCenter(Storage storage, List<SupplyItem> items)
			{
				Storage = storage;
				Items = items;
			}
			
			/// <summary>
			/// Предмет
			/// </summary>
			internal class SupplyItem
			{
				/// <summary>
				/// Хранилище для доступа к данным
				/// </summary>
				internal readonly Storage Storage;
				
				/// <summary>
				/// Ресурсы для поставки
				/// </summary>
				internal readonly List<ItemCount> ItemsRes = new List<ItemCount>();
				
				/// <summary>
				/// Разблокирован
				/// </summary>
				internal readonly bool Unlock;
				
				/// <summary>
				/// Стоимость разблокировки
				/// </summary>
				internal readonly List<ItemCount> UnlockPrice = new List<ItemCount>();
				private readonly IntEx UnlockTime_countable_helper__ = IntEx.Create();
				
				/// <summary>
				/// Constructor from typed Raw type object
				/// </summary>
				internal SupplyItem(Storage storage, Dictionary<string, object> data)
				{
					Storage = storage;
					ItemsRes = new List<ItemCount>();
					if (data.ContainsKey("itemsRes"))
					{
						var em__0 = (data["itemsRes"] as Dictionary<string, object>).GetEnumerator();
						while(em__0.MoveNext())
						{
							var val = em__0.Current;
							ItemsRes.Add(new ItemCount(storage, val.Value as Dictionary<string, object>));
						}
					}
					Unlock = JsonUtils.JsonGet<bool>("unlock", data, false);
					UnlockPrice = new List<ItemCount>();
					if (data.ContainsKey("unlockPrice"))
					{
						var em__1 = (data["unlockPrice"] as Dictionary<string, object>).GetEnumerator();
						while(em__1.MoveNext())
						{
							var val = em__1.Current;
							UnlockPrice.Add(new ItemCount(storage, val.Value as Dictionary<string, object>));
						}
					}
					UnlockTime_countable_helper__.Val = JsonUtils.JsonGetInt("unlockTime", data, 0);
				}
				internal SupplyItem(Storage storage, List<ItemCount> itemsRes, bool unlock, List<ItemCount> unlockPrice, int unlockTime)
				{
					Storage = storage;
					ItemsRes = itemsRes;
					Unlock = unlock;
					UnlockPrice = unlockPrice;
					UnlockTime_countable_helper__.Val = unlockTime;
				}
				/// <summary>
				/// Время разблокировки
				/// </summary>
				internal int UnlockTime {
					get { return UnlockTime_countable_helper__.Val; }
					private set { UnlockTime_countable_helper__.Val = value; }
				}
				
				/// <summary>
				/// Предмет и его количество
				/// </summary>
				internal class ItemCount : IIsAllLinksValid
				{
					/// <summary>
					/// Хранилище для доступа к данным
					/// </summary>
					internal readonly Storage Storage;
					private readonly int _Item;
					private readonly IntEx Count_countable_helper__ = IntEx.Create();
					
					/// <summary>
					/// Constructor from typed Raw type object
					/// </summary>
					internal ItemCount(Storage storage, Dictionary<string, object> data)
					{
						Storage = storage;
						_Item = JsonUtils.JsonGetInt("item", data, 0);
						Count_countable_helper__.Val = JsonUtils.JsonGetInt("count", data, 0);
					}
					internal ItemCount(Storage storage, Item item, int count)
					{
						Storage = storage;
						_Item = item == null ? 0 : item.Id;
						Count_countable_helper__.Val = count;
					}
					/// <summary>
					/// Item link
					/// </summary>
					internal Item Item { get { return Utils.GetFrom<Item>(Storage.Items, _Item, "Building"); } }
					
					/// <summary>
					/// Количество
					/// </summary>
					internal int Count {
						get { return Count_countable_helper__.Val; }
						private set { Count_countable_helper__.Val = value; }
					}
					bool IIsAllLinksValid.IsAllLinksValid() { if(!Utils.IsGetFromValid<Item>(Storage.Items, _Item, "Building")) return false; return true; }
				}
			}
		}
		
		/// <summary>
		/// Турель
		/// </summary>
		internal class Turel : IIsAllLinksValid
		{
			/// <summary>
			/// Хранилище для доступа к данным
			/// </summary>
			internal readonly Storage Storage;
			private readonly IntEx Dps_countable_helper__ = IntEx.Create();
			private readonly IntEx Radius_countable_helper__ = IntEx.Create();
			private readonly IntEx ShotInterval_countable_helper__ = IntEx.Create();
			private readonly int _Unit;
			private readonly IntEx UiReloadChance_countable_helper__ = IntEx.Create();
			/// <summary>
			/// Звук выстрела
			/// </summary>
			internal readonly string SoundShot;
			
			/// <summary>
			/// Constructor from typed Raw type object
			/// </summary>
			internal Turel(Storage storage, Dictionary<string, object> data)
			{
				Storage = storage;
				Dps_countable_helper__.Val = JsonUtils.JsonGetInt("dps", data, 0);
				Radius_countable_helper__.Val = JsonUtils.JsonGetInt("radius", data, 0);
				ShotInterval_countable_helper__.Val = JsonUtils.JsonGetInt("shotInterval", data, 0);
				_Unit = JsonUtils.JsonGetInt("unit", data, 0);
				UiReloadChance_countable_helper__.Val = JsonUtils.JsonGetInt("uiReloadChance", data, 0);
				SoundShot = JsonUtils.JsonGet<string>("soundShot", data, string.Empty);
			}
			internal Turel(Storage storage, int dps, int radius, int shotInterval, Unit unit, int uiReloadChance, string soundShot)
			{
				Storage = storage;
				Dps_countable_helper__.Val = dps;
				Radius_countable_helper__.Val = radius;
				ShotInterval_countable_helper__.Val = shotInterval;
				_Unit = unit == null ? 0 : unit.Id;
				UiReloadChance_countable_helper__.Val = uiReloadChance;
				SoundShot = soundShot;
			}
			/// <summary>
			/// Урон в секунду
			/// </summary>
			internal int Dps {
				get { return Dps_countable_helper__.Val; }
				private set { Dps_countable_helper__.Val = value; }
			}
			
			/// <summary>
			/// радиус обстрела
			/// </summary>
			internal int Radius {
				get { return Radius_countable_helper__.Val; }
				private set { Radius_countable_helper__.Val = value; }
			}
			
			internal int ShotInterval {
				get { return ShotInterval_countable_helper__.Val; }
				private set { ShotInterval_countable_helper__.Val = value; }
			}
			
			/// <summary>
			/// Шанс перезарядки
			/// </summary>
			internal int UiReloadChance {
				get { return UiReloadChance_countable_helper__.Val; }
				private set { UiReloadChance_countable_helper__.Val = value; }
			}
			/// <summary>
			/// Unit link
			/// </summary>
			internal Unit Unit { get { return Utils.GetFrom<Unit>(Storage.Units, _Unit, "Building"); } }
			
			bool IIsAllLinksValid.IsAllLinksValid() { if(!Utils.IsGetFromValid<Unit>(Storage.Units, _Unit, "Building")) return false; return true; }
		}
		
		/// <summary>
		/// Оружейный завод
		/// </summary>
		internal class Workshop
		{
			/// <summary>
			/// Хранилище для доступа к данным
			/// </summary>
			internal readonly Storage Storage;
			
			/// <summary>
			/// Список предоставляемых для крафта предметов
			/// </summary>
			internal readonly List<WorkshopItem> Items = new List<WorkshopItem>();
			
			/// <summary>
			/// Constructor from typed Raw type object
			/// </summary>
			internal Workshop(Storage storage, Dictionary<string, object> data)
			{
				Storage = storage;
				Items = new List<WorkshopItem>();
				if (data.ContainsKey("items"))
				{
					var em__0 = (data["items"] as Dictionary<string, object>).GetEnumerator();
					while(em__0.MoveNext())
					{
						var val = em__0.Current;
						Items.Add(new WorkshopItem(storage, val.Value as Dictionary<string, object>));
					}
				}
			}
			internal Workshop(Storage storage, List<WorkshopItem> items)
			{
				Storage = storage;
				Items = items;
			}
			
			/// <summary>
			/// Предмет
			/// </summary>
			internal class WorkshopItem : IIsAllLinksValid
			{
				/// <summary>
				/// Хранилище для доступа к данным
				/// </summary>
				internal readonly Storage Storage;
				private readonly int _Item;
				
				/// <summary>
				/// Constructor from typed Raw type object
				/// </summary>
				internal WorkshopItem(Storage storage, Dictionary<string, object> data)
				{
					Storage = storage;
					_Item = JsonUtils.JsonGetInt("item", data, 0);
				}
				internal WorkshopItem(Storage storage, Item item)
				{
					Storage = storage;
					_Item = item == null ? 0 : item.Id;
				}
				/// <summary>
				/// Item link
				/// </summary>
				internal Item Item { get { return Utils.GetFrom<Item>(Storage.Items, _Item, "Building"); } }
				
				bool IIsAllLinksValid.IsAllLinksValid() { if(!Utils.IsGetFromValid<Item>(Storage.Items, _Item, "Building")) return false; return true; }
			}
		}
		
		/// <summary>
		/// Зрк
		/// </summary>
		internal class Zrk
		{
			/// <summary>
			/// Хранилище для доступа к данным
			/// </summary>
			internal readonly Storage Storage;
			private readonly IntEx AfterShotCooldownTime_countable_helper__ = IntEx.Create();
			
			/// <summary>
			/// Constructor from typed Raw type object
			/// </summary>
			internal Zrk(Storage storage, Dictionary<string, object> data)
			{
				Storage = storage;
				AfterShotCooldownTime_countable_helper__.Val = JsonUtils.JsonGetInt("afterShotCooldownTime", data, 0);
			}
			internal Zrk(Storage storage, int afterShotCooldownTime)
			{
				Storage = storage;
				AfterShotCooldownTime_countable_helper__.Val = afterShotCooldownTime;
			}
			/// <summary>
			/// Время до пуска
			/// </summary>
			internal int AfterShotCooldownTime {
				get { return AfterShotCooldownTime_countable_helper__.Val; }
				private set { AfterShotCooldownTime_countable_helper__.Val = value; }
			}
		}
	}
}
