namespace Evolution.Protocols.BattleOut
{
	/// <summary>A swipe up (stand up) or down (sit).</summary>
	public sealed class SwipeGestureToChangePose : Command
	{
		public readonly GestureManager.GestureType GestureType;

		public SwipeGestureToChangePose(GestureManager.GestureType gestureType)
		{
			GestureType = gestureType;
		}
	}
}
