namespace Assets.Plugins.TimeEvents
{
	/// <summary>A countdown that stands still while Pause is set (a broken building).</summary>
	public interface ITimeEventWithPause : ITimeEvent
	{
		bool Pause { get; set; }
	}
}
