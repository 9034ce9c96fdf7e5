namespace Assets.Plugins.Common
{
	/// <summary>A model object that writes itself into the save (read back by its constructor from the JSON).</summary>
	public interface ISaveable
	{
		/// <summary>
		/// Write the same keys the constructor reads back, or the values are lost on load.
		/// </summary>
		void Save(JsonSaver save);
	}
}
