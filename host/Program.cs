using System;
using System.Net;
using System.Threading;
using Evolution.StandIn;

namespace Host
{
	public static class Program
	{
		/// <summary>
		/// Starts the game and reads the player's lines from standard input until "quit": typed by hand (with
		/// a prompt) or piped in (each line echoed, so the output reads as a transcript). When the game's server
		/// setting (EVOLUTION_SERVER) points at 127.0.0.1, the game-server stand-in runs in the same process;
		/// "--server" runs the stand-in alone; "--generate-server-data TEMPLATES OUT" runs the game's ServerData code
		/// generator (an editor tool of the game) on a folder of admin templates.
		/// </summary>
		public static void Main(string[] args)
		{
			if (args.Length == 3 && args[0] == "--generate-server-data")
			{
				var generator = new ServerData.CodeGenerator.ServerDataGenerator();
				generator.ProcessDirectory(args[1]);
				generator.Generate(args[2]);
				foreach (var file in generator.GeneratedFilesList) Console.WriteLine(file);
				return;
			}
			if (args.Length > 0 && args[0] == "--server")
			{
				using (GameServer.StartAtSetting())
				{
					Console.WriteLine("[server] Ctrl+C stops it");
					Thread.Sleep(Timeout.Infinite);
				}
			}
			using (StartServer())
			{
				var host = new GameHost();
				host.Start();
				var piped = Console.IsInputRedirected;
				string line;
				while (!host.Quit && !UnityEngine.Application.QuitRequested)
				{
					if (!piped) Console.Write("> ");
					if ((line = Console.ReadLine()) == null) break;
					if (piped) Console.WriteLine("> " + line);
					host.Execute(line);
				}
			}
		}

		/// <summary>The game-server stand-in at the setting's address, unless it points elsewhere or one already listens there.</summary>
		static GameServer StartServer()
		{
			if (!GameServer.IsLocal(GameServer.SettingUrl)) return null;
			try
			{
				return GameServer.StartAtSetting();
			}
			catch (HttpListenerException e)
			{
				Console.WriteLine("[server] not started at " + GameServer.SettingUrl + ": " + e.Message);
				return null;
			}
		}
	}
}
