/*
 * Requests a change to or a read of the user's shield time through a "set_user_shield" command
 * sent to the income URL: AddShieldTime sends the seconds to add, while GetShieldTime sends 0.
 * Each kind may have only one request in flight, tracked by its field, and both share one
 * completion callback. That callback clears both fields, reads server_time, shield_time and status
 * from the reply, and either sets the radar's shield end time or reports a get or set failure to
 * the radar.
 */
using System;
using System.Collections.Generic;
using Assets.Plugins.Common;
using Yarx;
using Evolution.GameModel;
using Yarx.Collections;

namespace Evolution.Client
{
    class ShieldTimeProxy : EntityProxy
    {
        private ServerCommand _commandAddShieldTime;
        private ServerCommand _commandGetShieldTime;

        public ShieldTimeProxy(GameClient client) : base(client) { }

        public void AddShieldTime(TimeSpan addTime)
        {
            // Ignored while an earlier add is still pending; the callback clears the field.
            if (_commandAddShieldTime != null) { return; }
            Tuple<string, string>[] param = new Tuple<string, string>[]
            {
                Tuple.Create("add_shield_time", ((int)addTime.TotalSeconds).ToString())
            };
            _commandAddShieldTime = Client.Server.RequestPost("incomeUrl", "set_user_shield", param, null, this.OnAddShieldTimeFinished);
        }

        public void GetShieldTime()
        {
            if (_commandGetShieldTime != null) { return; }
            Tuple<string, string>[] param = new Tuple<string, string>[]
            {
                Tuple.Create("add_shield_time", 0.ToString())
            };
            _commandGetShieldTime = Client.Server.RequestPost("incomeUrl", "set_user_shield", param, null, this.OnAddShieldTimeFinished);
        }

        void OnAddShieldTimeFinished(ServerCommand msg)
        {
            // Nothing is pending, so there is nothing to report.
            if (_commandAddShieldTime == null && _commandGetShieldTime == null) {return;}
            // Records whether a get was pending before both fields are cleared; this picks which
            // failure method the radar receives.
            var cg = _commandGetShieldTime != null;
            _commandAddShieldTime = null;
            _commandGetShieldTime = null;
            var radar = ModelGame.I.GetRadar(true);
            if (msg.State == ServerCommand.StateE.Successs)
            {
                var responseData = msg.ResponseData;

                // double.MinValue marks a missing key. Success requires both times to be present,
                // status above 0 and a radar; shield_time is read as a Unix timestamp.
                var serverTime = JsonUtils.JsonGetDouble("server_time", responseData, double.MinValue);
                var shieldTime = JsonUtils.JsonGetDouble("shield_time", responseData, double.MinValue);
                int statuc = JsonUtils.JsonGetInt("status", responseData, -1);
                if (serverTime != double.MinValue && shieldTime != double.MinValue && statuc > 0 && radar != null)
                {
                    radar.SetServerShieldTime(Utils.CreateFromUnixTime(shieldTime));
                }
                else
                {
                    if (radar != null)
                    {
                        if (cg) {radar.GetShieldTimeFailed();}
                        else {radar.SetShieldTimeFailed();}
                    }
                }
            }
            else
            {
                if (radar != null)
                {
                    if (cg) {radar.GetShieldTimeFailed();}
                    else {radar.SetShieldTimeFailed();}
                }
            }
        }

        /// <summary>
        /// The proxy keeps no state to save or load.
        /// </summary>
        protected override void Write(JsonSaver save)
        {
        }

        protected override void Read(Dictionary<string, object> json)
        {
        }
    }
}
