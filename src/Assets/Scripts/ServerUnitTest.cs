/*
 * Produces canned server replies locally for "set_user_data", "get_enemy_list", "start_fight" and
 * "fight_result", building each JSON reply with GameClient's output helpers. Any other request
 * type gets an empty response that is still marked successful. The reply is delivered through the
 * callback after a 0.5 s coroutine when an instance has run Start, and synchronously otherwise.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using UnityEngine;
using System.Collections;
using Debug = UnityEngine.Debug;

using Assets.Plugins.Common;

namespace Evolution.Client
{
    public class ServerUnitTest : MonoBehaviour
    {
        /// <summary>
        /// Set in Start; until a component has started, Execute calls its callback synchronously.
        /// </summary>
        static ServerUnitTest I { get; set; }
        void Start()
        {
            I = this;
        }

        /// <summary>
        /// WaitForSeconds uses scaled game time, so the 0.5 s delay stretches or pauses with
        /// Time.timeScale.
        /// </summary>
        IEnumerator DoExecuteCall(string response, bool success, object data, ExecuteTestFinishedEvent onExecuteTestFinished)
        {
            yield return new WaitForSeconds(0.5f);
            onExecuteTestFinished(response, success, data);
        }

        public delegate void ExecuteTestFinishedEvent(string response, bool success, object data);

        public static void Execute(string method, string request, string requestType, string haskKey, byte[] contentBytes, object data, ExecuteTestFinishedEvent onExecuteTestFinished)
        {
            // A null body becomes an empty string, which the log then reports as "null" instead of
            // a length.
            string content = contentBytes == null ? string.Empty : Encoding.UTF8.GetString(contentBytes);
            Utils.Log("ServerUnitTest.Execute method=" + method + " request=" + request + " requestType=" + requestType + " contentBytes=" + ((content != string.Empty) ? content.Length.ToString() : "null"));

            string response = string.Empty;
            bool success = true;

            // Parsed request body; only "start_fight" reads from it.
            Dictionary<string, object> dict = GameClient.GetInput(content);

            switch (requestType)
            {
                case "set_user_data":
                {
                    JsonSaver save = GameClient.BeginOutput();
                    save.Add("result", "ok");
                    save.Add("raiting", 80);
                    response = GameClient.EndOutput(save);
                } break;

                case "get_enemy_list":
                {
                    JsonSaver save = GameClient.BeginOutput();
                    JsonSaver array = save.AddList("opponents");
                    // Ten opponents with uid, level, reward and rank all equal to the index 0
                    // through 9; Random.Range with int bounds excludes 2, so "near" is true about
                    // half the time.
                    for (int i = 0; i < 10; i++)
                    {
                        JsonSaver p = array.AddListElement();
                        p.Add("uid", i);
                        p.Add("near", UnityEngine.Random.Range(0, 2) == 1);
                        p.Add("name", "player" + i);
                        p.Add("level", i);
                        p.Add("reward", i);
                        p.Add("rank", i);
                    }
                    response = GameClient.EndOutput(save);
                } break;

                case "start_fight":
                {
                    // The opponent id is echoed back as "enemy", while enemy_data is filled from
                    // the local player's own WriteToText output.
                    int opponentId = (int)JsonUtils.JsonGetInt("opponentId", dict);
                    JsonSaver save = GameClient.BeginOutput();
                    save.Add("enemy", opponentId);
                    save.Add("fight_id", 100);
                    save.Add("enemy_data", ModelGame.I.Client.Player.WriteToText());
                    response = GameClient.EndOutput(save);
                } break;

                case "fight_result":
                {
                    JsonSaver save = GameClient.BeginOutput();
                    save.Add("raiting", 100);
                    response = GameClient.EndOutput(save);
                } break;
            }


            // Without an instance there is no object to run the coroutine, so the reply is
            // delivered inside this call.
            if (I != null)
            {
                I.StartCoroutine(I.DoExecuteCall(response, success, data, onExecuteTestFinished));
            }
            else
            {
                onExecuteTestFinished(response, success, data);
            }
        }
    }
}
