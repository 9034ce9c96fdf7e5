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
			Engine.RegisterScene(FirstScene, BuildKillemAll);
			Engine.RegisterScene("game_startup", BuildStartup);
			Engine.RegisterScene("killemall", BuildKillemAll);
			Engine.RegisterScene("farm", BuildFarm);
			Engine.RegisterScene("player_info", BuildPlayerInfo);
			Engine.RegisterScene("battle2", BuildBattle);
			Engine.RegisterScene("arena_001", BuildArena);
			Engine.RegisterScene("shaders", BuildShaders);
			Engine.RegisterScene("runner", BuildRunner);
		}

		/// <summary>
		/// The first scene, and "killemall" (ModelGame.GotoStartMenu's restart): the model's root with KillemAll
		/// and the loading screen, the GUIRoot child (that KillemAll drops
		/// at the main menu) with the Digits label.
		/// KillemAll destroys every other root, adds ModelGame, which loads "game_startup".
		/// </summary>
		static void BuildKillemAll()
		{
			var killemAll = Engine.FindType("KillemAll");
			var rootName = killemAll?.GetField("ObjectName", BindingFlags.Public | BindingFlags.Static)?.GetValue(null) as string ?? "__gameModelDontAddAnything";
			var root = Root(rootName, "KillemAll");
			var guiRoot = new GameObject("GUIRoot");
			guiRoot.transform.parent = root.transform;
			guiRoot.AddComponent<UIRoot>();
			var digits = new GameObject("Digits");
			digits.transform.parent = guiRoot.transform;
			var label = Add(digits, "UILabel");
			var k = root.GetComponent("KillemAll");
			if (k != null && label != null) k.GetType().GetField("Digits").SetValue(k, label);
		}

		/// <summary>
		/// "game_startup", loaded by ModelGame once the data is in: GUIController with its UI root and camera (whose
		/// background colour BackgroundController sets), and
		/// GameController (its state machine) and the launch bonus's day count (LaunchBonusUpdater) on GUIController's object, which GUIController keeps over the loads
		/// of the levels GameController goes to; the wait screen (its message's label), the scene loader, the startup screen and the frame counter;
		/// the sound, music and voice singletons that ModelGame.ResetSettings sets (a music track of each theme, its blank clip
		/// in Resources/music; a button sound of each kind, in Resources/sounds/gui); the unit views' cache (UnitViewCache, kept over the loads: the battle's and the turret's, polygon's
		/// and airport's windows take their units from it); the tutorials, whose states
		/// the save holds, with their hint window's prefab; GameController's atlases.
		/// </summary>
		static void BuildStartup()
		{
			var soundRoot = Root("Sound", "SoundController", "MusicController", "VoiceController");
			var music = soundRoot.GetComponent("MusicController");
			foreach (var theme in new[] { "Gameplay", "Fight", "Boss", "MainMenu", "Runner" })
				music?.GetType().GetField(theme + "Tracks").SetValue(music, new[] { theme.ToLowerInvariant() });
			// the buttons' sounds of each kind (blank clips in Resources/sounds/gui, named after the kind)
			var sounds = soundRoot.GetComponent("SoundController");
			foreach (var kind in new[] { "Default", "Production", "ResourceNotEnough", "ResourceSpent", "TapBot" })
				sounds?.GetType().GetField("ButtonSounds" + kind).SetValue(sounds, new[] { "button_" + kind.ToLowerInvariant() });
			Root("UnitViewCache", "UnitViewCache");
			var tutorials = Root("Tutorials", "TutorialsController").GetComponent("TutorialsController");
			tutorials?.GetType().GetField("TutorialWindowPrefab").SetValue(tutorials, Resources.Load("GUI/Tutorial/TutorialWindow"));
			var uiRoot = Root("UI Root", "UIRoot");
			var camera = new GameObject("Camera");
			camera.transform.parent = uiRoot.transform;
			var cam = camera.AddComponent<Camera>();
			cam.orthographic = true;
			cam.orthographicSize = 1f;
			cam.nearClipPlane = -10f;
			cam.farClipPlane = 10f;
			camera.AddComponent<UICamera>();
			camera.AddComponent<AudioListener>();
			Add(camera, "BackgroundController");
			var gui = Root("GUIController", "GUIController", "GameController", "LaunchBonusUpdater");
			var c = gui.GetComponent("GUIController");
			if (c == null) return;
			var t = c.GetType();
			t.GetField("_uiRoot").SetValue(c, uiRoot.GetComponent<UIRoot>());
			var loader = Child(camera, "SceneLoader", false);
			t.GetField("SceneLoaderRoot").SetValue(c, loader);
			// The battle's loading screen: its texture pack (the art, a blank texture on its material, and the hint).
			var pack = Add(loader, "SceneLoaderTexturePack");
			if (pack != null)
			{
				var art = Child(loader, "Art", true).AddComponent<UITexture>();
				art.material = new Material((Shader)null);
				pack.GetType().GetField("Art").SetValue(pack, art);
				pack.GetType().GetField("HintLabel").SetValue(pack, Child(loader, "Hint", true).AddComponent<UILabel>());
			}
			t.GetField("StartupRoot").SetValue(c, Child(camera, "Startup", true).transform);
			var wait = Child(camera, "WaitScreen", false);
			var waitScreen = Add(wait, "WaitScreen");
			waitScreen?.GetType().GetField("TextLabel").SetValue(waitScreen, Child(wait, "Text", true).AddComponent<UILabel>());
			t.GetField("WaitScreenRoot").SetValue(c, waitScreen);
			t.GetField("FSMPrefab").SetValue(c, Resources.Load("GUI/GUIControllerFSM"));
			// The frame counter (UIFPS, its label), which GUIController keeps over the loads: an admin's shows, anyone else's goes.
			var fps = Child(camera, "FpsCounter", true);
			var counter = Add(fps, "UIFPS");
			counter?.GetType().GetField("FpsLabel").SetValue(counter, fps.AddComponent<UILabel>());
			t.GetField("FpsCounter").SetValue(c, fps.transform);
			// GameController's item, building and bot atlases: art not shipped, so blank placeholders.
			var game = gui.GetComponent("GameController");
			if (game == null) return;
			foreach (var name in new[] { "ItemsAtlas", "BuildingAtlas", "BotsAtlas" })
				game.GetType().GetField(name).SetValue(game, Add(Child(gui, name, true), "UIAtlas"));
			// The splash that a screen's button plays as it comes in (the battle's win screen).
			game.GetType().GetField("ButtonSplashPrefab").SetValue(game, Resources.Load("GUI/Common/ButtonSplash", Engine.FindType("ButtonSplashAnimator")));
		}

		/// <summary>
		/// "farm", the level of the location, map and globe screens: WorldController (its static I, set in Awake, and
		/// UICamera's generic handler) with the 3D world and the globe it makes from its prefabs, and its SWF root; FxManager
		/// (its static I, set in Awake), which makes the match-3 game's effects; the units' shadows (the turret's and the
		/// polygon's windows show units in the 3D world).
		/// </summary>
		static void BuildFarm()
		{
			Root("FxManager", "FxManager");
			var world = Root("World", "WorldController");
			var c = world.GetComponent("WorldController");
			if (c == null) return;
			var t = c.GetType();
			t.GetField("World3d").SetValue(c, Resources.Load("World/World3d"));
			t.GetField("GlobePrefab").SetValue(c, Resources.Load("World/Globe"));
			t.GetField("SwfRoot").SetValue(c, Child(world, "SwfRoot", true).transform);
			Shadows();
		}

		/// <summary>
		/// "player_info", the viewer of a player's squad (GameController's PlayerInfoViewer state): PlayerInfoViewerController,
		/// which takes the viewer's data and shows the units; CameraOrbitController (its static I, set in Start) with the
		/// Target it moves; CameraController (its static I, set in Start) with the SingleCamera that the info windows follow
		/// (the shown units' views come from game_startup's UnitViewCache).
		/// </summary>
		static void BuildPlayerInfo()
		{
			Root("PlayerInfoViewer", "PlayerInfoViewerController");
			var orbit = Root("CameraOrbit", "CameraOrbitController");
			var c = orbit.GetComponent("CameraOrbitController");
			if (c != null) c.GetType().GetField("Target").SetValue(c, Child(orbit, "Target", true).transform);
			var camera = Root("Camera", "CameraController");
			c = camera.GetComponent("CameraController");
			if (c != null) c.GetType().GetField("SingleCamera").SetValue(c, camera.AddComponent<Camera>());
			Shadows();
		}

		/// <summary>
		/// "battle2", loaded additively over the arena (GameController.LoadArena): the battle view's BattleController
		/// (its static I, set in Awake; its sides it adds itself) and BattleSniperController, and the battle camera
		/// (CameraController, static I set in Start, with its camera FSM from Resources/Battle/BattleCamera).
		/// </summary>
		static void BuildBattle()
		{
			Root("Battle", "BattleController", "BattleSniperController");
			var pool = Add(new GameObject("DamagePrefab"), "SpawnPool");
			if (pool != null) pool.GetType().GetField("poolName").SetValue(pool, "DamagePrefab");
			var camera = Object.Instantiate(Resources.Load("Battle/BattleCamera")) as GameObject;
			if (camera != null) camera.name = "BattleCamera";
			Shadows();
		}

		/// <summary>The units' shadows (ShadowsManager, its static I set in Start, on the scene's light), in the battle, the squad viewer and the farm.</summary>
		static void Shadows()
		{
			Root("Shadows", "ShadowsManager", "UnityEngine.Light");
		}

		/// <summary>
		/// "arena_001", the arena GameController.ChangeState loads for a battle (a location's arena names come from its
		/// data, "arena_001" when it names none): ArenaPivots2, which BattleController finds, with the camera points and
		/// the player's and enemies' slots.
		/// </summary>
		static void BuildArena()
		{
			var arena = Root("Arena", "ArenaPivots2");
			var c = arena.GetComponent("ArenaPivots2");
			if (c == null) return;
			var t = c.GetType();
			t.GetField("Camera").SetValue(c, Child(arena, "Camera", true).transform);
			t.GetField("CameraUp").SetValue(c, Child(arena, "CameraUp", true).transform);
			foreach (var side in new[] { "PlayerSlots", "EnemySlotsFar", "EnemySlotsMiddle", "EnemySlotsNear" })
			{
				var slots = new Transform[3];
				for (var i = 0; i < 3; i++)
				{
					slots[i] = Child(arena, side + i, true).transform;
					slots[i].position = new Vector3(i * 2f - 2f, 0f, side == "PlayerSlots" ? 0f : side == "EnemySlotsNear" ? 5f : side == "EnemySlotsMiddle" ? 10f : 15f);
				}
				t.GetField(side).SetValue(c, slots);
			}
		}

		/// <summary>
		/// "shaders", which the main menu's start loads over the level while the wait screen shows: ShaderCache (it keeps
		/// itself over the loads, warms the shaders up and hides the wait screen).
		/// </summary>
		static void BuildShaders()
		{
			Root("ShaderCache", "ShaderCache");
		}

		/// <summary>
		/// "runner", the runner minigame's level (GameController.LevelNameRunner): RunnerController (its static I, set in Start) with
		/// the route's section, obstacle, bullet, missile and bonus prefabs, the robodog and the spider (their FSMs and effect
		/// points), the camera (Camera.main) and the target mark on the spider, all in Resources/Runner/Runner; and FxManager
		/// (its static I, set in Awake), which makes the shots' and hits' effects.
		/// </summary>
		static void BuildRunner()
		{
			Root("FxManager", "FxManager");
			var runner = Object.Instantiate(Resources.Load("Runner/Runner")) as GameObject;
			runner.name = "Runner";
			runner.transform.Find("Camera").gameObject.tag = "MainCamera";
		}

		static GameObject Child(GameObject parent, string name, bool active)
		{
			var go = new GameObject(name);
			go.transform.parent = parent.transform;
			go.SetActive(active);
			return go;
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

		/// <summary>Runs one typed line: "frames N", "tree", "screens", "tap PATH", "drag PATH DX DY", "type PATH TEXT", "key NAME", "quit".</summary>
		public void Execute(string line)
		{
			var parts = line.Trim().Split(new[] { ' ' }, 2, StringSplitOptions.RemoveEmptyEntries);
			if (parts.Length == 0) return;
			var arg = parts.Length > 1 ? parts[1].Trim() : "";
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
				case "screens":
				case "s":
					PrintScreens();
					break;
				case "tap":
				case "t":
					Tap(arg);
					break;
				case "drag":
					Drag(arg);
					break;
				case "type":
					TypeText(arg);
					break;
				case "key":
					KeyCode key;
					if (!Enum.TryParse(arg, true, out key)) break;
					Input.Down.Add(key);
					Step(1);
					Input.Down.Clear();
					break;
				case "quit":
				case "q":
					// The player leaves the game: the device pauses it (it goes to the background), then it quits.
					Engine.Broadcast("OnApplicationPause", true);
					Engine.Broadcast("OnApplicationQuit");
					Quit = true;
					break;
				default:
					Out.WriteLine("commands: frames N | tree | screens | tap PATH | drag PATH DX DY | type PATH TEXT | key NAME | quit");
					break;
			}
		}

		void PrintTree(Transform t, int depth)
		{
			var comps = t.gameObject.GetComponents(typeof(Component)).Where(c => !(c is Transform)).Select(c => c.GetType().Name);
			Out.WriteLine(new string(' ', depth * 2) + t.name + (t.gameObject.activeSelf ? "" : " (inactive)") + " [" + string.Join(", ", comps) + "]");
			foreach (Transform c in t) PrintTree(c, depth + 1);
		}

		// ---- the player's screen: what the NGUI trees show ----

		/// <summary>Prints each active NGUI tree (under a UIRoot, or a UIPanel outside any root) with paths.</summary>
		void PrintScreens()
		{
			var tops = Engine.LiveObjects().Where(g => g.activeInHierarchy && IsScreenTop(g)).ToList();
			if (tops.Count == 0)
			{
				Out.WriteLine("no active screen (no UIRoot or UIPanel in the scene)");
				return;
			}
			foreach (var top in tops) PrintScreen(top.transform, 0);
			if (UICamera.eventHandler == null) Out.WriteLine("(no UICamera: taps reach nothing)");
			else if (UICamera.disableInput) Out.WriteLine("(input is locked)");
		}

		static bool IsScreenTop(GameObject go)
		{
			if (go.GetComponent<UIRoot>() == null && go.GetComponent<UIPanel>() == null) return false;
			for (var t = go.transform.parent; t != null; t = t.parent)
				if (t.GetComponent<UIRoot>() != null || t.GetComponent<UIPanel>() != null) return false;
			return true;
		}

		void PrintScreen(Transform t, int depth)
		{
			Out.WriteLine(new string(' ', depth * 2) + PathOf(t) + Describe(t.gameObject));
			foreach (Transform c in t)
				if (c.gameObject.activeSelf) PrintScreen(c, depth + 1);
		}

		/// <summary>What the object shows: its labels' text, sprites, textures, inputs, bars, and whether a tap reaches it.</summary>
		static string Describe(GameObject go)
		{
			var parts = new List<string>();
			foreach (var w in go.GetComponents<UIWidget>())
			{
				string s;
				var label = w as UILabel;
				var sprite = w as UISprite;
				if (label != null) s = "\"" + NGUITools.StripSymbols(label.text).Replace("\n", "\\n") + "\"";
				else if (sprite != null) s = "sprite " + (sprite.spriteName ?? "(none)") + (sprite is UIFilledSprite ? " " + Mathf.RoundToInt(((UIFilledSprite)sprite).fillAmount * 100f) + "%" : "");
				else if (w is UITexture) s = "texture " + (w.mainTexture != null ? w.mainTexture.name : "(none)");
				else s = w.GetType().Name;
				if (!w.enabled) s += " (hidden)";
				else if (w.alpha <= 0f) s += " (transparent)";
				else if (IsClipped(w)) s += " (clipped)";
				parts.Add(s);
			}
			var input = go.GetComponent<UIInput>();
			if (input != null) parts.Add("input \"" + input.text + "\"" + (input.selected ? " (selected)" : ""));
			var slider = go.GetComponent<UISlider>();
			if (slider != null) parts.Add("slider " + slider.sliderValue.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture));
			var bar = go.GetComponent<UIScrollBar>();
			if (bar != null) parts.Add("scroll " + bar.scrollValue.ToString("0.00", System.Globalization.CultureInfo.InvariantCulture));
			if (TakesTaps(go))
			{
				var col = go.GetComponent<Collider>();
				var button = go.GetComponent<UIButton>();
				parts.Add(col == null || !col.enabled || (button != null && !button.isEnabled) ? "[button, disabled]" : "[button]");
			}
			return parts.Count == 0 ? "" : "  " + string.Join("  ", parts);
		}

		static bool IsClipped(UIWidget w)
		{
			var panel = NGUITools.FindInParents<UIPanel>(w.gameObject);
			return panel != null && !panel.IsVisible(w.transform.position);
		}

		/// <summary>An object with a collider and something that answers NGUI's touch messages.</summary>
		static bool TakesTaps(GameObject go)
		{
			if (go.GetComponent<Collider>() == null) return false;
			foreach (var b in go.GetComponents<MonoBehaviour>())
				for (var t = b.GetType(); t != null && t != typeof(MonoBehaviour); t = t.BaseType)
					if (t.GetMethods(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly).Any(m => TouchMessages.Contains(m.Name))) return true;
			return false;
		}

		static readonly string[] TouchMessages = { "OnClick", "OnPress", "OnDrag", "OnSelect" };

		/// <summary>The path the tap line takes: names from the scene root, "#2" for the second sibling of the same name.</summary>
		static string PathOf(Transform t)
		{
			var names = new List<string>();
			for (; t != null; t = t.parent)
			{
				var siblings = t.parent != null ? t.parent.Cast<Transform>() : Engine.Roots().Select(r => r.transform);
				var same = siblings.Where(s => s.name == t.name).ToList();
				var index = same.IndexOf(t);
				names.Insert(0, index > 0 ? t.name + "#" + (index + 1) : t.name);
			}
			return string.Join("/", names);
		}

		/// <summary>The active object at a path printed by "screens" (or null).</summary>
		static GameObject Resolve(string path)
		{
			IEnumerable<Transform> level = Engine.Roots().Select(r => r.transform);
			Transform found = null;
			foreach (var part in path.Trim().Trim('/').Split('/'))
			{
				var name = part;
				var index = 1;
				var hash = part.LastIndexOf('#');
				int i;
				if (hash > 0 && int.TryParse(part.Substring(hash + 1), out i)) { name = part.Substring(0, hash); index = i; }
				found = level.Where(x => x.name == name).Skip(index - 1).FirstOrDefault();
				if (found == null) return null;
				level = found.Cast<Transform>();
			}
			return found != null && found.gameObject.activeInHierarchy ? found.gameObject : null;
		}

		// ---- the player's touch: the host is NGUI's mouse ----

		/// <summary>Points at the object and presses (one frame), then releases (the next frame).</summary>
		void Tap(string path)
		{
			var go = Touchable(path);
			if (go == null) return;
			Press(go);
			Release();
			Out.WriteLine("[tap] " + PathOf(go.transform));
		}

		/// <summary>"drag PATH DX DY": presses on the object, moves DX, DY screen pixels over four frames, releases.</summary>
		void Drag(string arg)
		{
			var words = arg.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			float dx = 0, dy = 0;
			if (words.Length < 3 || !float.TryParse(words[words.Length - 2], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out dx)
				|| !float.TryParse(words[words.Length - 1], System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out dy))
			{
				Out.WriteLine("drag PATH DX DY (screen pixels)");
				return;
			}
			var go = Touchable(string.Join(" ", words.Take(words.Length - 2)));
			if (go == null) return;
			Press(go);
			const int steps = 4;
			for (var i = 1; i <= steps; i++)
			{
				UICamera.HostOffset = new Vector2(dx, dy) * ((float)i / steps);
				Step(1);
			}
			Release();
			UICamera.HostOffset = Vector2.zero;
			Out.WriteLine("[drag] " + PathOf(go.transform) + " by " + dx + ", " + dy);
		}

		/// <summary>"type PATH TEXT": taps the input (it takes the selection), types TEXT and Return in one frame.</summary>
		void TypeText(string arg)
		{
			var words = arg.Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			GameObject go = null;
			var k = words.Length;
			for (; k > 0 && go == null; k--) go = Resolve(string.Join(" ", words.Take(k)));
			if (go == null || go.GetComponent<UIInput>() == null)
			{
				Out.WriteLine(go == null ? "type PATH TEXT: no active object at that path" : PathOf(go.transform) + " has no UIInput");
				return;
			}
			var text = string.Join(" ", words.Skip(k + 1));
			if (Touchable(PathOf(go.transform)) == null) return;
			Press(go);
			Release();
			Input.inputString = text + "\n";
			Step(1);
			Input.inputString = "";
			Out.WriteLine("[type] " + PathOf(go.transform) + ": " + text);
		}

		/// <summary>The object at the path, if NGUI's touch can reach it; else says why not.</summary>
		GameObject Touchable(string path)
		{
			var go = Resolve(path);
			if (go == null) { Out.WriteLine("no active object at '" + path + "' (see: screens)"); return null; }
			if (UICamera.eventHandler == null) { Out.WriteLine("no UICamera in the scene: taps reach nothing"); return null; }
			var col = go.GetComponent<Collider>();
			if (col == null || !col.enabled) { Out.WriteLine(PathOf(go.transform) + " has no enabled collider: NGUI's touch does not reach it"); return null; }
			if (UICamera.disableInput) Out.WriteLine("(input is locked: UICamera sends nothing)");
			return go;
		}

		void Press(GameObject go)
		{
			UICamera.HostPointed = go;
			UICamera.HostOffset = Vector2.zero;
			UICamera.HostDown = true;
			Step(1);
		}

		void Release()
		{
			UICamera.HostDown = false;
			Step(1);
		}
	}
}
