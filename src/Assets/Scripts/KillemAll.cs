/*
 * Bootstraps the persistent game root and shows loading progress while it waits for authorization
 * and builds the data layer. Start resets the command channels, subscribes to GUI and
 * authorization events, and keeps this object across scene loads. It then makes sure the input,
 * Tapjoy and iOS-callback holder objects exist, destroys other scene objects, and starts
 * WaitThenDownloadServerData. That coroutine does one step per frame: it waits out a few frames,
 * blocks until an authorization status event has arrived, creates and fills the SQLite data
 * manager in stages, and finally adds DialogsController and ModelGame. Each stage calls
 * IncProgress, and OnDestroy releases the subscriptions and the data manager.
 */
#define ITT_LOG_FILE

using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using Assets.Plugins;
using Assets.Plugins.Common;
using Assets.Plugins.Evolution.Protocols;
using Evolution.Protocols.External;
using HutongGames.PlayMaker;
using Yarx;
using UnityEngine;
using Debug = UnityEngine.Debug;
using Random = UnityEngine.Random;

internal class KillemAll : MonoBehaviour
{
	/// <summary>
	/// The float is compared with an int counter, so the wait loop runs for i = 0, 1, 2: three
	/// frames.
	/// </summary>
	private const float MaxWaitCount = 3;

	public static readonly string ObjectName = "__gameModelDontAddAnything";
	private static readonly string InputManagerName = "__inputManagerDontDelete";
	private static readonly string IOSCallbacksName = "__ioscallbacks";
    private static readonly string TapjoyName = "__tapjoy";
    public UILabel Digits;
	/// <summary>
	/// Static, so it outlives this instance; only OnAuthStatusEvent writes it, and nothing here
	/// sets it back to false.
	/// </summary>
	private static bool _bRecieveAuthEvent;

	/// <summary>
	/// Holds every stream subscription made in Start, so OnDestroy can release them all with one
	/// call.
	/// </summary>
	private CompositeDisposable _subscriptions = new CompositeDisposable();
	private int _progress;

	internal float _serverDataDownloadStartTime;

	public DataManagerSqlite _dataManager;

	private void SetLoadingProgress(string progress)
	{
		if (Digits != null)
			Digits.text = progress;
	}

	private void IncProgress()
	{
		_progress++;
		D.File("[IncProgress]", _progress, ProfileApi.IosMemStat());
		// Percent of a fixed 13 steps, truncated to int and not clamped: for example, _progress 6
		// gives 600 / 13 = 46.15, shown as "46 %".
		var p = (int)(_progress * 100f / 13f);
		SetLoadingProgress(p + " %");
        Utils.LogWarning("-----PPPPPPPPPP", p);
	}

	private void Update()
	{
		// Logs memory only for the first 20 frames.
		if (Time.frameCount <= 20)
			D.File("[KillEmAl]", "[UPDATE]", ProfileApi.IosMemStat());
	}
	private void Awake()
	{
		D.File("[KillEmAl]", "[AWAKE]", ProfileApi.IosMemStat());
	}

	private void Start()
	{
		D.File("[KillEmAl]", "[START]", "[BEGIN]", ProfileApi.IosMemStat());
		FsmLog.LoggingEnabled = false;
		Utils.LogNoFrameInfo("KILLEMALLSTART");
		// Done before subscribing, so the subscriptions below attach to the freshly reset
		// channels.
		CommandsStreams.ResetChans();
		_progress = 0;
		IncProgress();
		_subscriptions.Add(CommandsStreams.Main.Subscribe<GUISwitch>(OnGUISwitch));
		_subscriptions.Add(CommandsStreams.Main.Subscribe<GUIAfterSwitch>(OnGUIAfterSwitch));
		_subscriptions.Add(CommandsStreams.Main.Subscribe<ModelGameStateChanged>(OnModelGameStateChanged));
		_subscriptions.Add(CommandsStreams.External.Subscribe<AuthorizationStatusEvent>(OnAuthStatusEvent));

		DontDestroyOnLoad(gameObject);

		var inputObject = GameObject.Find(InputManagerName);
		if (inputObject == null)
		{
			inputObject = new GameObject();
			inputObject.name = InputManagerName;
			inputObject.AddComponent<InputManager>();
			DontDestroyOnLoad(inputObject);
			var asset = Utils.LoadResource("GUI/FingerGestures");
			var gestureObject = (GameObject)Instantiate(asset);
			gestureObject.transform.parent = inputObject.transform;
			gestureObject.GetComponent<PinchRecognizer>().EventMessageTarget = inputObject;
			gestureObject.GetComponent<TouchRecognizer>().EventMessageTarget = inputObject;
		}

        var tapjoyObject = GameObject.Find(TapjoyName);
        if (tapjoyObject == null)
        {
            tapjoyObject = new GameObject();
            tapjoyObject.name = TapjoyName;
            var asset = Utils.LoadResource("Tapjoy");
            var gestureObject = (GameObject)Instantiate(asset);
            gestureObject.transform.parent = tapjoyObject.transform;
            DontDestroyOnLoad(tapjoyObject);
        }

		var iosCallbackObject = GameObject.Find(IOSCallbacksName);
		if (iosCallbackObject == null)
		{
			iosCallbackObject = new GameObject();
			iosCallbackObject.name = IOSCallbacksName;
			iosCallbackObject.AddComponent<IOSCallbacks>();
			DontDestroyOnLoad(iosCallbackObject);
		}
		// Any scene object whose root is not one of the four holder names is destroyed, including
		// objects a reloaded startup scene may have added.
		foreach (GameObject go in FindSceneObjectsOfType(typeof(GameObject)))
		{
			var objName = go.transform.root.name;
			if (objName != ObjectName && objName != InputManagerName && objName != IOSCallbacksName && objName != TapjoyName)
				Destroy(go);
		}

		// Runs after the sweep, so the sweep judged this object by its scene name; from here on
		// GameObject.Find(ObjectName) no longer returns it.
		name = ObjectName + "OLD";

		StartCoroutine(WaitThenDownloadServerData());

        UnityApi.SetCallbackObjectName(IOSCallbacksName);
        GoogleDrive.Init(IOSCallbacksName, "IcloudCallback");
		UnityApi.HideStartLoading();
		D.File("[KillEmAl]", "[START]", "[END]", ProfileApi.IosMemStat());
	}

	private void OnGUIAfterSwitch(GUIAfterSwitch msg)
	{
		if (msg.Next == GUIType.MainMenu)
		{
			ModelGame.I.CheckExternalNotifications();
			tryShowAdManFullscreen();
		}
	}

	private void tryShowAdManFullscreen()
	{
		// With no player yet the level defaults to 1; the ad is shown whenever the level is not
		// negative.
		var playerlevel = (ModelGame.I.Player == null) ? 1 : (int)ModelGame.I.Player.Level.CurrentValue;
        if (playerlevel >= 0)
        {
		    ModelGame.I.AdManManager.ShowFullscreen();
		}
	}

	private void OnModelGameStateChanged(ModelGameStateChanged msg)
	{
	}

	private void OnAuthStatusEvent(AuthorizationStatusEvent ev)
	{
		_bRecieveAuthEvent = true;
	}

	private void OnGUISwitch(GUISwitch msg)
	{
		// Entering or leaving the main menu both drop the GUIRoot child.
		if (msg.Current == GUIType.MainMenu || msg.Next == GUIType.MainMenu)
			StartCoroutine(DestroyGUIRoot());
	}

	private IEnumerator DestroyGUIRoot()
	{
		// Waits one frame, so the child is removed after the switch message has been handled; if
		// no GUIRoot exists under this object, nothing happens.
		yield return null;
		var guiRoot = Utils.FindChildByName(this.transform, "GUIRoot");

		if (guiRoot != null)
		{
			var g = guiRoot.gameObject;
			Destroy(g);
		}
	}

	private void OnDisable()
	{
	}

	private void OnDestroy()
	{
		Utils.DisposeAndSetNull(ref _subscriptions);
		Utils.DisposeAndSetNull(ref _dataManager);
	}

	private void OnLevelWasLoaded(int levelId)
	{
		// Each scene load also advances the progress label, on top of the steps in Start and the
		// coroutine.
		IncProgress();
	}
	
	private IEnumerator WaitThenDownloadServerData()
	{
		for (int i = 0; i < MaxWaitCount; i++)
		{
			IncProgress();
			yield return null;
		}
		IncProgress();
		yield return null;
		// Polls once per frame until an authorization status event has been received; if one
		// arrived earlier, even for a previous instance, there is no wait.
		while (!_bRecieveAuthEvent)
		{
			yield return null;
		}
		
		_serverDataDownloadStartTime = Time.realtimeSinceStartup;

		var pathes = ModelGame.Pathes;
		Debug.Log(String.Format("[StartGame] Init pathes for games. savePath = {0}", pathes.SavePath));

		// Built only after authorization, using the language and the resource, save and admin
		// paths from ModelGame.Pathes.
		_dataManager = new DataManagerSqlite(UnityApi.Language, pathes.ResourcesPath, pathes.SavePath, pathes.AdminUrl);

		_dataManager.Start();
		IncProgress();
		// Each yield lets a frame render, so the progress label updates between the heavy data
		// steps.
		yield return null;

		_dataManager.CreateStableFromResources();
		IncProgress();
		yield return null;

        try
        {
            // A failure here is logged and swallowed, so loading still goes on to CreateStorage.
            _dataManager.CreateContentFromInternet();
        }
        catch (Exception ex)
        {
            Debug.Log("CreateContentFromInternet failed" + Utils.MessageAndStacktraceWithInners(ex));
            Utils.LogNoFrameInfo("CreateContentFromInternet failed", Utils.MessageAndStacktraceWithInners(ex));
        }
        IncProgress();
		yield return null;

		_dataManager.CreateStorage();
		IncProgress();
		yield return null;

		gameObject.AddComponent<DialogsController>();
		// Added last, once storage exists; the coroutine ends here.
		gameObject.AddComponent<ModelGame>();

		IncProgress();
		yield return null;
	}
}
