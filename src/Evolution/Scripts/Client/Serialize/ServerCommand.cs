/*
 * Describes one HTTP request to the server, with its retry state and completion callback. A
 * command starts Queued with zero attempts. A caller uses CheckAttempt to decide when to send it,
 * and raises AttemptCount and sets AttemptTime itself, since nothing here changes them. When a
 * reply arrives, the caller passes success to OnFinished, which parses Response and settles the
 * final State before firing OnFinishedEvent. PostCommand carries a body in Content, while
 * GetCommand has none. GetMethod is the only difference between the two.
 */
#region

using System;
using Yarx;
using Yarx.Collections;
using UnityEngine;
using System.Collections.Generic;

#endregion

namespace Evolution.Client
{
    public abstract class ServerCommand
    {
        #region Inner types

        /// <summary>
        /// Successs is the spelling the code uses.
        /// </summary>
        public enum StateE
        {
            Queued,
            Executing,
            Failed,
            Successs,
            Canceled
        }

        #endregion

        #region Properties

        public StateE State { get; set; }
        public string Request { get; set; }
        public string RequestType { get; set; }
        public Tuple<string, string>[] RequestParams { get; set; }
        public string Response { get; set; }
        public Dictionary<string, object> ResponseData { get; set; }
        public Action<ServerCommand> OnFinishedEvent { get; set; }
        public int AttemptCount { get; set; }
        public float AttemptTime { get; set; }
        public int MaxAttemptCount { get; private set; }
        public float AttemptPeriod { get; private set; }

        #endregion

        #region Fields

        /// <summary>
        /// Nothing in this file reads or writes this field.
        /// </summary>
        public object _internalData;
        public readonly float QueueTimeout;

        #endregion

        #region Methods

        public abstract string GetMethod();

        /// <summary>
        /// MaxAttemptCount is set from attemptCount. A value of 0 lifts the attempt limit in
        /// CheckAttempt.
        /// </summary>
        public ServerCommand(string request, string requestType, Tuple<string, string>[] requestParams,
                             Action<ServerCommand> onFinished, int attemptCount, float attemptPeriod,
                             float queueTimeout = 5.0f)
        {
            State = StateE.Queued;
            Request = request;
            RequestType = requestType;
            RequestParams = requestParams;
            OnFinishedEvent = onFinished;
            MaxAttemptCount = attemptCount;
            AttemptPeriod = attemptPeriod;
            QueueTimeout = queueTimeout;
            AttemptCount = 0;
            AttemptTime = 0.0f;
        }

        /// <summary>
        /// A Canceled command keeps its state and its callback is never invoked. Otherwise a failed
        /// request stays Failed even if its response parses. A successful one becomes Failed if
        /// Response is empty, fails to parse, or parses to null.
        /// </summary>
        public void OnFinished(bool successs)
        {
            if (State == StateE.Canceled)
                return;
            State = successs ? StateE.Successs : StateE.Failed;
            if (Response != string.Empty)
            {
                try
                {
                    // Any exception from parsing is swallowed and turned into the Failed state
                    // instead of reaching the caller.
                    ResponseData = GameClient.GetInput(Response);
                }
                catch (Exception)
                {
                    ResponseData = null;
                    State = StateE.Failed;
                }
                if (ResponseData == null)
                    State = StateE.Failed;
            }
            else
            {
                ResponseData = null;
                State = StateE.Failed;
            }
            // The callback runs only after State and ResponseData are final, so it can read both.
            if (OnFinishedEvent != null)
                OnFinishedEvent(this);
        }

        /// <summary>
        /// The first attempt may go at once. Later ones need more than AttemptPeriod seconds since
        /// AttemptTime. For example, with period 2, AttemptTime 10 and Time.time 11.5, the gap is
        /// 1.5, so the result is false. With MaxAttemptCount 3 and AttemptCount 3, the result is
        /// false no matter how much time has passed.
        /// </summary>
        public bool CheckAttempt()
        {
            return (AttemptCount == 0 || Time.time - AttemptTime > AttemptPeriod) &&
                   (MaxAttemptCount == 0 || AttemptCount < MaxAttemptCount);
        }

        #endregion
    }

    public class PostCommand : ServerCommand
    {
        #region Properties

        public string Content { get; set; }

        #endregion

        #region Methods

        public PostCommand(string request, string requestType, Tuple<string, string>[] requestParams, string content,
                           Action<ServerCommand> onFinished, int attemptCount, float attemptPeriod, float queueTimeout) :
                               base(request, requestType, requestParams, onFinished, attemptCount, attemptPeriod,
                                    queueTimeout)
        {
            // Content is only kept here for whatever code sends the request.
            Content = content;
        }

        public override string GetMethod()
        {
            return "POST";
        }

        #endregion
    }

    public class GetCommand : ServerCommand
    {
        #region Methods

        public GetCommand(string request, string requestType, Tuple<string, string>[] requestParams,
                          Action<ServerCommand> onFinished, int attemptCount, float attemptPeriod, float queueTimeout) :
                              base(request, requestType, requestParams, onFinished, attemptCount, attemptPeriod,
                                   queueTimeout)
        {
        }

        public override string GetMethod()
        {
            return "GET";
        }

        #endregion
    }
}
