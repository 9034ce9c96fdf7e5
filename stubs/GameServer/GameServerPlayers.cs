// Stand-in for the game's friends and PvP servers (not rebuilt): the players known to the game-server
// stand-in, kept in memory while it runs, and its answers, made plainly from what the game sends:
// - friends/ (FriendsWinsServer): auth by device id (an unknown device is asked to register, then gets
//   a uid), login (gives the server url), friend_list (the registered players with those social ids),
//   friend_add_win, friend_take_wins, debug_add_win;
// - pvp/ (ServerInterface "incomeUrl", act=...): set_user_data keeps the posted player; get_enemy_list,
//   get_enemy_data, start_fight and fight_result play against the other players that posted (the rating
//   is the valour the fights earned, by the honours of the shipped settingsPvP); get_rating (each row's place,
//   and its change since the place last given), set_user_shield, the rating PvP (pvp_rating_list,
//   pvp_rating_next_fight, get_pvp_rating_fights); promo_code pays the codes of EVOLUTION_PROMO_CODES once a player.
using System;
using System.Collections.Generic;
using System.Linq;
using MiniJSON;

namespace Evolution.StandIn
{
	public class GameServerPlayers
	{
		class Player
		{
			public int Uid;
			public string DeviceId;
			public readonly Dictionary<string, string> SocialIds = new Dictionary<string, string>();
			public string Data;
			public string Name = string.Empty;
			public int Level = 1;
			public int Flag = -1;
			public string Country = string.Empty;
			public int Wins;
			public DateTime ShieldUntil = DateTime.MinValue;
			public readonly HashSet<string> PromoCodes = new HashSet<string>();
			public readonly Dictionary<string, int> Places = new Dictionary<string, int>();
		}

		class Fight
		{
			public int Id;
			public int Attacker;
			public int Defender;
			public bool RatingPvp;
			public bool Done;
			public bool Victory;
			public int TurretId;
			public int Damage;
			public int Rfid;
			public DateTime Time;
		}

		readonly string _url;
		/// <summary>The flags that each user gets (FriendsWinsServer.IsAdmin: 0x10), the setting EVOLUTION_USER_FLAGS; none unless set.</summary>
		public string Flags = Environment.GetEnvironmentVariable("EVOLUTION_USER_FLAGS") ?? "0";
		/// <summary>The promo codes it knows, "CODE=bonus id" comma-separated, the setting EVOLUTION_PROMO_CODES; none unless set.</summary>
		public string PromoCodes = Environment.GetEnvironmentVariable("EVOLUTION_PROMO_CODES") ?? "";
		readonly object _lock = new object();
		readonly Dictionary<int, Player> _players = new Dictionary<int, Player>();
		readonly List<Fight> _fights = new List<Fight>();

		public GameServerPlayers(string url)
		{
			_url = url;
		}

		public static Dictionary<string, string> ParseQuery(string query)
		{
			var result = new Dictionary<string, string>();
			foreach (var pair in query.Split(new[] { '&', '?' }, StringSplitOptions.RemoveEmptyEntries))
			{
				var i = pair.IndexOf('=');
				var key = Uri.UnescapeDataString(i < 0 ? pair : pair.Substring(0, i));
				result[key] = i < 0 ? string.Empty : Uri.UnescapeDataString(pair.Substring(i + 1).Replace('+', ' '));
			}
			return result;
		}

		#region friends

		public string Friends(string body)
		{
			var request = Json.Deserialize(body) as Dictionary<string, object>;
			if (request == null) return Answer(0, "ERROR_BAD_REQUEST");
			lock (_lock)
			{
				var action = Str(request, "action");
				var auth = Dict(request, "auth");
				var player = FindPlayer(request, auth);
				switch (action)
				{
					case "":
						// auth: the device's player, or ask the game to register it
						if (player == null) return Json.Serialize(new Dictionary<string, object> { { "action", "register" }, { "status", 1 } });
						Remember(player, auth);
						return Users(player);
					case "register":
						if (player == null) player = NewPlayer(auth);
						player.Country = Str(request, "country");
						Remember(player, auth);
						return Users(player);
				}
				if (player == null) return Answer(0, "ERROR_UNKNOWN_USER");
				var data = Dict(request, "data");
				var result = new Dictionary<string, object> { { "status", 1 } };
				switch (action)
				{
					case "login":
						result["server_url"] = _url + "friends/";
						break;
					case "friend_list":
						var found = new Dictionary<string, object>();
						foreach (var net in Dict(data, "friends"))
						{
							var ids = net.Value as List<object> ?? new List<object>();
							foreach (var other in _players.Values)
							{
								string socialId;
								if (other == player || !other.SocialIds.TryGetValue(net.Key, out socialId) || !ids.Contains(socialId)) continue;
								found[other.Uid.ToString()] = new Dictionary<string, object>
								{
									{ "uid", other.Uid }, { "wins", other.Wins }, { "socialid", new Dictionary<string, object> { { net.Key, socialId } } }
								};
							}
						}
						result["data"] = found;
						break;
					case "friend_add_win":
						player.Wins += Int(data, "count");
						break;
					case "debug_add_win":
						Player to;
						if (_players.TryGetValue(Int(data, "to_uid"), out to)) to.Wins += Int(data, "count");
						break;
					case "friend_take_wins":
						var taken = new Dictionary<string, object>();
						foreach (var uid in (data.ContainsKey("friends") ? data["friends"] as List<object> : null) ?? new List<object>())
						{
							Player friend;
							if (!_players.TryGetValue(ToInt(uid), out friend)) continue;
							taken[friend.Uid.ToString()] = friend.Wins;
							friend.Wins = 0;
						}
						result["data"] = taken;
						break;
					default:
						return Answer(0, "ERROR_UNKNOWN_ACTION");
				}
				return Json.Serialize(result);
			}
		}

		Player NewPlayer(Dictionary<string, object> auth)
		{
			var player = new Player { Uid = _players.Count + 1, DeviceId = Str(Dict(auth, "guid"), "device_id") };
			_players.Add(player.Uid, player);
			return player;
		}

		/// <summary>The player of the request's uid, else of its device id.</summary>
		Player FindPlayer(Dictionary<string, object> request, Dictionary<string, object> auth)
		{
			Player player;
			if (_players.TryGetValue(ToInt(request.ContainsKey("uid") ? request["uid"] : null), out player)) return player;
			var deviceId = Str(Dict(auth, "guid"), "device_id");
			return deviceId.Length == 0 ? null : _players.Values.FirstOrDefault(x => x.DeviceId == deviceId);
		}

		/// <summary>Keeps the social network ids that come with the tokens ("net": {"tokenName": "id", ...}).</summary>
		static void Remember(Player player, Dictionary<string, object> auth)
		{
			foreach (var net in auth)
			{
				var tokens = net.Value as Dictionary<string, object>;
				if (net.Key == "guid" || tokens == null || tokens.Count == 0) continue;
				player.SocialIds[net.Key] = Convert.ToString(tokens.Values.First());
			}
		}

		string Users(Player player)
		{
			var user = new Dictionary<string, object> { { "uid", player.Uid.ToString() }, { "flags", Flags } };
			return Json.Serialize(new Dictionary<string, object> { { "users", new Dictionary<string, object> { { "guid", user } } } });
		}

		#endregion

		#region pvp

		public string Game(Dictionary<string, string> query, string body)
		{
			var request = Json.Deserialize(body) as Dictionary<string, object> ?? new Dictionary<string, object>();
			string act;
			query.TryGetValue("act", out act);
			lock (_lock)
			{
				var player = FindPlayer(request, Dict(request, "auth"));
				if (player == null) return Answer(0, "ERROR_UNKNOWN_USER");
				var now = DateTime.UtcNow;
				var result = new Dictionary<string, object> { { "status", 1 } };
				Player enemy;
				switch (act)
				{
					case "set_user_data":
						var data = Dict(request, "user_data");
						player.Data = Json.Serialize(data);
						player.Name = Str(data, "name");
						player.Level = Math.Max(1, Int(data, "level"));
						player.Flag = data.ContainsKey("flag") ? Int(data, "flag") : -1;
						if (query.ContainsKey("country")) player.Country = query["country"];
						result["rating"] = Rating(player);
						var last = _fights.LastOrDefault(x => x.Defender == player.Uid && x.Done);
						result["fightId"] = last == null ? -1 : last.Id;
						break;
					case "get_enemy_list":
						var opponents = new Dictionary<string, object>();
						foreach (var other in _players.Values.Where(x => x != player && x.Data != null))
						{
							var entry = Record(other);
							entry["shield_time"] = ShieldSeconds(other, now);
							opponents[opponents.Count.ToString()] = entry;
						}
						result["opponents"] = opponents;
						break;
					case "get_enemy_data":
						if (!_players.TryGetValue(QueryInt(query, "opponentId"), out enemy) || enemy.Data == null) return Answer(0, "ERROR_NOT_FOUND_USER");
						result["enemy"] = enemy.Uid;
						result["enemy_country"] = enemy.Country;
						result["enemy_data"] = enemy.Data;
						break;
					case "start_fight":
						if (!_players.TryGetValue(QueryInt(query, "opponentId"), out enemy) || enemy.Data == null) return Answer(0, "ERROR_NOT_FOUND_USER");
						var fight = new Fight { Id = _fights.Count + 1, Attacker = player.Uid, Defender = enemy.Uid, RatingPvp = query.ContainsKey("pvp_rating"), Rfid = QueryInt(query, "rfid"), Time = now };
						_fights.Add(fight);
						result["fight_id"] = fight.Id;
						result["enemy"] = enemy.Uid;
						result["enemyCountry"] = enemy.Country;
						result["enemy_country"] = enemy.Country;
						result["enemy_data"] = enemy.Data;
						result["enemy_shield_time"] = ShieldSeconds(enemy, now);
						break;
					case "fight_result":
						var done = _fights.FirstOrDefault(x => x.Id == QueryInt(query, "fight_id") && x.Attacker == player.Uid);
						if (done == null) return Answer(0, "ERROR_NOT_FOUND_FIGHT");
						done.Done = true;
						done.Victory = QueryInt(query, "winner") == 1;
						done.TurretId = QueryInt(query, "turretId");
						done.Damage = QueryInt(query, "dmg");
						result["rating"] = Rating(player);
						break;
					case "get_rating":
						var all = _players.Values.Where(x => x.Data != null).OrderByDescending(Rating).ToList();
						result["globalrating"] = Table("global", all);
						result["localrating"] = Table("local " + player.Country, all.Where(x => x.Country == player.Country));
						result["levelrating"] = Table("level " + player.Level, all.Where(x => x.Level == player.Level));
						result["fights"] = FightLog(player, false);
						break;
					case "set_user_shield":
						var start = player.ShieldUntil > now ? player.ShieldUntil : now;
						var add = QueryInt(query, "add_shield_time");
						if (add > 0) player.ShieldUntil = start.AddSeconds(add);
						result["server_time"] = UnixTime(now);
						result["shield_time"] = UnixTime(player.ShieldUntil > now ? player.ShieldUntil : now);
						break;
					case "pvp_rating_list":
						var place = 0;
						var list = new Dictionary<string, object>();
						foreach (var other in RatingPvpPlaces())
						{
							var entry = Record(other);
							entry["place"] = ++place;
							entry["count"] = RatingPvpWins(other);
							list[place.ToString()] = entry;
						}
						return Json.Serialize(list);
					case "pvp_rating_next_fight":
						var places = RatingPvpPlaces();
						var mine = places.IndexOf(player);
						result["uid"] = player.Uid;
						result["user_place"] = mine + 1;
						if (mine > 0)
						{
							enemy = places[mine - 1];
							result["enemy_place"] = mine;
							result["enemy"] = enemy.Uid;
							result["enemy_data"] = enemy.Data;
							result["enemy_country"] = enemy.Country;
						}
						break;
					case "get_pvp_rating_fights":
						result["fights"] = FightLog(player, true);
						break;
					case "promo_code":
						string code;
						query.TryGetValue("promo_code", out code);
						var bonus = PromoCodes.Split(',').Select(x => x.Split('=')).FirstOrDefault(x => x.Length == 2 && x[0].Trim() == code);
						if (bonus == null) return Answer(0, "ERROR_NOT_FOUND_PROMOCODE");
						if (!player.PromoCodes.Add(code)) return Answer(0, "ERROR_PROMOCODE_USED");
						result["uid"] = player.Uid;
						result["promo_code"] = code;
						result["bonus_id"] = ToInt(bonus[1].Trim());
						break;
					default:
						return Answer(0, "ERROR_UNKNOWN_ACT");
				}
				return Json.Serialize(result);
			}
		}

		int Rating(Player player)
		{
			return Math.Max(0, _fights.Where(x => x.Done).Sum(x => Valour(x, player.Uid)));
		}

		static readonly Lazy<Dictionary<string, object>> SettingsPvP = new Lazy<Dictionary<string, object>>(() => Json.Deserialize(
			System.IO.File.ReadAllText(System.IO.Path.Combine(UnityEngine.Resources.Root, "ServerData", "json", "settingsPvP.json"))) as Dictionary<string, object>);

		/// <summary>The valour that a fight earned the player (the honours of the shipped settingsPvP, as BattleData gives them; a rating PvP fight none).</summary>
		static int Valour(Fight fight, int uid)
		{
			if (fight.RatingPvp || (fight.Attacker != uid && fight.Defender != uid)) return 0;
			var settings = Dict(SettingsPvP.Value, "settingsPvP");
			if (fight.Attacker == uid) return fight.Victory ? Int(settings, "honorVictoryInAttack") : -Int(settings, "honorLossInAttack");
			return fight.Victory ? -Int(settings, "honorLossInDefence") : Int(settings, "honorVictoryInDefence");
		}

		int RatingPvpWins(Player player)
		{
			return _fights.Count(x => x.Done && x.Victory && x.RatingPvp && x.Attacker == player.Uid);
		}

		List<Player> RatingPvpPlaces()
		{
			return _players.Values.Where(x => x.Data != null).OrderByDescending(RatingPvpWins).ThenBy(x => x.Uid).ToList();
		}

		Dictionary<string, object> Record(Player player)
		{
			return new Dictionary<string, object>
			{
				{ "uid", player.Uid }, { "name", player.Name }, { "level", player.Level },
				{ "rating", Rating(player) }, { "country", player.Country }, { "flag", player.Flag }
			};
		}

		/// <summary>The rows of a rating with each one's place ("rank") and its rise since the place this table last gave ("diff").</summary>
		Dictionary<string, object> Table(string name, IEnumerable<Player> players)
		{
			var table = new Dictionary<string, object>();
			foreach (var player in players)
			{
				var entry = Record(player);
				int was, place = table.Count + 1;
				entry["rank"] = place;
				entry["diff"] = player.Places.TryGetValue(name, out was) ? was - place : 0;
				player.Places[name] = place;
				table[table.Count.ToString()] = entry;
			}
			return table;
		}

		Dictionary<string, object> FightLog(Player player, bool ratingPvp)
		{
			var log = new Dictionary<string, object>();
			foreach (var fight in _fights.Where(x => x.Done && x.RatingPvp == ratingPvp && (x.Attacker == player.Uid || x.Defender == player.Uid)))
			{
				var attacker = fight.Attacker == player.Uid;
				var other = _players[attacker ? fight.Defender : fight.Attacker];
				log[fight.Id.ToString()] = new Dictionary<string, object>
				{
					// the common log tells the player's own victory; the rating PvP log the attacker's (PVPLogRecord reads them so)
					{ "id", fight.Id }, { "attacker", attacker }, { "is_victory", (ratingPvp ? fight.Victory : fight.Victory == attacker) ? 1 : 0 },
					{ "opponentUid", other.Uid }, { "opponentName", other.Name }, { "opponentLevel", other.Level },
					{ "opponentCountry", other.Country }, { "flag", other.Flag }, { "rating", Valour(fight, player.Uid) },
					{ "revenge", fight.Rfid > 0 || _fights.Any(x => x.Rfid == fight.Id) ? 1 : 0 },
					{ "stime", UnixTime(fight.Time) }, { "turretId", fight.TurretId }, { "dmg", fight.Damage }
				};
			}
			return log;
		}

		static int ShieldSeconds(Player player, DateTime now)
		{
			return player.ShieldUntil > now ? (int)(player.ShieldUntil - now).TotalSeconds : 0;
		}

		static long UnixTime(DateTime time)
		{
			return (long)(time - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
		}

		#endregion

		static string Answer(int status, string error)
		{
			return Json.Serialize(new Dictionary<string, object> { { "status", status }, { "error", error } });
		}

		static Dictionary<string, object> Dict(Dictionary<string, object> json, string key)
		{
			object v;
			return json != null && json.TryGetValue(key, out v) && v is Dictionary<string, object> ? (Dictionary<string, object>)v : new Dictionary<string, object>();
		}

		static string Str(Dictionary<string, object> json, string key)
		{
			object v;
			return json != null && json.TryGetValue(key, out v) && v != null ? Convert.ToString(v) : string.Empty;
		}

		static int Int(Dictionary<string, object> json, string key)
		{
			object v;
			return json != null && json.TryGetValue(key, out v) ? ToInt(v) : 0;
		}

		static int QueryInt(Dictionary<string, string> query, string key)
		{
			string v;
			return query.TryGetValue(key, out v) ? ToInt(v) : 0;
		}

		static int ToInt(object v)
		{
			int i;
			if (v is long) return (int)(long)v;
			if (v is double) return (int)(double)v;
			return v != null && int.TryParse(Convert.ToString(v), out i) ? i : 0;
		}
	}
}
