/*
 * Reports an event in a GameStory with its type and the StoryPage concerned; the constructor is
 * internal, so only this assembly can create the event.
 */
using Evolution.GameModel;
using Evolution.Protocols.Game;

namespace Evolution.Protocols.Game
{
    /// <summary>Обновилась игровая история</summary>
    public sealed class GameStoryEvent : Command
    {
        public enum EventTypeE { Opened, LastPage }
        internal GameStoryEvent(GameStory model, EventTypeE eventType, GameStory.StoryPage page)
        {
            Model = model;
            EventType = eventType;
            Page = page;
        }
        public GameStory Model { get; private set; }
        public EventTypeE EventType { get; private set; }
        public GameStory.StoryPage Page { get; private set; }
    }
}
