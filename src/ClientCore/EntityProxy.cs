/*
 * Base for client-side objects that convert themselves to and from JSON text and send their
 * current state to the server through one reusable post command. Subclasses supply Write and Read,
 * and WriteToText and ReadFromText wrap them with GameClient's static JSON helpers. Post
 * serializes the object and then either starts a request or updates the one that is already
 * pending. Dispose releases the subscriptions and cancels any request still held.
 */
using System;
using Evolution.GameModel;
using UnityEngine;
using Yarx;
using Yarx.Collections;
using Assets.Plugins.Common;
using System.Collections.Generic;

namespace Evolution.Client
{
    public abstract class EntityProxy : IDisposable
    {
        /// <summary>
        /// The one outstanding post request, or null when none is pending.
        /// </summary>
        private PostCommand _postCommand;

        public readonly GameClient Client;

        public EntityProxy(GameClient client)
        {
            this.Client = client;
            this.Subscriptions = new CompositeDisposable();
        }

        public virtual void Dispose()
        {
            if (Subscriptions != null) Subscriptions.Dispose();
            Subscriptions = null;
            // A request is cancelled only while one is still held, because DoPostFinished clears
            // the field once a request completes.
            if (_postCommand != null)
                this.Client.Server.CancelRequest(_postCommand);
        }

        protected CompositeDisposable Subscriptions { get; private set; }

        protected abstract void Write(JsonSaver save);

        protected abstract void Read(Dictionary<string, object> json);

        public string WriteToText()
        {
            JsonSaver save = GameClient.BeginOutput();
            Write(save);
            string text = GameClient.EndOutput(save);
            return text;
        }

        public void ReadFromText(string text)
        {
            Read(GameClient.GetInput(text));
        }

        private void DoPostFinished(ServerCommand command)
        {
            OnPostFinished(command);
            // The field is cleared after the hook runs, so the next Post starts a new request
            // instead of reusing the finished one.
            _postCommand = null;
        }

        protected virtual void OnPostFinished(ServerCommand cmd) { }

        public void Post(string request, string requestType)
        {
            // While the request is executing, new posts are dropped rather than queued.
            if (_postCommand != null && _postCommand.State == ServerCommand.StateE.Executing)
                return;
            string content = WriteToText();
            // A held request that is not executing has its request, type and content replaced, so
            // only the latest serialized state is sent.
            if (_postCommand != null)
            {
                _postCommand.Request = request;
                _postCommand.RequestType = requestType;
                _postCommand.Content = content;
            }
            else
                _postCommand = this.Client.Server.RequestPost(
                    request, 
                    requestType, 
                    new[]{ Tuple.Create("country", this.Client.UserCountry) }, 
                    content,
                    DoPostFinished,
                    1,
                    1f,
                    5f);
        }
    }
}
