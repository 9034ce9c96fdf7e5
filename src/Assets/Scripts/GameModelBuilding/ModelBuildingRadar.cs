/*
 * Tracks when the player's shield ends, as reported by the server, against the latest internet
 * time from a shared stream, and lets the player buy more shield time with warehouse resources.
 * The constructor subscribes to the internet time stream. OnInternetTime asks the server for the
 * shield end time once the radar is idle, online and in the Normal building state. BuyShieldTime
 * reserves the price, sends the add request and waits. SetServerShieldTime, GetShieldTimeFailed
 * and SetShieldTimeFailed are the server callbacks that return the radar to idle. Resources are
 * taken only on confirmation. Dispose releases the subscriptions.
 */
using System;
using System.Collections.Generic;
using Assets.Plugins.Common;
using Assets.Plugins.GameModel;
using Evolution.Protocols.Locations;
using static ServerData.Building;
using UnityEngine;
using Yarx;
using Yarx.Collections;
using Random = UnityEngine.Random;

namespace Evolution.GameModel {
    class ModelBuildingRadar : ModelBuilding, IDisposable {
        /// <summary>
        /// The only transaction state declared here, SendAddShieldTime, is not read or written in
        /// this class.
        /// </summary>
        enum BuyTransactionStatE {
            None, 
            SendAddShieldTime, 
        }

        /// <summary>
        /// Says which server reply the radar is waiting for. None means idle, and user actions are
        /// allowed only then.
        /// </summary>
        enum RadarStateE {
            None, 
            WaitGetShieldTimeFromServer, 
            WaitAddShieldTime, 
        }

        /// <summary>
        /// Holds the reserved shield price between a successful BuyShieldTime and the server's
        /// answer. Null means no purchase is pending.
        /// </summary>
        ModelWarehouse.TakeResourceTransaction _buyShieldTimeTransaction;

        /// <summary>
        /// In both tuples Item1 says whether the value is currently valid and Item2 holds the last
        /// known time.
        /// </summary>
        Tuple<bool, DateTime> _shieldEndTime = Tuple.Create(false, DateTime.MinValue);
        Tuple<bool, DateTime> _lastInternetTime = Tuple.Create(false, DateTime.MinValue);
        RadarStateE _state;

        public ModelBuildingRadar(BuilderController builder, IEnumerable<ServerData.BuildingOnLocation> data)
            : base(BuildingType.Radar, builder, data) {
            _logPrefix = () => "BUILDINGRADAR";
            LogAction = LogBase.BuildingRadarAspect;
            Log("CONSTRUCT");
            _subscriptions.Add(CommandsStreams.InternetTime.Subscribe(OnInternetTime));
        }

        RadarStateE State {
            get { return _state; }
            // Writes go through here so each real transition is logged, together with the time
            // flags and the building state.
            set {
                if (_state != value) {
                    Log("State change", _state, ">>", (object) value, "_lastInternetTime", _lastInternetTime.Item1, _shieldEndTime.Item1, base.State);
                    _state = value;
                }
            }
        }

        protected override void OnInit() {
            SetExtData();
        }

        void SetExtData() {
            ExtCurrentLevel = CurrentLevel == null ? null : CurrentLevel.Building.Meta as Radar;
            ExtNextLevel = NextLevel == null ? null : NextLevel.Building.Meta as Radar;
        }

        protected override void OnConstructed() {
            SetExtData();
        }

        public Radar ExtCurrentLevel { get; private set; }
        public Radar ExtNextLevel { get; private set; }

        /// <summary>
        /// Returns false and sends a failed StartProduceResponse event when the radar is busy or
        /// either time is unknown. It also returns false, without an event, when the warehouse
        /// cannot cover ShieldPrice.
        /// </summary>
        public bool BuyShieldTime(Transform sender) {
            if (!IsCanInteractWithUser) {
                Utils.LogWarning("OOOOOOOOOOOOO", State, _lastInternetTime.Item1, _shieldEndTime.Item1);
                CommandsStreams.Main.OnNext(new BuildingRadarEvent(this, BuildingRadarEvent.EventTypeE.StartProduceResponse, false, null));
                return false;
            }
            
            _buyShieldTimeTransaction = ModelGame.I.Warehouse.QueryTakeResources(ShieldPrice, String.Empty, sender);
            if (!_buyShieldTimeTransaction.IsCanBeDone) {
                _buyShieldTimeTransaction = null;
                Log("BuyShieldTime !_buyShieldTimeTransaction.IsCanBeDone");
                return false;
            }
            // Set before sending the request, so that SetServerShieldTime and SetShieldTimeFailed
            // recognise the reply as an answer to this purchase.
            _state = RadarStateE.WaitAddShieldTime;
            
            ModelGame.I.Client.ShieldTime.AddShieldTime(ProductTime);
            CommandsStreams.Main.OnNext(new BuildingRadarEvent(this, BuildingRadarEvent.EventTypeE.SendedBuyShieldTimeRequest, true, null));
            
            Log("BuyShieldTime success. Send query to server.");
            return true;
        }

        /// <summary>
        /// Requires the radar to be idle and both the internet time and the shield end time to be
        /// known, so a purchase is never built on stale times.
        /// </summary>
        public bool IsCanInteractWithUser {
            get { return State == RadarStateE.None && _lastInternetTime.Item1 && _shieldEndTime.Item1; }
        }

        /// <summary>
        /// Example: a shield end of 12:30 and an internet time of 12:00 give true. An end of 11:50
        /// gives false, as does an unset MinValue end.
        /// </summary>
        public bool IsShieldEnabled {
            get {
                return _shieldEndTime.Item1 &&
                    _shieldEndTime.Item2 != DateTime.MinValue &&
                    _lastInternetTime.Item1 &&
                    _shieldEndTime.Item2 > _lastInternetTime.Item2;
            }
        }

        /// <summary>
        /// ShieldDuration is read as whole minutes, so a value of 60 gives one hour per purchase.
        /// </summary>
        public TimeSpan ProductTime {
            get { return new TimeSpan(0, ModelGame.I.ServerData.SettingsPvP.ShieldDuration, 0); }
        }

        /// <summary>
        /// Measured against the last internet time, not the local clock. With an end of 12:30 and a
        /// time of 12:00 it returns 30 minutes, and it never returns a negative span.
        /// </summary>
        public TimeSpan TimeLeft {
            get {
                if (_lastInternetTime.Item1 && _shieldEndTime.Item1 && _shieldEndTime.Item2 > _lastInternetTime.Item2) {
                    return _shieldEndTime.Item2 - _lastInternetTime.Item2;
                }
                else {
                    return TimeSpan.Zero;
                }
            }
        }

        /// <summary>
        /// Null when there is no current level metadata.
        /// </summary>
        public Tuple<ServerData.Item, int> ShieldPrice {
            get {
                if (ExtCurrentLevel != null) {
                    return new Tuple<ServerData.Item, int>(ExtCurrentLevel.PriceItem, ExtCurrentLevel.PriceCount);
                }
                return null;
            }
        }

        public bool IsRadarActivating {
            get { return _buyShieldTimeTransaction != null; }
        }

        /// <summary>
        /// Each message replaces the stored internet time, including its availability flag. While a
        /// request is pending, nothing more happens here.
        /// </summary>
        void OnInternetTime(Tuple<bool, DateTime> msg) {
            if (_lastInternetTime.Item1 != msg.Item1) {
                Log("INTERNET TIME availabality changed", _lastInternetTime.Item1, ">>", msg.Item1);
            }
            _lastInternetTime = msg;
            switch (State) {
                case RadarStateE.None: {
		            // Runs only while the shield time is unknown. Going offline during
		            // SetServerShieldTime clears that flag, so the next online tick fetches the
		            // time again.
		            if (!_shieldEndTime.Item1 && _lastInternetTime.Item1 && base.State == ModelBuilding.StateE.Normal) {
			            State = RadarStateE.WaitGetShieldTimeFromServer;
			            ModelGame.I.Client.ShieldTime.GetShieldTime();
		            }
	            }
	
	            break;
                case RadarStateE.WaitAddShieldTime:
                    break;
                case RadarStateE.WaitGetShieldTimeFromServer:
                    break;
            }
        }

        public static void Write(ModelBuildingRadar model, JsonSaver save) {}
        public static void Read(ModelBuildingRadar model, Dictionary<string, object> json) {}

        /// <summary>
        /// Accepted only while a get or add request is pending. Otherwise the reply is logged and
        /// ignored.
        /// </summary>
        internal void SetServerShieldTime(DateTime dateTime) {
            Log("Set server shield time utc=", dateTime, "local=", dateTime.ToLocalTime());
            // The previous state is kept because State is reset to None below, and the buffer
            // still has to tell whether this reply confirms a purchase.
            RadarStateE stateBuffer = State;
            if (State == RadarStateE.WaitAddShieldTime || State == RadarStateE.WaitGetShieldTimeFromServer) {
                State = RadarStateE.None;
                if (_lastInternetTime.Item1) {
                    Log("SetServerShieldTime internet ok _shieldEndTime=", dateTime);
                    _shieldEndTime = Tuple.Create(true, dateTime);
                }
                else {
                    Log("SetServerShieldTime no internet");
                    // Keeps the old date but marks it invalid, which blocks interaction until
                    // OnInternetTime fetches a fresh value.
                    _shieldEndTime = Tuple.Create(false, _shieldEndTime.Item2);
                }
                
                if (stateBuffer == RadarStateE.WaitAddShieldTime) {
                    // The original price is captured before Take and before the transaction is
                    // cleared, so the success event can still report what was paid.
                    var oroginalPrice = _buyShieldTimeTransaction == null ? null : _buyShieldTimeTransaction.OriginalTakeTupleArray;
                    if (_buyShieldTimeTransaction != null) {
                        _buyShieldTimeTransaction.Take();
                        _buyShieldTimeTransaction = null;
                    }
                    
                    ModelGame.I.DoSaveGameImpl(GameSaveContextE.ModelBuildingRadar);
                    CommandsStreams.Main.OnNext(new BuildingRadarEvent(this, BuildingRadarEvent.EventTypeE.StartProduceResponse, true, oroginalPrice));
                }
            }
            else {
                Log("SetServerShieldTime invalid state", State);
            }
        }

        /// <summary>
        /// Returns to idle with the shield time still unknown, so the next online internet time
        /// message retries the request.
        /// </summary>
        internal void GetShieldTimeFailed() {
            Log("Get server shield time failed");
            if (State == RadarStateE.WaitGetShieldTimeFromServer) {
                State = RadarStateE.None;
            }
        }

        /// <summary>
        /// Drops the reserved transaction without calling Take, so nothing is removed from the
        /// warehouse, and reports the failed purchase.
        /// </summary>
        internal void SetShieldTimeFailed() {
            Log("Set server shield time failed");
            if (State == RadarStateE.WaitAddShieldTime) {
                State = RadarStateE.None;
                _buyShieldTimeTransaction = null;
                CommandsStreams.Main.OnNext(new BuildingRadarEvent(this, BuildingRadarEvent.EventTypeE.StartProduceResponse, false, null));
            }
        }

        public void Dispose() {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }
    }
}
