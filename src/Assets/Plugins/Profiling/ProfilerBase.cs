/*
 * Takes one-off resident-memory samples at fixed points of play by listening on the main command
 * stream. Handlers react to GUI switches and video ends. Each handler lets a sample id through
 * only once per instance, using the shared _sended list. Samples that pass go to AddSample.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Yarx;
using Assets.Plugins.Profiling;
using Assets.Plugins.Evolution.Protocols;

namespace Assets.Plugins.Profiling
{
    class ProfilerBase : IDisposable, IProfiler
    {
        /// <summary>
        /// Holds every stream subscription so that Subscribe and Dispose can release them together.
        /// </summary>
        private CompositeDisposable _subscriptions;

        private List<string> _sended = new List<string>(); 

        public ProfilerBase()
        {
            Subscribe();
        }

        public void Subscribe()
        {
            // Releasing earlier subscriptions first stops a repeated Subscribe from making
            // handlers fire twice.
            Utils.DisposeAndSetNull(ref _subscriptions);
            _subscriptions = new CompositeDisposable();
            _subscriptions.Add(CommandsStreams.Main.Subscribe<GUIFinishSwitch>(OnGUIFinishSwitch));
            _subscriptions.Add(CommandsStreams.Main.Subscribe<ModelGameStateChanged>(OnModelGameStateChanged));
            _subscriptions.Add(CommandsStreams.Main.Subscribe<global::Evolution.Protocols.VideoPlayFinished>(OnVideoPlayFinished));
        }

        void OnVideoPlayFinished(global::Evolution.Protocols.VideoPlayFinished msg)
        {
            if(msg.VideoName == "intro" && IsDoTest(Main.IdAfterIntroVideo))
            {
                AddSample(Main.IdAfterIntroVideo, ProfileApi.GetResidentMemory());
            }
        }

        void OnModelGameStateChanged(ModelGameStateChanged msg)
        {
        }

        /// <summary>
        /// Returns true on the first call for an id and marks it, then false afterwards; keep it
        /// last in a condition so a failed check does not use up the id.
        /// </summary>
        bool IsDoTest(string id)
        {
            if(!_sended.Contains(id))
            {
                _sended.Add(id);
                return true;
            }
            return false;
        }

        void OnGUIFinishSwitch(GUIFinishSwitch msg)
        {
            if(GUIController.I.CurrentGUI == GUIType.Location)
            {
                if(ModelGame.I.CurrentLocation.PersistId == 262 && IsDoTest(Main.IdBase))
                {
                    AddSample(Main.IdBase, ProfileApi.GetResidentMemory());
                }
            }
            else
                if(GUIController.I.CurrentGUI == GUIType.MainMenu)
                {
                    // The first main-menu arrival samples IdMainMenuMemory, the second samples
                    // IdMainMenuMemorySecond, and later ones sample nothing.
                    if(IsDoTest(Main.IdMainMenuMemory))
                    {
                        AddSample(Main.IdMainMenuMemory, ProfileApi.GetResidentMemory());
                    }
                    else if(IsDoTest(Main.IdMainMenuMemorySecond))
                    {
                        AddSample(Main.IdMainMenuMemorySecond, ProfileApi.GetResidentMemory());
                    }
                }
        }

        public void Dispose()
        {
            Utils.DisposeAndSetNull(ref _subscriptions);
        }

        public void AddSample(string sampleName, float timeSeconds)
        {
            // Only logs the name and value as a warning; nothing is stored.
            Utils.LogWarning("MMMMMMMMMMMMMMMMMMMMMMMMMMM", sampleName, timeSeconds);
        }
    }
}
