using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace Evolution.Tests
{
	/// <summary>The game as the player starts it: the built host (Host.dll) in a process of its own, fed typed lines.</summary>
	static class HostProcess
	{
		/// <summary>A port on 127.0.0.1 that nothing listens on now.</summary>
		internal static int FreePort()
		{
			// Port 0 lets the OS choose an unused port. Stopping the listener frees that port for
			// the game.
			var listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			var port = ((IPEndPoint)listener.LocalEndpoint).Port;
			listener.Stop();
			return port;
		}

		/// <summary>The host with its save folder and the game-server stand-in's port.</summary>
		internal static ProcessStartInfo StartInfo(string data, int port)
		{
			// Redirected streams and a custom Environment require UseShellExecute to be false.
			var start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Host.dll"))
				{ RedirectStandardInput = true, RedirectStandardOutput = true, UseShellExecute = false };
			start.Environment["EVOLUTION_DATA"] = data;
			start.Environment["EVOLUTION_SERVER"] = "http://127.0.0.1:" + port + "/";
			return start;
		}

		/// <summary>
		/// Runs the game on the lines, then "quit" (on a free port unless one is given); returns all it printed. A line "wait N"
		/// lets N seconds of the clock pass once the game has run the lines typed before it (the game's timers run on the clock).
		/// </summary>
		internal static string Run(string data, string lines, int port = 0)
		{
			var output = new StringBuilder();
			var echoed = 0;
			using (var game = Process.Start(StartInfo(data, port == 0 ? FreePort() : port)))
			{
				game.OutputDataReceived += (o, e) =>
				{
					// Null Data marks the end of the game's output.
					if (e.Data == null) return;
					// The handler runs on another thread, so output and echoed are only touched
					// under this lock.
					lock (output)
					{
						output.Append(e.Data).Append('\n');
						// A line starting with "> " is counted as the game's echo of one typed
						// line. "wait" compares this count with the number of lines typed.
						if (e.Data.StartsWith("> ")) echoed++;
					}
				};
				game.BeginOutputReadLine();
				var typed = 0;
				// lines must end in "\n" so that "quit" lands on a line of its own; "frames 60\n"
				// gives ["frames 60", "quit"].
				foreach (var line in (lines + "quit").Split('\n'))
				{
					if (line.StartsWith("wait "))
					{
						// This waits up to 60000 × 2 ms (at least 120 s) for the echoes to catch
						// up. Only then does the clock time start.
						for (var i = 0; i < 60000 && Volatile.Read(ref echoed) < typed; i++) Thread.Sleep(2);
						// "wait 3" sleeps 3000 ms. A count that is not a number throws
						// FormatException.
						Thread.Sleep(int.Parse(line.Substring(5)) * 1000);
						continue;
					}
					game.StandardInput.WriteLine(line);
					game.StandardInput.Flush();
					typed++;
				}
				game.StandardInput.Close();
				// A game that hangs fails here after 120 s instead of blocking the test run.
				Assert.True(game.WaitForExit(120000));
				// The untimed WaitForExit also waits for the asynchronous output handlers to
				// finish. Without it, the last lines could be missing.
				game.WaitForExit();
				lock (output) return output.ToString();
			}
		}

		/// <summary>As Run; returns what each "screens" line printed, in turn (after the part before the first).</summary>
		internal static string[] Play(string data, string lines, int port = 0)
		{
			// Element 0 is everything before the first "screens". Element k is what the k-th
			// "screens" printed, up to the next one.
			return Run(data, lines, port).Split("> screens");
		}

		/// <summary>
		/// As Play, for the game's clock: once the lines have run, a minute (and a second) of real time passes before the later
		/// lines (the game's minute timers run on the device's clock).
		/// </summary>
		internal static string[] PlayAMinuteLater(string data, string lines, string aMinuteLater)
		{
			using (var game = Process.Start(StartInfo(data, FreePort())))
			{
				// No object is named "end-of-lines", so the game's reply to this tap marks that
				// every line before it has run.
				game.StandardInput.Write(lines + "tap end-of-lines\n");
				game.StandardInput.Flush();
				var output = new StringBuilder();
				// The marker line is not kept. If the game exits first, ReadLine returns null and
				// the loop ends.
				for (var line = game.StandardOutput.ReadLine(); line != null && !line.StartsWith("no active object at 'end-of-lines"); line = game.StandardOutput.ReadLine())
					output.Append(line).Append('\n');
				// 61000 ms is a minute and a second, so the game's minute timers have passed.
				Thread.Sleep(61000);
				game.StandardInput.Write(aMinuteLater + "quit\n");
				game.StandardInput.Close();
				// Output is read to its end before WaitForExit, so the game can never block on a
				// full output pipe.
				output.Append(game.StandardOutput.ReadToEnd());
				Assert.True(game.WaitForExit(120000));
				return output.ToString().Split("> screens");
			}
		}
	}
}
