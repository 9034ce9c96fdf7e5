/*
 * DebugConsole is created lazily as a single instance. ExecuteCommand echoes the typed line and
 * splits it on spaces and tabs. It then looks up the first word, lowercased, in _commands, and the
 * handler gets the console, the raw line and the remaining words. Every printed line goes through
 * Print, which stores it in Lines and passes it to each registered listener. InteliSense lists the
 * command names that start with a prefix.
 */
using System;
using System.Collections.Generic;

namespace Assets.Plugins.Common
{
	// The debug console: the lines printed so far, the commands typed (name and arguments split on blanks),
	// and the listeners that show the lines. A command no handler knows is answered as unknown.
	public class DebugConsole : IDebugCommandHost
	{
		private static DebugConsole _instance;
		private readonly List<string> _lines = new List<string>();
		private readonly List<IDebugEchoListener> _listeners = new List<IDebugEchoListener>();
		private readonly Dictionary<string, Action<IDebugCommandHost, string, IList<string>>> _commands
			= new Dictionary<string, Action<IDebugCommandHost, string, IList<string>>>();

		public static DebugConsole I
		{
			// Created on first use; every later caller gets the same instance.
			get { return _instance ?? (_instance = new DebugConsole()); }
		}

		public IEnumerable<string> Lines
		{
			get { return _lines; }
		}

		public void RegisterEchoListner(IDebugEchoListener listener)
		{
			// Registering the same listener twice is ignored, so it hears each line once.
			if (!_listeners.Contains(listener))
				_listeners.Add(listener);
		}

		public void UnregisterEchoListner(IDebugEchoListener listener)
		{
			_listeners.Remove(listener);
		}

		public void Echo(string text)
		{
			Print(DebugCommandMessage.Echo, text);
		}

		public void Clear()
		{
			// Only the stored lines go; listeners get no call here.
			_lines.Clear();
		}

		public void ExecuteCommand(string commandLine)
		{
			// Blank input prints nothing, and this check also keeps parts from being empty below.
			if (string.IsNullOrEmpty(commandLine) || commandLine.Trim().Length == 0)
				return;

			Print(DebugCommandMessage.Command, "> " + commandLine);
			var parts = commandLine.Split(new[] { ' ', '\t' }, StringSplitOptions.RemoveEmptyEntries);
			var args = new List<string>(parts);
			// Drops the command name, so "give 5 gold" yields the args ["5", "gold"].
			args.RemoveAt(0);

			Action<IDebugCommandHost, string, IList<string>> handler;
			// The name is lowercased before the lookup, so "Give" and "give" reach the same key.
			if (_commands.TryGetValue(parts[0].ToLowerInvariant(), out handler))
				handler(this, commandLine, args);
			else
				Print(DebugCommandMessage.Error, "unknown command: " + parts[0]);
		}

		// The known commands that start with what is typed.
		public string[] InteliSense(string typed)
		{
			var prefix = typed.Trim().ToLowerInvariant();
			var result = new List<string>();
			foreach (var name in _commands.Keys)
			{
				if (name.StartsWith(prefix, StringComparison.Ordinal))
					result.Add(name);
			}
			result.Sort(StringComparer.Ordinal);
			return result.ToArray();
		}

		private void Print(DebugCommandMessage messageType, string text)
		{
			_lines.Add(text);
			// Iterating over a copy lets a listener unregister itself inside Echo.
			foreach (var listener in _listeners.ToArray())
				listener.Echo(messageType, text);
		}
	}
}
