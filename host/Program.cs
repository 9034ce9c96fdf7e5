using System;

namespace Host
{
	public static class Program
	{
		/// <summary>
		/// Starts the game and reads the player's lines from standard input until "quit": typed by hand (with
		/// a prompt) or piped in (each line echoed, so the output reads as a transcript).
		/// </summary>
		public static void Main()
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
}
