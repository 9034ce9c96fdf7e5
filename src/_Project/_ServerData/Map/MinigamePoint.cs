/*
 * Ties a zone name to a minigame kept as an integer id, built from a parsed dictionary, from
 * explicit values or as a copy. The id is resolved against Storage.MiniGames only when Minigame is
 * read, and IsAllLinksValid checks that same lookup.
 */
using System.Collections.Generic;

namespace ServerData
{
	public class MinigamePoint
	{
		internal readonly Storage Storage;
		internal readonly string ZoneName;
		private readonly int _Minigame;
		
		internal MinigamePoint(MinigamePoint other)
		{
			Storage = other.Storage;
			ZoneName = other.ZoneName;
			_Minigame = other._Minigame;
		}
		internal MinigamePoint(
			Storage storage,
			Dictionary<string, object> hash)
		{
			Storage = storage;
			var g = new JsonUtils.GetValues(null, hash);
			g.Get(out ZoneName, "zoneName", string.Empty);
			g.Get(out _Minigame, "minigame", 0);
		}
		
		internal MinigamePoint(Storage storage, string ZoneName_, int Minigame_)
		{
			Storage = storage;
			ZoneName = ZoneName_;
			_Minigame = Minigame_;
		}
		/// <summary>
		/// Unlike Map.TerramorfBonus, this lookup passes no owner object to Utils.GetFrom; it
		/// repeats on every access rather than caching the result.
		/// </summary>
		internal MiniGame Minigame {
			get {
				return Utils.GetFrom<ServerData.MiniGame>(this.Storage.MiniGames, _Minigame, "Minigame");
			}
		}
		
		public override string ToString()
		{
			return string.Format("ZoneName={0}, Minigame={1}", Utils.ToString(ZoneName), Utils.ToString(_Minigame));
		}
		
		internal bool IsAllLinksValid()
		{
			if (!Utils.IsGetFromValid<ServerData.MiniGame>(this.Storage.MiniGames, _Minigame, "Minigame")) {
				return false;
			}
			return true;
		}
		
	}
	
}
