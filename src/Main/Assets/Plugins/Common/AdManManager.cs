/*
 * Tracks ad-manager visibility and news state from ObdeLorEvent messages on the external command
 * stream, and asks UnityApi to open the menu or a one-time fullscreen view. Visible starts false
 * and is pushed false whenever this class opens a view; only a Show event pushes it true.
 */
using Evolution.Protocols.External;
using System;
using Yarx.Subjects;
using Yarx;

#pragma warning disable 0649

namespace Assets.Plugins.Common {
    internal class AdManManager {
        CompositeDisposable _subscriptions;

        public UnityBehavior<bool> Visible = new UnityBehavior<bool>(false);
        public bool HasNews;

        public bool FullScreenShowed;

        public AdManManager() {
            _subscriptions = new CompositeDisposable();

            _subscriptions.Add(CommandsStreams.External.Subscribe<ObdeLorEvent>(OnObdeLorEvent));
        }

        public void ShowMenu () {
            HasNews = false;
            Visible.OnNext(false);
            UnityApi.ObdeLorAdmanShow ();
        }

        /// <summary>
        /// Runs at most once per instance while FullScreenShowed stays true; later calls do
        /// nothing.
        /// </summary>
        public void ShowFullscreen() {
            if (!FullScreenShowed) {
                HasNews = false;
                Visible.OnNext(false);
                UnityApi.ObdeLorAdmanFullscreen();

                FullScreenShowed = true;
            }
        }

        private void OnObdeLorEvent(ObdeLorEvent msg) {
            // Event types other than Show and Hide are ignored.
            switch(msg.EventType) {
                case ObdeLorEvent.EventTypeE.Show:
                    HasNews = msg.AdmanResult;
                    Visible.OnNext(true);
                    break;
                case ObdeLorEvent.EventTypeE.Hide:
                    Visible.OnNext(false);
                    break;
            }
        }

    }

}
