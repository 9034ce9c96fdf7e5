using Assets.Plugins.GameModel;
namespace Assets.Plugins.Evolution.Protocols
{
	/// <summary>A saved game came from the cloud; with force it is taken even if not newer than the current one.</summary>
	public sealed class CloudDataIncome : global::Evolution.Protocols.Command
	{
		public CloudDataIncome(GameSaveData data, bool force)
		{
			Data = data;
			bForce = force;
		}

		public readonly GameSaveData Data;
		public readonly bool bForce;
	}
}
