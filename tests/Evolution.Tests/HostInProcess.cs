using System;
using System.IO;
using Host;

namespace Evolution.Tests
{
	/// <summary>
	/// The game under the host in the test's own process: a save folder of its own and a free server port, the typed lines'
	/// output; afterwards the stand-in's statics are reset so the next test's game starts with no objects and no input lock.
	/// </summary>
	public abstract class HostInProcess : IDisposable
	{
		protected readonly string _data;
		protected readonly StringWriter _out = new StringWriter();
		protected readonly GameHost _host;

		protected HostInProcess(string name)
		{
			// The Guid gives each test its own save folder, so no test reads saves another one
			// left.
			_data = Path.Combine(Path.GetTempPath(), "evolution-" + name + "-" + Guid.NewGuid().ToString("N"));
			// Both variables are set before GameHost is built, so the host is built with this
			// folder and port.
			Environment.SetEnvironmentVariable("EVOLUTION_DATA", _data);
			Environment.SetEnvironmentVariable("EVOLUTION_SERVER", "http://127.0.0.1:" + HostProcess.FreePort() + "/");
			_host = new GameHost { Out = _out };
		}

		public void Dispose()
		{
			UnityEngine.StandIn.Engine.Reset();
			UICamera.ResetInputLock();
			Environment.SetEnvironmentVariable("EVOLUTION_DATA", null);
			Environment.SetEnvironmentVariable("EVOLUTION_SERVER", null);
			// Only IOException is caught, so a folder that is already gone or still in use never
			// fails the test. Other exceptions still propagate.
			try { Directory.Delete(_data, true); } catch (IOException) { }
		}

		/// <summary>Types the lines; what the game printed for them.</summary>
		protected string Run(params string[] lines)
		{
			// Clearing first makes Run return only what these lines printed, not the output of
			// earlier calls.
			_out.GetStringBuilder().Clear();
			foreach (var line in lines) _host.Execute(line);
			return _out.ToString();
		}
	}
}
