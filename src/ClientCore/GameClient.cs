/*
 * Central client object that owns the server interface, the PVP models and the player proxies, and
 * tracks the connection state reported by the auth server. Each Update first syncs that state,
 * then ticks Server, PVP and ForceOutPVP in that order. When the state changes to Connected, the
 * server is told to run its next execution. Static helpers turn a JsonSaver tree into text and
 * back, and EntityProxy relies on them. Write and Read store PVP and ForceOutPVP together under a
 * single "pvp" dictionary.
 */
using System.Collections.Generic;

using System;
using Yarx;
using Assets.Plugins.Common;
using Assets.Plugins.GameModel;
using static Assets.Plugins.GameModel.ModelWarehouse;
using Assets.Plugins.GameModel.PVP;

namespace Evolution.Client
{
    public class GameClient : IDisposable
    {
        public const string cServerIncomeUrlAlias = "incomeUrl";

        public enum StateE
        {
            Connected,
            Disconnected,
        }

        public StateE State { get; private set; }

        public string ServerIncomeUrl
        {
            get { return ModelGame.Pathes.PVPUrl; }
        }

        public int UserId
        {
            get
            {
                // Returns -1 when the auth server has no user id, and 0 when the id is not a valid
                // integer, because TryParse sets its output to zero on failure.
                if (ModelGame.I.AuthServer.UserId != null)
                {
                    int userId;
                    int.TryParse(ModelGame.I.AuthServer.UserId, out userId);
                    return userId;
                }
                return -1;
            }
        }

        public string UserCountry
        {
            get { return Assets.Plugins.Common.UnityApi.Country; }
        }

        public string AuthData
        {
            get { return ModelGame.I.AuthServer.GetTokensJsonText(); }
        }

        public int UserFlagId
        {
            get
            {
                var flag = ModelGame.I.GetActiveFlag();
                // Returns -1 when there is no active flag.
                return flag == null ? -1 : flag.Item.Id;
            }
        }

        public static JsonSaver BeginOutput()
        {
            var main = new Dictionary<string, object>();
            // Call this first to get a root saver over an empty dictionary, fill it in, then pass
            // it to EndOutput to get the text.
            var save = JsonSaver.CreateRoot(main);
            return save;
        }

        public static string EndOutput(JsonSaver save, bool secretCode = false)
        {
            // When secretCode is true, an "appId" entry is added to the root before serialization,
            // so it appears in the output text.
            if (secretCode)
                save.Add("appId", SecretCode);
            var text = MiniJSON.Json.Serialize(save.Root);
            return text;
        }

        public static Dictionary<string, object> GetInput(string text)
        {
            // The cast requires the top-level JSON value to be an object, so an array or scalar
            // there throws InvalidCastException.
            var main = (Dictionary<string, object>)MiniJSON.Json.Deserialize(text);
            return main;
        }

        public static string SecretCode { get { return "123"; } }

        /// <summary>link to user of common server</summary>
        public readonly ServerInterface Server;

        /// <summary>model of game pvp</summary>
        public readonly ModelPVP PVP;

        internal readonly ModelForceOutPVP ForceOutPVP;

        public readonly PlayerProxy Player;

        internal readonly ShieldTimeProxy ShieldTime;

        public GameClient()
        {
            // Each component receives this client, and the server is created first.
            Server = new ServerInterface(this);
            PVP = new ModelPVP(this);
            Player = new PlayerProxy(this);
            ShieldTime = new ShieldTimeProxy(this);
            ForceOutPVP = new ModelForceOutPVP(this);

            // The client starts Disconnected and becomes Connected only when Update sees the auth
            // server connected.
            State = StateE.Disconnected;
        }

        public void Dispose()
        {
            Utils.Dispose(PVP);
            Utils.Dispose(ForceOutPVP);
        }

        public void Update(float deltaTime)
        {
            if (ModelGame.I.AuthServer.State == FriendsWinsServer.StateE.Connected)
            {
                ChangeState(StateE.Connected);
            }
            else
            {
                ChangeState(StateE.Disconnected);
            }

            Server.Update(deltaTime);
            PVP.Update(deltaTime);
            ForceOutPVP.Update(deltaTime);
        }

        public void PostState()
        {
            Player.Post();
        }
        
        public void Reset()
        {
            State = StateE.Disconnected;
            PVP.Reset();
            ForceOutPVP.Reset(null, false);
        }

        private void ChangeState(StateE state)
        {
            // Acting only on a real change means NextExecution runs once per switch to Connected,
            // not every frame. Reset sets Disconnected directly, so the next Update while still
            // connected triggers it again.
            if (State != state)
            {
                State = state;
                switch (state)
                {
                    case StateE.Connected:
                        Server.NextExecution();
                        break;
                }
            }
        }
        
        public void Write(JsonSaver save)
        {
            // PVP and ForceOutPVP write into the same nested "pvp" dictionary.
            JsonSaver pvpSave = save.AddDict("pvp");
            PVP.Write(pvpSave);
            ForceOutPVP.Write(pvpSave);
        }
        

        public void Read(Dictionary<string, object> json)
        {
            // A null document leaves both models unchanged.
            if (json == null)
                return;
            Dictionary<string, object> jsonPVP = JsonUtils.JsonGetHashtableNT("pvp", json);

            PVP.Read(jsonPVP);
            ForceOutPVP.Read(jsonPVP);
        }        
    }
}
