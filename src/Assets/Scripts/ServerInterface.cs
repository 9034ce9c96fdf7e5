/*
 * Queues server commands, sends each as an HTTP request on a thread-pool thread, and hands the
 * results back to the caller's thread through Update. The path is RequestPost, then NewCommand,
 * then NextExecution and Execute, then ExecuteServer, then ExecuteWork on a pool thread, then
 * DoRequest or DoResponse, and finally OnFinished. OnFinished only appends to _finishResults under
 * a lock. Update drains that list about once per second of accumulated time, either requeuing
 * failed commands for another attempt or completing them, and then calls NextExecution again.
 * CommandQueue is changed by NextExecution, CancelRequest and Update, while pool threads touch
 * only _finishResults and a command's _internalData.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Threading;
using UnityEngine;
using System.Text;
using System.Net;
using System.IO;

using GregoryAdam.Base.Security.Hashing;
using Yarx.Collections;

namespace Evolution.Client
{
    public class ServerInterface
    {
        /// <summary>
        /// Bundles the command, its full URL and the optional body bytes so they can pass through
        /// the single object argument of the thread-pool callback.
        /// </summary>
        private class ExecuteWorkData
        {
            public ServerCommand command;
            public string url;
            public byte[] postData;
        }
        /// <summary>
        /// Outcome of one attempt, built off the main thread and held in _finishResults until
        /// Update consumes it; error stays null when OnExecuteTestFinished builds it.
        /// </summary>
        private class CommandFinishResult
        {
            public ServerCommand command;
            public string responseString;
            public bool success;
            public string error;
        }

        #region VRIABLES

        /// <summary>
        /// Matches the 16-byte size of an MD5 digest.
        /// </summary>
        public const int cMD5BytesLength = 16;

        /// <summary>
        /// Adds up deltaTime in Update; once it passes 1 the results are flushed and it is reset to
        /// 0.
        /// </summary>
        private float _finishResultsTime;
        /// <summary>
        /// Worker threads append here through OnFinished and Update reads and clears it; both lock
        /// on this list.
        /// </summary>
        private List<CommandFinishResult> _finishResults = new List<CommandFinishResult>();

        MD5 _md5;
        public readonly GameClient Client;

        #endregion
        #region .PROPERTIES

        /// <summary>
        /// Upper bound on commands in the Executing state; the constructor sets it to 1, so by
        /// default requests go out one at a time.
        /// </summary>
        public int CommandExecutionMax { get; set; }

        /// <summary>
        /// Scans the whole queue on every read. Execute marks a command Executing before it
        /// returns, so a command started earlier in the same NextExecution pass is already counted
        /// when the next one is checked.
        /// </summary>
        public int CommandExecutionCurrent
        {
            get
            {
                int cnt = 0;
                CommandQueue.ForEach(delegate(ServerCommand a) { if (a.State == ServerCommand.StateE.Executing) cnt++; });
                return cnt;
            }
        }

        /// <summary>
        /// Holds both queued and executing commands; a command leaves when Update completes it,
        /// when NextExecution times it out, or when CancelRequest runs.
        /// </summary>
        public List<ServerCommand> CommandQueue { get; private set; }

        #endregion
        #region .METHODS

        public ServerInterface(GameClient client)
        {
            Client = client;
            _md5 = new MD5();

            CommandExecutionMax = 1;
            CommandQueue = new List<ServerCommand>();
        }

        /// <summary>
        /// Joins pairs as key=value with '&amp;', escaping only the values; for example
        /// act=start_fight and opponentId=7 give "act=start_fight&amp;opponentId=7". Keys added
        /// twice collapse into one pair whose value is the comma-joined list, such as "1,2".
        /// </summary>
        string CreateQueryString(NameValueCollection paramList)
        {
            if (paramList.Count == 0) return string.Empty;
            string s = string.Empty;
            for (int i = 0; i < paramList.Count; ++i)
            {
                if (i > 0) s += "&";
                s += paramList.Keys[i] + "=" + WWW.EscapeURL(paramList[i]);
            }
            return s;
        }

        NameValueCollection ParseQueryString(string text)
        {
            return null;
        }

        /// <summary>
        /// Stamps AttemptTime at enqueue so that the QueueTimeout check in NextExecution counts
        /// from this moment.
        /// </summary>
        void NewCommand(ServerCommand command)
        {
            command.AttemptTime = Time.time;
            CommandQueue.Add(command);
        }

        /// <summary>
        /// Builds the JSON envelope. UserId is quoted, while AuthData and content are inserted as
        /// raw JSON text without escaping. For example, uid "42", auth "{}" and null content give
        /// {"uid": "42", "auth": {} }, and content [1] adds , "user_data": [1]. haskKey receives an
        /// MD5 digest of the same UTF-8 bytes.
        /// </summary>
        private void PrepareContent(string content, out byte[] byteArray, out string haskKey)
        {
            string json = string.Format("{{\"uid\": \"{0}\", \"auth\": {1} {2}}}", Client.UserId, Client.AuthData, content == null ? string.Empty : string.Format(", \"user_data\": {0}", content));

            byteArray = Encoding.UTF8.GetBytes(json);

            byte[] key = _md5.Hash(byteArray);
            haskKey = Encoding.UTF8.GetString(key);
        }
        /// <summary>
        /// Writes the body first; if that throws, a failed result carrying the exception message is
        /// queued and no response is read. Otherwise reading continues on the same worker thread.
        /// </summary>
        void DoRequest(ServerCommand command, HttpWebRequest request, byte[] postData)
        {
            try
            {
                Stream requestStream = request.GetRequestStream();
                requestStream.Write(postData, 0, postData.Length);
                requestStream.Close();
            }
            catch (Exception ex)
            {
                CommandFinishResult result = new CommandFinishResult();
                result.command = command;
                result.responseString = string.Empty;
                result.success = false;
                result.error = ex.Message;
                OnFinished(result);
                return;
            }
            DoResponse(command, request);
        }
        /// <summary>
        /// GetResponse blocks this worker thread, and any exception it throws, including the
        /// WebException raised for HTTP error statuses, marks the attempt as failed. The inner try
        /// lets a read failure still close the response.
        /// </summary>
        void DoResponse(ServerCommand command, HttpWebRequest request)
        {
            string responseString = string.Empty;
            bool success = true;
            string error = string.Empty;

            try
            {
                HttpWebResponse response = (HttpWebResponse)request.GetResponse();
                try
                {
                    Stream responseStream = response.GetResponseStream();
                    StreamReader reader = new StreamReader(responseStream);
                    responseString = reader.ReadToEnd();

                    reader.Close();
                    responseStream.Close();

                }
                catch (Exception ex)
                {
                    error = ex.Message;
                    success = false;
                }
                response.Close();
            }
            catch (Exception ex)
            {
                error = ex.Message;
                success = false;
            }

            CommandFinishResult result = new CommandFinishResult();
            result.command = command;
            result.responseString = responseString;
            result.success = success;
            result.error = error;

            // Runs on the worker thread even for failed attempts, where responseString is empty.
            ParseCheater(result.responseString);
            OnFinished(result);
        }

        /// <summary>
        /// Copies the "changed" flag from the response JSON into ModelGame.I.IsCheater. If parsing
        /// or lookup throws, the exception is discarded and the flag keeps its previous value.
        /// </summary>
        private void ParseCheater(string data)
        {
            try
            {
                Dictionary<string, object> dic = JsonUtils.DeserializeAlwaysDict(data);

                bool isCheater = JsonUtils.JsonGetBool("changed", dic);
                ModelGame.I.IsCheater = isCheater;
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Runs on a pool thread.
        /// </summary>
        void ExecuteWork(object state)
        {
            ExecuteWorkData data = (ExecuteWorkData)state;

            HttpWebRequest request = (HttpWebRequest)WebRequest.Create(data.url);
            request.Method = data.command.GetMethod();

            // Storing the request lets TerminateRequest abort it from the main thread.
            data.command._internalData = request;

            request.KeepAlive = false;
            request.Credentials = CredentialCache.DefaultCredentials;
            request.ContentType = "application/x-www-form-urlencoded";

            const int Timeout = 5000;
            // 5000 ms applies both to waiting for the response or request stream and to each
            // stream read or write.
            request.Timeout = request.ReadWriteTimeout = Timeout;

            // A command with a body writes it and then reads the reply; a command without one only
            // reads.
            if (data.postData != null)
            {
                DoRequest(data.command, request, data.postData);
            }
            else
            {
                DoResponse(data.command, request);
            }
        }
        void ExecuteServer(ServerCommand command)
        {
            string method = command.GetMethod();
            // The literal request name "incomeUrl" is swapped for Client.ServerIncomeUrl; any
            // other Request string is used as the URL itself.
            string url = command.Request == "incomeUrl" ? Client.ServerIncomeUrl : command.Request;
            byte[] postData = null;

            NameValueCollection paramList = new NameValueCollection();
            // Because "act" is always added, the count check below always passes and the query is
            // always appended with '&', so the base URL must already contain its own query start.
            paramList.Add("act", command.RequestType);

            if (command.RequestParams != null)
            {
                for (int i = 0; i < command.RequestParams.Length; i++)
                {
                    paramList.Add(command.RequestParams[i].Item1, command.RequestParams[i].Item2);
                }
            }

            if (method == "POST")
            {
                string md5Key;

                // A command whose method is "POST" is cast to PostCommand to reach its Content;
                // any other type would throw InvalidCastException.
                PrepareContent(((PostCommand)command).Content, out postData, out md5Key);
            }

            if (paramList.Count > 0)
                url += "&" + CreateQueryString(paramList);

            ExecuteWorkData data = new ExecuteWorkData { command = command, url = url, postData = postData };

            Utils.Log("ExecuteServer method=" + method + " url=" + url + " requestType=" + command.RequestType + " contentBytes=" + (postData == null ? "null" : postData.Length.ToString()));

            // Returns at once; the network work and the OnFinished call happen later on a pool
            // thread.
            ThreadPool.QueueUserWorkItem(ExecuteWork, data);
        }

        /// <summary>
        /// Adapts the ServerUnitTest callback so that test results enter _finishResults just like
        /// network results.
        /// </summary>
        void OnExecuteTestFinished(string response, bool success, object data)
        {
            CommandFinishResult result = new CommandFinishResult();
            result.command = (ServerCommand)data;
            result.responseString = response;
            result.success = success;
            OnFinished(result);
        }
        /// <summary>
        /// Builds the same envelope as ExecuteServer and passes it to ServerUnitTest.Execute
        /// instead of the network.
        /// </summary>
        void ExecuteTest(ServerCommand command)
        {
            string method = command.GetMethod();

            byte[] postDataBytes = null;
            string keyMd5 = string.Empty;
            if (method == "POST")
            {
                PrepareContent(((PostCommand)command).Content, out postDataBytes, out keyMd5);
            }

            ServerUnitTest.Execute(method, command.Request, command.RequestType, keyMd5, postDataBytes, command, OnExecuteTestFinished);
        }

        /// <summary>
        /// AttemptCount is raised before sending, so Update's test counts the attempt just made.
        /// With a MaxAttemptCount of 2, the first failure leaves 1 &lt; 2 and the command is
        /// requeued; the second leaves 2 and the command is delivered as failed.
        /// </summary>
        void Execute(ServerCommand command)
        {
            command.AttemptCount++;
            command.State = ServerCommand.StateE.Executing;

            ExecuteServer(command);
        }
        /// <summary>
        /// Makes one pass over the queue. A queued command starts only while the client is
        /// Connected, below the cap and passing CheckAttempt; started commands return false and
        /// stay queued. A queued command that cannot start and has waited longer than QueueTimeout
        /// is aborted, finished with false on this thread and removed. For example, with
        /// AttemptTime 10, a now of 15.5 and a timeout of 5, 5.5 &gt; 5 removes it.
        /// </summary>
        public void NextExecution()
        {
            CommandQueue.RemoveAll(cmd =>
            {
                if (Client.State == GameClient.StateE.Connected && CommandExecutionCurrent < CommandExecutionMax && cmd.State == ServerCommand.StateE.Queued && cmd.CheckAttempt())
                {
                    Execute(cmd);
                }
                else if (cmd.State == ServerCommand.StateE.Queued && Time.time - cmd.AttemptTime > cmd.QueueTimeout)
                {
                    TerminateRequest(cmd);
                    cmd.OnFinished(false);
                    return true;
                }

                return false;
            });
        }

        /// <summary>
        /// Called from pool threads or from a coroutine, hence the lock.
        /// </summary>
        void OnFinished(CommandFinishResult result)
        {

            lock (_finishResults)
            {
                _finishResults.Add(result);
            }
        }

        /// <summary>
        /// Creates and enqueues the command, then immediately tries to start it; the returned
        /// command can be passed to CancelRequest. Times are in seconds of Time.time.
        /// </summary>
        public PostCommand RequestPost(string request, string requestType, Tuple<string, string>[] requestParams, string content, Action<ServerCommand> onFinished, int attemptCount = 1, float attemptPeriod = 1f, float queueTimeout = 5f)
        {
            PostCommand command = new PostCommand(request, requestType, requestParams, content, onFinished, attemptCount, attemptPeriod, queueTimeout);
            NewCommand(command);
            NextExecution();
            return command;
        }

        public GetCommand RequestGet(string request, string requestType)
        {
            return null;
        }

        /// <summary>
        /// Aborting makes the worker's pending stream or response call throw, so that worker still
        /// queues a failed result.
        /// </summary>
        void TerminateRequest(ServerCommand command)
        {
            if (command._internalData != null)
            {
                ((HttpWebRequest)command._internalData).Abort();
                command._internalData = null;
            }
        }

        /// <summary>
        /// Marks the command Canceled so a later result is not requeued; that result still reaches
        /// the completion branch of Update, which calls the command's OnFinished.
        /// </summary>
        public void CancelRequest(ServerCommand command)
        {
            TerminateRequest(command);
            CommandQueue.Remove(command);
            command.State = ServerCommand.StateE.Canceled;
        }

        public void Update(float deltaTime)
        {
            // With 0.4 s frames the total goes 0.4, 0.8, 1.2, so the third frame flushes, and the
            // 0.2 above 1 is dropped on reset.
            if ((_finishResultsTime += deltaTime) > 1)
            {
                _finishResultsTime = 0;

                // The lock is held while callbacks run, so worker threads calling OnFinished wait
                // until the flush ends.
                lock (_finishResults)
                {
                    foreach (var result in _finishResults)
                    {
                        Utils.Log("command.OnFinished requestType=" + result.command.RequestType + " response=" + result.responseString + " error=" + result.error);
                        if (!result.success && result.command.AttemptCount < result.command.MaxAttemptCount && result.command.State != ServerCommand.StateE.Canceled)
                        {
                            // Resetting AttemptTime restarts the queue timeout; the NextExecution
                            // call at the end may start the command again, subject to
                            // CheckAttempt.
                            result.command.State = ServerCommand.StateE.Queued;
                            result.command.AttemptTime = Time.time;
                        }
                        else
                        {
                            // Set even on failure, when it is an empty string or whatever the test
                            // path returned.
                            result.command.Response = result.responseString;

                            result.command._internalData = null;
                            CommandQueue.Remove(result.command);

                            try
                            {
                                result.command.OnFinished(result.success);
                            }
                            catch (Exception ex)
                            {
                                // Clearing before rethrowing keeps results already delivered from
                                // being delivered again; the rest of this batch is dropped and
                                // NextExecution is skipped for this call.
                                _finishResults.Clear();
                                throw new Exception("ServerInterface.Response failed " + ex.Message + " json=" + result.responseString, ex);
                            }
                        }
                    }
                    _finishResults.Clear();
                }

                // Starts requeued commands and uses slots freed by completed ones.
                NextExecution();
            }
        }

        #endregion
    }
}
