namespace Evolution.Protocols.BattleOut
{
	/// <summary>A swipe left or right: previous or next target.</summary>
	public sealed class SwipeGestureToChangeTarget : Command
	{
		public readonly GestureManager.GestureType GestureType;

		public SwipeGestureToChangeTarget(GestureManager.GestureType gestureType)
		{
			GestureType = gestureType;
		}
	}
}
