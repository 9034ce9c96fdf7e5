using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using UnityEngine;
using UnityEngine.StandIn;
using Object = UnityEngine.Object;

namespace Host
{
	/// <summary>
	/// Does Unity's part: holds the scenes the game starts with, runs the frame loop, and takes the
	/// player's typed lines. Game classes are found by name, so a scene holds what is in the build and
	/// says what is still missing.
	/// </summary>
	public class GameHost
	{
		public const string FirstScene = "start";
		public TextWriter Out = Console.Out;
		public bool Quit { get; private set; }

		public static void RegisterScenes()
		{
			Engine.RegisterScene(FirstScene, () => Root("GameStart", "GameStart"));
			Engine.RegisterScene("game_startup", BuildStartup);
			Engine.RegisterScene("killemall", BuildStartup);
		}

		/// <summary>What "game_startup" holds: the model's root with KillemAll and its Digits label.</summary>
		static void BuildStartup()
		{
			var killemAll = Engine.FindType("KillemAll");
			var rootName = killemAll?.GetField("ObjectName", BindingFlags.Public | BindingFlags.Static)?.GetValue(null) as string ?? "__gameModelDontAddAnything";
			var root = Root(rootName, "KillemAll");
			var digits = new GameObject("Digits");
			digits.transform.parent = root.transform;
			var label = Add(digits, "UILabel");
			var k = root.GetComponent("KillemAll");
			if (k != null && label != null) k.GetType().GetField("Digits").SetValue(k, label);
		}

		static GameObject Root(string name, params string[] components)
		{
			var go = new GameObject(name);
			foreach (var c in components) Add(go, c);
			return go;
		}

		static Component Add(GameObject go, string className)
		{
			var type = Engine.FindType(className);
			if (type != null) return go.AddComponent(type);
			Console.WriteLine("[scene] " + go.name + ": " + className + " is not in the build yet");
			return null;
		}

		/// <summary>Starts the game as Unity does: the first scene, then one frame.</summary>
		public void Start()
		{
			Engine.Reset();
			RegisterScenes();
			Engine.LoadScene(FirstScene);
			Step(1);
		}

		public void Step(int frames)
		{
			for (var i = 0; i < frames && !Application.QuitRequested; i++)
			{
				var level = Application.loadedLevelName;
				Engine.Step();
				if (Application.loadedLevelName != level) Out.WriteLine("[scene] loaded " + Application.loadedLevelName);
			}
		}

		/// <summary>Runs one typed line: "frames N", "tree", "quit".</summary>
		public void Execute(string line)
		{
			var parts = line.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length == 0) return;
			var arg = parts.Length > 1 ? parts[1] : "";
			switch (parts[0])
			{
				case "frames":
				case "f":
					int n;
					Step(int.TryParse(arg, out n) ? n : 1);
					Out.WriteLine("[frame " + Time.frameCount + "]");
					break;
				case "tree":
					foreach (var root in Engine.Roots()) PrintTree(root.transform, 0);
					break;
				case "quit":
				case "q":
					Engine.Broadcast("OnApplicationQuit");
					Quit = true;
					break;
				default:
					Out.WriteLine("commands: frames N | tree | quit");
					break;
			}
		}

		void PrintTree(Transform t, int depth)
		{
			var comps = t.gameObject.GetComponents(typeof(Component)).Where(c => !(c is Transform)).Select(c => c.GetType().Name);
			Out.WriteLine(new string(' ', depth * 2) + t.name + (t.gameObject.activeSelf ? "" : " (inactive)") + " [" + string.Join(", ", comps) + "]");
			foreach (Transform c in t) PrintTree(c, depth + 1);
		}
	}
}
