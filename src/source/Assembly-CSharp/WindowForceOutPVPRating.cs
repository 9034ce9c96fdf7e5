/*
 * Shows a force-out PVP screen with a world rating list and a fight log as swipeable tab pages,
 * and keeps a loader up until both data requests report back. OnEnable sets up both controllers,
 * sizes the panel, subscribes to the model's two update streams and then asks for fresh data. Each
 * stream writes its own half into a shared state pair, and OnUpdateDataState acts on the combined
 * pair. User data request and response messages lock input and open the info viewer, and OnDisable
 * undoes the subscriptions, input lock and controller setup.
 */
using System.Collections;
using System.Collections.Generic;
using Assets.Plugins.Common;
using Assets.Plugins.Evolution.Protocols.GUICommands;
using Assets.Plugins.GameModel.PVP;
using Evolution.Client;
using Evolution.Protocols.PVP;
using Yarx;
using System;
using Yarx.Subjects;
using UnityEngine;

public class WindowForceOutPVPRating : MonoBehaviour
{
	private ProfilePanelsController _panels;
	private CompositeDisposable _subscriptions;

	public UIDraggablePanel HorizontalPanel;
	public Transform Loader;
	public UILabel TitleLabel;

	public PVPRaitingController WorldRaiting;
	public PVPFightLogController FightLog;

	private bool _started;

	/// <summary>
	/// Held between a user data request and its response, and disposed in OnDisable so input is not
	/// left locked if the window closes mid-request.
	/// </summary>
	private readonly LockUnlockPair _viewerInputLock = new LockUnlockPair(() => UICamera.LockInput(), () => UICamera.UnlockInput());
	/// <summary>
	/// Item1 is the rating entries state and Item2 the fight log state. The content is shown only
	/// when both halves are Success.
	/// </summary>
	private UnityBehavior<Tuple<UpdateStateE, UpdateStateE>> _updateDataState;

	private class Context
	{
		public WindowPVP.Tab tab;

		public Context()
		{
			tab = WindowPVP.Tab.WorldRaiting;
		}
	}

	/// <summary>
	/// Static, so the tab set through Show or by paging carries over to the next opening of the
	/// window.
	/// </summary>
	private static Context _context = new Context();

	private void Awake()
	{
		_panels = GetComponent<ProfilePanelsController>();
	}

	private void OnEnable()
	{
		WorldRaiting.Init(PVPRaitingController.RaitingType.ForceOutPVP, HorizontalPanel, 76);
		FightLog.Init(() => { return ModelGame.I.Client.ForceOutPVP.FightsLog; }, false);

		ShowLoader(true);
		AdjustSize();
		SwitchTab(_context.tab, true);
		TitleLabel.text = ModelGame.I.ServerData.GetPhrase("ForceOutPVPRating");

		var model = ModelGame.I.Client.ForceOutPVP;
		model.PrepareForView();

		// OnDisable nulls both fields, so each enable normally builds new subscriptions. Otherwise
		// only the pair is reset to None, so an earlier success is not reused.
		if (_subscriptions == null)
		{
			_updateDataState = new UnityBehavior<Tuple<UpdateStateE, UpdateStateE>>(Tuple.Create(UpdateStateE.None, UpdateStateE.None));

			_subscriptions = new CompositeDisposable();
            _subscriptions.Add(_updateDataState.Subscribe(OnUpdateDataState));
			_subscriptions.Add(model.UpdateRatingEntriesState.Subscribe(OnUpdateRatingEntriesState));
			_subscriptions.Add(model.UpdateFightsLogState.Subscribe(OnUpdateFightsLogState));
			_subscriptions.Add(CommandsStreams.Client.Subscribe<ModelPVPResponse>(OnModelPVPResponse));
		}
		else
		{
			_updateDataState.OnNext(Tuple.Create(UpdateStateE.None, UpdateStateE.None));
		}

		// The requests are made after subscribing, so their state changes reach the handlers.
		model.UpdateRatingEntries();
		model.UpdateFightsLog();
		_panels.OnTabChanged += OnPageChanged;
	}

	private void OnModelPVPResponse(ModelPVPResponse msg)
	{
		if (msg.EventType == ModelPVPResponse.EventTypeE.UserDataRequest)
		{
            _viewerInputLock.Lock();
			ShowLoader(true);
		}
		else if (msg.EventType == ModelPVPResponse.EventTypeE.UserDataResponse)
		{
			ShowLoader(false);
            _viewerInputLock.Unlock();
			if (msg.Success)
			{
                var forceUserName = msg.UserCallbackData as PVPRaitingRecord;

                // The proxy opponent name replaces the real name, and the country is left out,
                // only if the callback data is not DontShowProxyName, is not a record with
                // ForceUserName set, and IsUid accepts the user id.
                if (!(msg.UserCallbackData is ModelPVP.DontShowProxyName)
                    && !(forceUserName != null && forceUserName.ForceUserName)
                    && ModelGame.I.AuthServer.IsUid(msg.UserId))
                {
                    msg.UserData.Name = ModelGame.I.ServerData.SettingsPvpRating.ProxyOpponentName;
                    ModelGame.I.Client.PVP.StartPVPInfoViewer(msg.UserData, msg.UserId);
                }
                else
                {
                    ModelGame.I.Client.PVP.StartPVPInfoViewer(msg.UserData, msg.UserId, msg.UserCountry);
                }
			}
		}
    }

    private void OnUpdateDataState(Tuple<UpdateStateE, UpdateStateE> state)
    {
        // For example, (Success, Success) fills the lists and hides the loader. (Fail, Success) or
        // (Fail, Fail) shows the error box. Any pair still holding None does nothing, so the
        // loader stays up.
        if (state.Item1 == UpdateStateE.Success && state.Item2 == UpdateStateE.Success)
        {
            Invalidate();
            ShowLoader(false);
            // Switches to the tab again one frame later, so the layout can settle after
            // Invalidate.
            StartCoroutine(AdjustSizeLater());
        }

        if ((state.Item1 == UpdateStateE.Fail && state.Item2 == UpdateStateE.Success)
            || (state.Item1 == UpdateStateE.Success && state.Item2 == UpdateStateE.Fail)
            || (state.Item1 == UpdateStateE.Fail && state.Item2 == UpdateStateE.Fail))
        {
            GUIController.I.ShowMessageBox("PVPConnectionError", "Close", () => { }, false, true, false);
        }
    }

    IEnumerator AdjustSizeLater()
    {
        yield return null;
        SwitchTab(_context.tab, true);
    }

    private void OnUpdateFightsLogState(UpdateStateE state)
    {
        Utils.LogWarning("OnUpdateFightsLogState", state, _updateDataState != null);
        if (_updateDataState != null)
        {
            // Replaces only the fight log half and keeps the rating half. The null check drops
            // results that arrive after OnDisable.
            var old = _updateDataState.CurrentValue;
            _updateDataState.OnNext(Tuple.Create(old.Item1, state));
        }
    }

    private void OnUpdateRatingEntriesState(UpdateStateE state)
    {
        Utils.LogWarning("OnUpdateRatingEntriesState", state, _updateDataState != null);

        if (_updateDataState != null)
        {
            var old = _updateDataState.CurrentValue;
            _updateDataState.OnNext(Tuple.Create(state, old.Item2));
        }
    }

    private void OnDestroy()
    {
        OnDisable();
    }

	private void OnDisable()
	{
		_panels.OnTabChanged -= OnPageChanged;
		StopAllCoroutines();
        Utils.DisposeAndSetNull(ref _subscriptions);
        _updateDataState = null;
        _viewerInputLock.Dispose();
		FightLog.Release();
		WorldRaiting.Release();
	}

	private void Init()
	{
		// Does the same setup as the start of OnEnable, but shows no loader and makes no data
		// requests.
		WorldRaiting.Init(PVPRaitingController.RaitingType.ForceOutPVP, HorizontalPanel, 0);
		FightLog.Init(() => { return ModelGame.I.Client.ForceOutPVP.FightsLog; }, false);
		AdjustSize();
		SwitchTab(_context.tab, true);
	}

	private void ResetPosition()
	{
		var panel = HorizontalPanel.GetComponent<UIPanel>();
		var clip = panel.clipRange;
		// Moves the clip centre down by half its height, with the panel at the origin. A clip
		// height of 568 gives a centre y of -284.
		panel.clipRange = new Vector4(0, -clip.w / 2, clip.z, clip.w);
		HorizontalPanel.transform.localPosition = new Vector3(0, 0, 0);
	}

	private void AdjustSize()
	{
		var size = new Vector2(UICamera.ScreenWidth2D, UICamera.ScreenHeight2D);
        const float top = 0;
        const float bottom = 200;
        // Keeps a fixed 200-unit margin at the bottom. A screen height of 768 gives a clip height
        // of 568.
        var height = size.y - top - bottom;
		HorizontalPanel.GetComponent<UIPanel>().clipRange = new Vector4(
			0,
			0,
			size.x,
            height);
		ResetPosition();

        // Each page cell is one screen wide, so switching tabs scrolls by exactly one screen.
        _panels.ScreensGrid.cellWidth = size.x;
        _panels.ScreensGrid.Reposition();
	}

	private void ShowLoader(bool show)
	{
		// The list panel and the loader are never shown at the same time.
		HorizontalPanel.gameObject.SetActive(!show);
		Loader.gameObject.SetActive(show);

		var loaderTxPack = Loader.GetComponentInChildren<SceneLoaderTexturePack>();
		if (loaderTxPack != null)
		{
			loaderTxPack.SetNextTexure(SceneLoaderTexturePack.TextureType.PvpInfo);
		}
	}

	private void Invalidate()
	{
		WorldRaiting.Invalidate();
		FightLog.Invalidate();
	}

	private void OnTabButtonClick(GameObject sender)
	{
		var tab = sender.GetComponent<PVPTabButton>().Tab;
		SwitchTab(tab);
	}

	private void OnPageChanged(Transform tab)
	{
		var button = Utils.Find(_panels.Buttons, a => a.Tab == tab);
		// If no button matches the page, the stored tab stays as it was.
		if (button)
		{
                _context.tab = button.GetComponent<PVPTabButton>().Tab;
            }
        }

	public void SwitchTab(WindowPVP.Tab tab, bool instant = false)
	{
		var button = Utils.Find(_panels.Buttons, (item) => { return item.GetComponent<PVPTabButton>().Tab == tab; });
		_panels.SwitchTab(button, instant);
	}

	public static void Show(WindowPVP.Tab tab)
	{
		_context.tab = tab;
		GUIController.I.Push(GUIType.WindowForceOutPVP);
	}

	public static void Show()
	{
		// The default is ForceOutRating, while a new Context starts on WorldRaiting.
		Show(WindowPVP.Tab.ForceOutRating);
	}

	public static void Hide()
	{
		// Going back is skipped while the scene loader root is active.
		if (GUIController.I.SceneLoaderRoot.activeSelf)
		{
			return;
		}

		GUIController.I.Back();
	}

	private void Update()
	{
		if (!_started)
		{
			_started = true;
		}
	}
}
