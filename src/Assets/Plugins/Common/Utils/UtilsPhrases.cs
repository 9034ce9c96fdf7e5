namespace Assets.Plugins.Common
{
	// Utils' helpers that need the game model (apart so that the rest of Utils builds without it).
	public static partial class Utils
	{
		/// <summary>The phrase of id from the loaded server data; while none is loaded (in the editor), the id in quotes as a missing phrase shows.</summary>
		public static string GetPhrase(string id)
		{
			if (ModelGame.I != null && ModelGame.I.ServerData != null)
				return ModelGame.I.ServerData.GetPhrase(id);
			return F("'{0}'", id);
		}
	}
}
