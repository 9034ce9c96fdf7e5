// Stand-in for the game's admin and game servers (not rebuilt): a small HTTP server on 127.0.0.1 only.
// As the admin server it serves the game data that ships in Resources/ServerData: the config for
// ConfigFileFromInternet and DataManagerSqlite (shr/je/config_LANG.js, shr/j/config_LANG.js), the data
// files named in it (shr/je/NAME) and the tile maps for LocationZonesDownloader (shr/d/.../map_ID.map).
// As the game server it answers the friends server (FriendsWinsServer, at friends/) and the PvP server
// (ServerInterface "incomeUrl" requests, at pvp/) plainly from what it is sent (see GameServerPlayers).
// The address is the game's setting EVOLUTION_SERVER (default http://127.0.0.1:8080/).
using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading;

namespace Evolution.StandIn
{
	public class GameServer : IDisposable
	{
		public const string SettingName = "EVOLUTION_SERVER";
		public const string DefaultUrl = "http://127.0.0.1:8080/";

		readonly HttpListener _listener = new HttpListener();
		readonly GameServerPlayers _players;
		public GameServerPlayers Players { get { return _players; } }
		Thread _thread;

		/// <summary>The server address the game is set to: EVOLUTION_SERVER, else DefaultUrl.</summary>
		public static string SettingUrl
		{
			get
			{
				var url = Environment.GetEnvironmentVariable(SettingName);
				if (string.IsNullOrEmpty(url)) url = DefaultUrl;
				return url.EndsWith("/") ? url : url + "/";
			}
		}

		/// <summary>True when the setting points at this machine (127.0.0.1 or localhost), where the stand-in can serve it.</summary>
		public static bool IsLocal(string url)
		{
			Uri uri;
			return Uri.TryCreate(url, UriKind.Absolute, out uri) && (uri.Host == "127.0.0.1" || uri.Host == "localhost");
		}

		public string Url { get; private set; }

		/// <summary>The folder of the shipped game data (Resources/ServerData).</summary>
		public string DataPath { get; private set; }

		public Action<string> Log = Console.WriteLine;

		public GameServer(string url, string dataPath)
		{
			if (!IsLocal(url)) throw new ArgumentException("the game-server stand-in listens on 127.0.0.1 only: " + url);
			Url = url.EndsWith("/") ? url : url + "/";
			DataPath = dataPath;
			_players = new GameServerPlayers(Url);
			_listener.Prefixes.Add(Url.Replace("localhost", "127.0.0.1"));
		}

		/// <summary>Starts the server at the game's setting, serving Resources/ServerData.</summary>
		public static GameServer StartAtSetting()
		{
			var server = new GameServer(SettingUrl, Path.Combine(UnityEngine.Resources.Root, "ServerData"));
			server.Start();
			return server;
		}

		public void Start()
		{
			_listener.Start();
			_thread = new Thread(Listen) { IsBackground = true, Name = "GameServer" };
			_thread.Start();
			Log("[server] game-server stand-in at " + Url);
		}

		public void Dispose()
		{
			try { _listener.Close(); } catch (ObjectDisposedException) { }
		}

		void Listen()
		{
			while (_listener.IsListening)
			{
				HttpListenerContext context;
				try { context = _listener.GetContext(); }
				catch (HttpListenerException) { return; }
				catch (ObjectDisposedException) { return; }
				catch (InvalidOperationException) { return; }
				ThreadPool.QueueUserWorkItem(_ => Answer(context));
			}
		}

		void Answer(HttpListenerContext context)
		{
			var response = context.Response;
			try
			{
				string body;
				using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8)) body = reader.ReadToEnd();
				// ServerInterface appends its parameters with '&' straight after the path ("pvp/&act=...").
				var raw = context.Request.RawUrl ?? "/";
				var path = raw.Split('?', '&')[0].TrimStart('/');
				var query = raw.Length > path.Length + 1 ? raw.Substring(path.Length + 2) : string.Empty;
				byte[] answer;
				if (path.StartsWith("friends")) answer = Encoding.UTF8.GetBytes(_players.Friends(body));
				else if (path.StartsWith("pvp")) answer = Encoding.UTF8.GetBytes(_players.Game(GameServerPlayers.ParseQuery(query), body));
				else answer = DataFile(path);
				if (answer == null)
				{
					response.StatusCode = 404;
					answer = Encoding.UTF8.GetBytes("not found: " + path);
				}
				response.ContentLength64 = answer.Length;
				response.OutputStream.Write(answer, 0, answer.Length);
			}
			catch (Exception e)
			{
				Log("[server] " + e.Message);
				try { response.StatusCode = 500; } catch (ObjectDisposedException) { } // the game quit while it was asking
			}
			finally
			{
				try { response.Close(); } catch (Exception) { }
			}
		}

		/// <summary>
		/// shr/je/config_LANG.js (or shr/j/): the config text of Resources/ServerData/config_LANG.json.txt;
		/// shr/je/NAME.EXT: the shipped file NAME.EXT.bytes of a language folder, as it ships (a table compressed,
		/// a tile map as it is); also the tile maps at shr/d/locations_picture/ and shr/d/maps_picture/.
		/// </summary>
		byte[] DataFile(string path)
		{
			if (!path.StartsWith("shr/")) return null;
			var name = Uri.UnescapeDataString(path.Substring(path.LastIndexOf('/') + 1));
			if (name.Length == 0 || name.Contains("..")) return null;
			if (name.StartsWith("config_") && name.EndsWith(".js"))
			{
				var config = Path.Combine(DataPath, Path.GetFileNameWithoutExtension(name) + ".json.txt");
				return File.Exists(config) ? File.ReadAllBytes(config) : null;
			}
			if (!Directory.Exists(DataPath)) return null;
			var file = Directory.GetDirectories(DataPath).Select(d => Path.Combine(d, name + ".bytes")).FirstOrDefault(File.Exists);
			return file == null ? null : File.ReadAllBytes(file);
		}
	}
}
