namespace Assets.Plugins.Evolution.Protocols.GUICommands
{
	/// <summary>Reload time of a unit went down by Cooldown seconds.</summary>
	public sealed class GUIReloadCooldown : global::Evolution.Protocols.Command
	{
		public readonly int UnitId;
		public readonly float Cooldown;

		public GUIReloadCooldown(int unitId, float cooldown)
		{
			UnitId = unitId;
			Cooldown = cooldown;
		}
	}
}
