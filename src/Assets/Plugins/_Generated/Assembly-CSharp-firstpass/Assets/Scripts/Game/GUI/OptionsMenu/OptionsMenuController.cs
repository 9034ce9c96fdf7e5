using System.Collections;
using System.Collections.Generic;
using Yarx;
using UnityEngine;

public class OptionsMenuController : MonoBehaviour
{
	#region auto
	private CompositeDisposable _subscriptions;
	
	/// <summary>
	/// Set in Awake and cleared in OnDestroy; the static Hide needs it to be non-null.
	/// </summary>
	public static OptionsMenuController I { get; private set; }



	public UIPanel MyPanel;
	public UIPanel EntryPanelUI;
	public UISprite EntryPanelScrollBg;
	public Transform Content;

	public UIScrollBar SoundVolume;
	public UIScrollBar MusicVolume;
	public Transform OnCloudButton;
	public Transform RestoreOldDriveSave;
	public UIGrid Grid;
	public GameObject CCPAItem;

	public Transform CloudItem;
	public Transform DriveItem;
	public NewsInProfile TechSupportNews;
	public UILabel CCPALabel;

	/// <summary>
	/// Set by ChangedOptions and cleared by LoadOptions and SaveOptions.
	/// </summary>
	bool _optionsChanged;

	#endregion


	/// <summary>
	/// Request for one grid reposition, consumed by the next Update.
	/// </summary>
	public bool needReposition = false;

	public void Awake()
	{
		I = this;

		SoundVolume.onChange = OnScrollBarChange;
		MusicVolume.onChange = OnScrollBarChange;
	}

	private void Update()
	{
		if(needReposition)
		{
			Grid.Reposition();
			needReposition = false;
		}
	}

	private void OnDestroy()
	{
		I = null;
	}

	private void OnEnable()
	{
		if (Assets.Plugins.Common.UnityApi.ShouldShowCCPAButton() == false)
		{
			// When the CCPA row should not show it is destroyed, and the grid is flagged so the
			// gap closes.
			Object.Destroy(CCPAItem);
			needReposition = true;
		}
		else
			updateCCPAValue();
		


		LoadOptions();

		//draggable
		float cHeight = Mathf.Abs(75f);
		Vector4 cRange = EntryPanelUI.clipRange;
		// Scroll area height is the 2D screen height minus 75, centred half that height below the
		// top; a 640 screen gives height 565 and centre -282.5.
		cRange.w = UICamera.ScreenHeight2D - cHeight;
		var draggable = EntryPanelUI.GetComponent<UIDraggablePanel>();
		// Resets the panel to its origin without the spring animation so the list opens at the
		// top.
		draggable.transform.localPosition = Vector3.zero;
		draggable.DisableSpring();
		EntryPanelUI.clipRange = new Vector4(cRange.x, - cRange.w / 2f, cRange.z, cRange.w);

		Vector3 scale = EntryPanelScrollBg.transform.localScale;
		scale.y = cRange.w;
		EntryPanelScrollBg.transform.localScale = scale;

		ModelGame.I.PromoCodes.PrepareForView(); // need for promo_send_server_state
		_subscriptions = new CompositeDisposable();
		_subscriptions.Add(ModelGame.I.PromoCodes.SendPromoCodeState.Subscribe(OnSendPromoCodeState));

		_subscriptions.Add(ModelGame.I.SupportHasNewMessages.Subscribe(OnSupportHasNewMessages));
		// The status for "gplus" is read once here and passed to the handler as if it were an
		// event.
		OnAuthStatusEvent(new Evolution.Protocols.External.AuthorizationStatusEvent("gplus", Assets.Plugins.Common.UnityApi.GetSocialCurrentAuthorizationStatus("gplus")));
	}

	private void OnAuthStatusEvent(Evolution.Protocols.External.AuthorizationStatusEvent ev)
	{
		// The cloud button is shown only for these two status values.
		var condition = ev.Status == Assets.Plugins.Common.UnityApi.SOCIAL_AUTH_STATUS_ANAVAILABLE
											|| ev.Status == Assets.Plugins.Common.UnityApi.SOCIAL_AUTH_STATUS_CONNECTED;
		Debug.LogWarning("SOnAuthStatusEvent " + ev.Status);
		OnCloudButton.gameObject.SetActive(condition);
	}

	private void OnSupportHasNewMessages(bool hasNews)
	{
		TechSupportNews.StartAnim(hasNews);
	}


	private void OnDisable()
	{
		Utils.DisposeAndSetNull(ref _subscriptions);
	}

	private void OnSendPromoCodeState(PromoCodesManager.SendPromoCodeStateE obj)
	{
		switch (obj)
		{
			case PromoCodesManager.SendPromoCodeStateE.None:
				break;
			case PromoCodesManager.SendPromoCodeStateE.SendPromoCode:
				break;
			case PromoCodesManager.SendPromoCodeStateE.Success:
				GUIController.I.HideWaitScreen();
				break;
			// Both outcomes end the wait screen; failure also shows ErrorCode.
			case PromoCodesManager.SendPromoCodeStateE.Fail:
				GUIController.I.HideWaitScreen();
				GUIController.I.ShowMessageBoxText(ModelGame.I.PromoCodes.ErrorCode, string.Empty);
				break;
		}
	}
	
	#region Private 'stuff'

	private void LoadOptions()
	{
		_optionsChanged = false;

		// Voice volume follows the sound volume rather than having its own slider.
		float savedSoundVolume = SoundController.I.Volume;
		VoiceController.I.Volume = savedSoundVolume;

		SoundVolume.scrollValue = savedSoundVolume;
		MusicVolume.scrollValue = MusicController.I.Volume;
	}

	private bool SaveOptions()
	{
		// Returns whether a save was made, so callers can save on their own otherwise.
		if (!_optionsChanged)
		{
			return false;
		}
		_optionsChanged = false;
		ModelGame.I.SaveGame(true, Assets.Plugins.GameModel.GameSaveContextE.Default);
		return true;
	}

	private void ChangedOptions()
	{
		_optionsChanged = true;
	}
	
	#endregion
	
	#region Event Handlers

	private void OnScrollBarChange(UIScrollBar sb)
	{
		if (sb == SoundVolume)
		{
			SoundController.I.Volume = SoundVolume.scrollValue;
			VoiceController.I.Volume = SoundVolume.scrollValue;
			return;
		}

		if (sb == MusicVolume)
		{
			MusicController.I.Volume = MusicVolume.scrollValue;
			return;
		}

		ChangedOptions();
	}


	private void OnResetToDefaults(GameObject gameObj)
	{
		Utils.LogForce("OnResetToDefaults");
		
		ModelGame.I.ResetSettings();
		LoadOptions();
	}

	private void OnGuideOpen(GameObject gameObj)
	{
		Utils.LogForce("OnGuideOpen");
		Application.OpenURL(ModelGame.I.ServerData.Settings.UrlNoviceFaq);
	}

	private void OnAccountBind(GameObject gameObj)
	{
		Utils.LogForce("OnAccountBind");
	}

	private void OnMainMenuClick(GameObject gameObj)
	{
		Utils.LogForce("OnMainMenuClick");

		// When no options save happened, a separate save is made, so leaving for the start menu
		// saves exactly once.
		if (!SaveOptions())
		{
			ModelGame.I.SaveGame(false, Assets.Plugins.GameModel.GameSaveContextE.Default);
		}

		ModelGame.I.GotoStartMenu();
	}

	private IEnumerator DelayedRestart(bool addBonusAtNextStart)
	{
		// Polls each frame until no modal is visible, so the confirmation box is gone before
		// GameClear runs.
		while (GUIController.I.IsModalVisible)
		{
			yield return null;
		}

		ModelGame.I.GameClear(addBonusAtNextStart);
	}

	private void OnRestartWithBonusClick(GameObject gameObj)
	{
		// The result gates the bonus restart; when it is false only a not-available message is
		// shown.
		if (ModelGame.I.RestartGameClicked())
		{
			GUIController.I.ShowMessageBoxText(ModelGame.I.ServerData.GetPhrase("RestartGameConfirm"), ModelGame.I.ServerData.GetPhrase("Cancel"), ModelGame.I.ServerData.GetPhrase("RestartGame"), delegate
			{
			}, delegate
			{
				// The second callback, paired with the second button label, starts the restart;
				// the first does nothing.
				StartCoroutine(DelayedRestart(true));
			});
		}
		else
		{
			GUIController.I.ShowMessageBox("RestartGameWithBonusNotAvailable", "OK", delegate
			{
			}, false, false);
		}

	}

	private void OnRestartClick(GameObject gameObj)
	{
		Utils.LogForce("OnRestartClick");
		// The result is ignored here, so the plain restart is always offered.
		ModelGame.I.RestartGameClicked();

		GUIController.I.ShowMessageBoxText(ModelGame.I.ServerData.GetPhrase("RestartGameConfirm"), ModelGame.I.ServerData.GetPhrase("Cancel"), ModelGame.I.ServerData.GetPhrase("RestartGame"),delegate
		                                   {
                                        }, delegate
                                        {
                                            StartCoroutine(DelayedRestart(false));
                                        });
	}

	private void OnNoviceFaqClick(GameObject gameObj)
	{
		Utils.LogForce("OnNoviceFaqClick");
		Application.OpenURL(ModelGame.I.ServerData.Settings.UrlNoviceFaq);
	}


	private void OnCommunityClick(GameObject gameObj)
	{
		Utils.LogForce("OnCommunityClick");
		string url = ModelGame.I.ServerData.Settings.AndroidUrlCommunity;
		Assets.Plugins.Common.UnityApi.FacebookOpenURL(url);
	}

	private void OnNewsClick(GameObject gameObj)
	{
		Utils.LogForce("OnNewsClick");
		Application.OpenURL(ModelGame.I.ServerData.Settings.UrlNews);
	}
	#endregion

	public static void Hide()
	{
		// Saves pending option changes before switching to the game menu; needs a live instance.
		I.SaveOptions();
		GUIController.I.Switch(GUIType.GameMenu, false);
	}

	//Buttons

	public void OnICloudClick()
	{
		ModelGame.I.CloudManager.CheckWithNewestOtherDevice(false);
	}

	public void OnSupportClick()
	{
		// The save JSON is sent only when non-empty, and the new-messages flag is cleared before
		// support opens.
		string saveData = ModelGame.I.SaveGameJsonText();
		if (!string.IsNullOrEmpty(saveData))
		{
			Assets.Plugins.Common.UnityApi.SendExceptionToServer(saveData, "FeedbackSave");
		}
		ModelGame.I.SupportHasNewMessages.OnNext(false);
		Assets.Plugins.Common.UnityApi.ShowObdeLorSupport();
	}

	public void OnDevelopersClick()
	{
		GUIController.I.Push(GUIType.Developers, false);
	}

	public void OnPromoCodeClick(GameObject sender)
	{
		GUIController.I.ShowPromoCodePopup(GUIController.CalculateScreenPoint(sender));
	}

	public void OnRestoreOldDriveSaveClick()
	{
			// Same cloud check as OnICloudClick, but with true for the old drive restore button.
			ModelGame.I.CloudManager.CheckWithNewestOtherDevice(true);
	}

    public void OnCCPAClick()
    {
        // Flips the stored preference, then redraws the label.
        Assets.Plugins.Common.UnityApi.SetUserChangedCCPAPrefrences(!Assets.Plugins.Common.UnityApi.GetCurrentCCPAUserPrefrences());
        updateCCPAValue();
    }

	public void updateCCPAValue()
	{
		// True shows SELL; anything else shows NOT SELL.
		CCPALabel.text = Assets.Plugins.Common.UnityApi.GetCurrentCCPAUserPrefrences() == true ? "SELL" : "NOT SELL";
	}
}
