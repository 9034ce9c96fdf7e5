using System;

namespace Host
{
	public static class Program
	{
		/// <summary>Starts the game and reads the player's lines from standard input until "quit".</summary>
		public static void Main()
		{
			var host = new GameHost();
			host.Start();
			string line;
			while (!host.Quit && !UnityEngine.Application.QuitRequested && (line = Console.ReadLine()) != null)
				host.Execute(line);
		}
	}
}
