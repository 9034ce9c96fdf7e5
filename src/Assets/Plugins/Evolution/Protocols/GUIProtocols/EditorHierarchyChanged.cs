namespace Assets.Plugins.Evolution.Protocols.GUICommands
{
	/// <summary>The editor changed the scene hierarchy.</summary>
	public sealed class EditorHierarchyChanged : global::Evolution.Protocols.Command
	{
	}
}
