/*
 * Modal window that asks the player to log in to Facebook. OnEnable sets the message, subscribes
 * to the login state and builds a hidden loader. Continue starts a login when the reward state
 * calls for one, and otherwise shows the loader. A successful login closes the box and, when a
 * location map is present, opens the Embassy building screen. Every disable disposes the
 * subscription, destroys the loader and runs the caller's close action.
 */
using UnityEngine;
using Yarx;
using Yarx.Collections;

public class FacebookLoginController : ModalControllerBase
{
	public UILabel FacebookLabel;
	public GameObject LoaderPrefab;
	public GameObject MainButton;
	public UILabel MessageLabel;
	
	bool _silentLoginTryed;
	
	ActionD _closeAction; 
	
	GameObject _loader;
	CompositeDisposable _subscriptions;
	
	
	/// <summary>
	/// The callback is run from OnDisable, not from the close button, so it fires however the
	/// window is hidden.
	/// </summary>
	public void Init(ActionD closeAction)
	{
		_closeAction = closeAction;
	}
	
	void OnCloseClick(UnityEngine.GameObject sender)
	{
		GUIController.I.HideMessageBox();
	}
	
	void OnContinueClick(UnityEngine.GameObject sender)
	{
		var rewardState = ModelGame.I.Facebook.RewardState;
		Utils.LogWarning("OnContinueClick", rewardState, ModelGame.I.Facebook.IsRewardTaken);
		// A login is started only for these two states; in any other state the loader is shown
		// instead.
		if (rewardState == FacebookAspect.RewardStateE.LoginAndGetReward || rewardState == FacebookAspect.RewardStateE.LoginNoReward)
		{
			ModelGame.I.Facebook.Login();
			return;
		}
		
		_loader.transform.localScale = UnityEngine.Vector3.one;
		_loader.SetActive(true);
		MessageLabel.enabled = false;
		MainButton.SetActive(false);
	}
	
	void OnPostToFacebookWallFinished(bool finished)
	{
		if (finished)
		{
			GUIController.I.HideMessageBox();
		}
	}
	
	/// <summary>
	/// A failed login leaves the window open and refreshes the label for the current reward state.
	/// </summary>
	void OnLogged(bool logged)
	{
		if (logged)
		{
			GUIController.I.HideMessageBox();
			var building = ModelGame.I.GetBuilding(Evolution.GameModel.BuildingType.Embassy);
			var locationMapController = Utils.FindObject<LocationMapController>();
			if (locationMapController != null && building != null)
			{
				// The Embassy screen is opened only when both the building and a
				// LocationMapController exist.
				LocationMapController.PushBuildingScreen(building, false);
			}
		}
		else
		{
			UpdateFacebookButtonView();
		}
	}

	private void UpdateFacebookButtonView()
	{
		var fb = ModelGame.I.Facebook;
		var rewardState = fb.RewardState;
		Utils.LogWarning("UpdateFacebookButtonView", rewardState, ModelGame.I.AuthServer.FacebookNetActor.State, fb.IsRewardTaken, fb.Logged.CurrentValue);
		// LoginAndGetReward shows the reward icon and count in the login text, LoginNoReward shows
		// a plain login text, and any other state shows the share text at a fixed scale.
		if (rewardState == FacebookAspect.RewardStateE.LoginAndGetReward)
		{
			var reward = ModelGame.I.Facebook.Reward;
			var rewardString = ResourceCounterController.GetItemIcon(reward.Item1) + reward.Item2;
			FacebookLabel.text = Utils.F(ModelGame.I.ServerData.GetPhrase("EmbassyLogin"), rewardString);
		}	
		else if (rewardState == FacebookAspect.RewardStateE.LoginNoReward)
		{
			FacebookLabel.text = ModelGame.I.ServerData.GetPhrase("EmbassyLoginNoReward");
		}	
		else
		{
			FacebookLabel.transform.localScale = new Vector3(34, 30, 1);
			FacebookLabel.text = ModelGame.I.ServerData.GetPhrase("FacebookFightWindowShareWithFriends");
		}	
	}
	
	private void InitSubscribtions()
	{
		// Created once per enable; OnDisable disposes it and sets it to null, so the next enable
		// subscribes again.
		if (_subscriptions == null)
		{
			_subscriptions = new CompositeDisposable();
			_subscriptions.Add(ModelGame.I.Facebook.Logged.Subscribe(OnLogged));
		}
	}

	void OnUsersEvent(Evolution.Protocols.External.UsersEvent msg)
	{
		if (msg.EventType == Evolution.Protocols.External.UsersEvent.EventTypeE.Failed &&
		    msg.NetId == "Facebook" && msg.Action == "IOSCallNetworkPublishToWall" &&
		    _loader.activeSelf)
		{
			_loader.SetActive(false);
			MessageLabel.enabled = true;
			MainButton.SetActive(true);
		}
	}
	
	void OnEnable()
	{
		_silentLoginTryed = false;
		MessageLabel.text = ModelGame.I.ServerData.GetPhrase("FacebookLoginWindowMessage");
		
		StartPoint = null;
		
		InitSubscribtions();
		
		// The loader starts hidden and is shown only by Continue when no login is started.
		_loader = Utils.MakeGameObj(LoaderPrefab, transform, "FacebookAllyLoader", false);
		_loader.GetComponent<UIAnchor>().side = UIAnchor.Side.Center;
		_loader.GetComponentInChildren<UIPanel>().transform.localPosition = new Vector3(0, 0, -20);
		_loader.SetActive(false);
		
		MessageLabel.enabled = true;
		MainButton.SetActive(true);
		
		TrySilenLogin();
	}

	private void TrySilenLogin()
	{
	}
	
	void Update()
	{
		TrySilenLogin();
	}
	
	void OnDisable()
	{
		Utils.Destroy(ref _loader);
		
		Utils.DisposeAndSetNull(ref _subscriptions);
		
		if (_closeAction != null)
		{
			_closeAction();
		}
	}
}
