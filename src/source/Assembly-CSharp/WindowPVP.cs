/*
 * Runs the PVP window: world, local and local-user rating lists plus a fight log, placed inside a
 * horizontally paged panel, with a loader shown while requests are pending. The static Show checks
 * availability, stores the requested tab in a shared static context and pushes the window. The
 * first Update, and every later OnEnable, calls Init. Init sets up the lists, sizes the panel,
 * jumps to the stored tab, subscribes to ModelPVPResponse and requests ratings. Responses toggle
 * the loader and refresh the lists; OnDisable unsubscribes and releases every list.
 */
using System;

using Assets.Plugins.Evolution.Protocols.GUICommands;
using Assets.Plugins.GameModel;
using Evolution;
using Evolution.Client;
using Evolution.Protocols.PVP;
using ServerData;
using UnityEngine;


using Random = UnityEngine.Random;

public class WindowPVP : MonoBehaviour
{
	public enum Tab : int
	{
		Opponents = 0,
		FightLog,
		WorldRaiting,
		Raiting,
		LocalRaiting,
        ForceOutRating,
        ForceOutRatingInfo,
        ForceOutFightLog,
	}

	private class Context
	{
		public WindowPVP.Tab tab;

		public Context()
		{
			tab = WindowPVP.Tab.WorldRaiting;
		}
	}

	/// <summary>
	/// Static, so the last tab survives closing and reopening the window; it starts at
	/// WorldRaiting.
	/// </summary>
	private static Context _context = new Context();

	private ProfilePanelsController _panels;
	private bool _started;

	Yarx.CompositeDisposable _subscriptions;

	public UIDraggablePanel HorizontalPanel;
	public Transform Loader;
	public PVPRaitingController WorldRaiting;
	public PVPRaitingController Raiting;
	public PVPRaitingController LocalRaiting;
	public PVPFightLogController FightLog;

	private void Awake()
	{
		_panels = GetComponent<ProfilePanelsController>();
	}

	private void OnEnable()
	{
		// On the first enable _started is still false, so the initial Init waits for Update; later
		// enables call Init here directly.
		if (_started)
		{
			// Scene Restart
			Init();
		}
		_panels.OnTabChanged += OnPageChanged;
	}

	private void OnDisable()
	{
		_panels.OnTabChanged -= OnPageChanged;
		StopAllCoroutines();
		// Set to null after disposing, so a second disable, or a disable before Init, skips the
		// dispose.
		if (_subscriptions != null)
		{
			_subscriptions.Dispose();
			_subscriptions = null;
		}
		FightLog.Release();
		LocalRaiting.Release();
		Raiting.Release();
		WorldRaiting.Release();
	}

	private void Init()
	{
		WorldRaiting.Init(PVPRaitingController.RaitingType.World, HorizontalPanel, 0);
		Raiting.Init(PVPRaitingController.RaitingType.Local, HorizontalPanel, 0);
		LocalRaiting.Init(PVPRaitingController.RaitingType.LocalUser, HorizontalPanel, 0);
		// The fight log gets a getter that reads the model's current fight log each time it is
		// called, not a fixed copy.
		FightLog.Init(() => { return ModelGame.I.Client.PVP.FightLog; }, true);

		// The loader's visibility starts from the model's RaitingLoading flag.
		ShowLoader(PVP.RaitingLoading);
		AdjustSize();
		SwitchTab(_context.tab, true);

		_subscriptions = new Yarx.CompositeDisposable();
		_subscriptions.Add(CommandsStreams.Client.Subscribe<ModelPVPResponse>(OnModelPVPResponse));

		// request actual data
		PVP.GetRaiting();
	}

	private void ResetPosition()
	{
		var panel = HorizontalPanel.GetComponent<UIPanel>();
		var clip = panel.clipRange;
		// Moves the clip down by half its height: a clip height of 400 gives a y offset of -200.
		// The panel itself returns to its local origin.
		panel.clipRange = new Vector4(0, -clip.w / 2, clip.z, clip.w);
		HorizontalPanel.transform.localPosition = new Vector3(0, 0, 0);
	}

	private void AdjustSize()
	{
        var size = UICamera.ScreenSize2D;
		const float top = 0;
        const float bottom = 200;
        // The clip spans the full screen width and the height minus 200 reserved at the bottom.
        // For a 1280x720 screen that is 1280 by 520, and ResetPosition then offsets it by -260.
        var height = size.y - top - bottom;
		HorizontalPanel.GetComponent<UIPanel>().clipRange = new Vector4(
			0,
			0,
			size.x,
            height);
		ResetPosition();

        // Each grid cell is one screen wide, so each tab page fills the visible width.
        _panels.ScreensGrid.cellWidth = size.x;
        _panels.ScreensGrid.Reposition();
	}

	private void ShowLoader(bool show)
	{
		// The panel and the loader are always shown opposite to each other.
		HorizontalPanel.gameObject.SetActive(!show);
		Loader.gameObject.SetActive(show);

		var loaderTxPack = Loader.GetComponentInChildren<SceneLoaderTexturePack>();
		if (loaderTxPack != null)
		{
			loaderTxPack.SetNextTexure(SceneLoaderTexturePack.TextureType.PvpInfo);
		}
	}

	private void Update()
	{
		// The first Update performs the initial Init and sets _started, which tells OnEnable to
		// run Init itself on later enables.
		if (!_started)
		{
			_started = true;
			Init();
		}
	}

	private void Invalidate()
	{
		LocalRaiting.Invalidate();
		Raiting.Invalidate();
		WorldRaiting.Invalidate();
		
		FightLog.Invalidate();
	}

	private void OnTabButtonClick(GameObject sender)
	{
		var tab = sender.GetComponent<PVPTabButton>().Tab;
		SwitchTab(tab);
	}

	private void OnModelPVPResponse(ModelPVPResponse msg)
	{
		// Each request event shows the loader and each response hides it. A rating response also
		// refreshes all lists, and a successful user data response that carries data opens the
		// info viewer.
		switch (msg.EventType)
		{
		case ModelPVPResponse.EventTypeE.AttackOpponentRequest:
		case ModelPVPResponse.EventTypeE.RaitingRequest:
		case ModelPVPResponse.EventTypeE.UserDataRequest:
			ShowLoader(true);
			break;

		case ModelPVPResponse.EventTypeE.RaitingResponse:
			ShowLoader(false);
			Invalidate();
			break;

		case ModelPVPResponse.EventTypeE.AttackOpponentResponse:
			ShowLoader(false);
			break;

		case ModelPVPResponse.EventTypeE.UserDataResponse:
			ShowLoader(false);
			if (msg.Success && msg.UserData != null)
			{
				PVP.StartPVPInfoViewer(msg.UserData, msg.UserId, msg.UserCountry);
			}
			break;
		}

		// An unsuccessful message of any event type also shows the connection error box.
		if (!msg.Success)
		{
			GUIController.I.ShowMessageBox("PVPConnectionError", "Close", () => { }, false, true, false);
		}
	}

	private void OnPageChanged(Transform tab)
	{
		// Keeps the shared context in step with tabs changed by paging, so the parameterless Show
		// reopens the last viewed tab.
		var button = Utils.Find(_panels.Buttons, a => a.Tab == tab);
		if (button)
		{
			_context.tab = button.GetComponent<PVPTabButton>().Tab;
		}
	}

	public void SwitchTab(Tab tab, bool instant = false)
	{
		var button = Utils.Find(_panels.Buttons, (item) => { return item.GetComponent<PVPTabButton>().Tab == tab; });
		_panels.SwitchTab(button, instant);
	}

	public ModelPVP PVP
	{
		get { return ModelGame.I.Client.PVP; }
	}

	public static void Show(Tab tab)
	{
		// When PVP is unavailable the window is not pushed and the stored tab stays unchanged. The
		// three rating tabs show RaitingNotAvailable; every other tab shows PVPNotAvailable.
		if (false == ModelGame.I.Client.PVP.IsAvailable)
		{
			switch (tab)
			{
			case Tab.WorldRaiting:
			case Tab.Raiting:
			case Tab.LocalRaiting:
				GUIController.I.ShowMessageBox("RaitingNotAvailable", "OK", () => { }, false, false, false);
				break;

			default:
				GUIController.I.ShowMessageBox("PVPNotAvailable", "OK", () => { }, false, false, false);
				break;
			}
			return;
		}

		_context.tab = tab;
		GUIController.I.Push(GUIType.WindowPVP);
	}

	public static void Show()
	{
		Show(_context.tab);
	}

	public static void Hide()
	{
		// While the scene loader root is active, Hide does nothing.
		if (GUIController.I.SceneLoaderRoot.activeSelf)
		{
			return;
		}

		// Cancels the model's user data request before stepping the GUI back.
		ModelGame.I.Client.PVP.CancelUserData();
		GUIController.I.Back();
	}
}
