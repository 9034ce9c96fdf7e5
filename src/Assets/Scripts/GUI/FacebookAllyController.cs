/*
 * Modal window that offers to share a new item, a fight victory or a new ally on the player's
 * Facebook wall. Each Init overload sets close and continue handlers for its kind of entity and
 * then calls InitCommon, which fills in the caption, frame, icon and message and subscribes to the
 * login, wall-post and external user events. Continue either starts a login or shows a loader and
 * runs the post handler. A wall-post result or a publish failure then closes the box or restores
 * the button. OnEnable builds the loader, and OnDisable destroys it, drops the handlers and
 * disposes the subscriptions.
 */
using UnityEngine;
using Yarx;
using Yarx.Collections;
using static Assets.Plugins.GameModel.Constants;
using Assets.Plugins.GameModel;

public class FacebookAllyController : ModalControllerBase
{
	public UILabel TitleLabel;
	public UISprite UnitFrameSprite;
	public UISprite UnitSprite;
	public UIAtlas BotsAtlas;
	public UIAtlas ItemsAtlas;
	public UILabel MessageLabel;
	
	public UILabel FacebookLabel;
	public GameObject LoaderPrefab;
	public GameObject MainButton;
	
	/// <summary>
	/// Scale the icon is set to before it is squeezed into the frame size for its entity kind.
	/// </summary>
	Vector3 MAX_ICON_FRAME = new Vector3(130, 106, 1);
	Vector3 MAX_UNIT_ICON_FRAME = new Vector3(128, 104, 1);
	Vector3 MAX_ITEM_ICON_FRAME = new Vector3(120, 74, 1);
	
	const string ENEMY_FRAME = "enemy_frame";
	const string ALLY_FRAME = "team_mate_frame";
	
	/// <summary>
	/// Caller's callback, run after the box is hidden on close.
	/// </summary>
	ActionD _closeAction; 
	
	GameObject _loader;
	bool _postedToWall;
	CompositeDisposable _subscriptions;
	
	/// <summary>
	/// Set by the Init overloads; the close handler records the rejection and saves, and the
	/// continue handler starts the wall post.
	/// </summary>
	ActionD _internalCloseClickHandler;
	ActionD _internalContinueClickHandler;

	string _unitSpriteName;
	
	/// <summary>
	/// Public entry point that runs the same close path as the close button.
	/// </summary>
	public void close()
	{
		OnCloseClick(null);
	}

	/// <summary>
	/// The rejection handler runs before the box is hidden, and the caller's callback runs last.
	/// </summary>
	void OnCloseClick(UnityEngine.GameObject sender)
	{
		if (_internalCloseClickHandler != null)
			_internalCloseClickHandler();

		GUIController.I.HideMessageBox();
		if (_closeAction != null)
		{
			_closeAction();
		}
	}
	
	/// <summary>
	/// While the reward state is Unknown or LoginNoReward, Continue only starts a login. The next
	/// Logged event then refreshes the label through OnLogged. In any other state, the loader
	/// replaces the message and button while the post runs.
	/// </summary>
	void OnContinueClick(UnityEngine.GameObject sender)
	{
		var rewardState = ModelGame.I.Facebook.RewardState;
		Utils.LogWarning("OnContinueClick", rewardState, ModelGame.I.Facebook.IsRewardTaken);
		if (rewardState == FacebookAspect.RewardStateE.Unknown || rewardState == FacebookAspect.RewardStateE.LoginNoReward)
		{
			ModelGame.I.Facebook.Login();
			return;
		}
		
		_loader.transform.localScale = UnityEngine.Vector3.one;
		_loader.SetActive(true);
		MessageLabel.enabled = false;
		MainButton.SetActive(false);
		
		if (_internalContinueClickHandler != null)
			_internalContinueClickHandler();
	}

	/// <summary>
	/// Item variant: rejecting removes the item from the pending new-items list before saving.
	/// </summary>
	internal void Init (ServerData.Item item, ActionD closeAction)
	{
		if (item != null)
		{
			_internalCloseClickHandler = () => {
				ModelGame.I.Facebook._newItemsForProcess.Remove(item.Id);
				ModelGame.I.DoSaveGameImpl(GameSaveContextE.FacebookAllyController, string.Empty);
			};

			_internalContinueClickHandler = () => {
				ModelGame.I.Facebook.PostToFacebookNewItem(item);
			};
		}

		InitCommon("FacebookNewItemWindowCaption", ColorsNames.OliveDrab1,
		           ALLY_FRAME, item.Picture.GetIconNameFromGarbage(), ItemsAtlas, item.FacebookText,
		                   MAX_ITEM_ICON_FRAME, closeAction);
	}

	/// <summary>
	/// Victory variant: shows the group's preview unit in the enemy frame with the bots atlas.
	/// </summary>
	internal void Init(Evolution.GameModel.ModelLocation.UnitGroupData unitsGroup, ActionD closeAction)
	{
		if (unitsGroup != null)
		{
			_internalCloseClickHandler = () => {
				unitsGroup.FacebookPostToWallAfterDeathRejected();
				ModelGame.I.DoSaveGameImpl(GameSaveContextE.FacebookAllyController, string.Empty);
			};

			_internalContinueClickHandler = () => {
				ModelGame.I.Facebook.PostToFacebookWallVictory(unitsGroup);
			};
		}

		InitCommon("FacebookFightWindowCaption", ColorsNames.ButtonRedText,
		           ENEMY_FRAME, unitsGroup.UnitsGroup.GroupId.UnitForPreview().Preview.GetIconNameFromGarbage(), BotsAtlas, unitsGroup.UnitsGroup.GroupId.KillInFacebookText,
		                   MAX_UNIT_ICON_FRAME, closeAction);
	}
	
	/// <summary>
	/// Ally variant: shows the ally's picture in the ally frame.
	/// </summary>
	internal void Init (Evolution.GameModel.ModelUnit ally, ActionD closeAction)
	{
		if (ally != null)
		{
			_internalCloseClickHandler = () => {
				ally.PostToFacebookAllyRejected();
				ModelGame.I.DoSaveGameImpl(GameSaveContextE.FacebookAllyController, string.Empty);
			};

			_internalContinueClickHandler = () => {
				ModelGame.I.Facebook.PostToFacebookAlly(ally);
			};
		}

		InitCommon("FacebookAllyCaption", ColorsNames.OliveDrab1,
		           ALLY_FRAME, ally.Picture, BotsAtlas, ally.PlayerPrivateData.FacebookText,
		                   MAX_UNIT_ICON_FRAME, closeAction);
	}

	/// <summary>
	/// Shared setup used by all three Init overloads.
	/// </summary>
	private void InitCommon(string titlePhraseId, ColorsNames titleColor,
	                        string entityFrameSpriteName, string entitySpriteName, UIAtlas entitySpriteAtlas,
	                        string message,
	                        Vector3 entitySpriteSize, ActionD closeAction)
	{
		_closeAction = closeAction;
		
		StartPoint = null;
		
		TitleLabel.text = ModelGame.I.ServerData.GetPhrase(titlePhraseId);
		TitleLabel.SetNamedColor(titleColor);
		
		UnitFrameSprite.spriteName = entityFrameSpriteName;
		
		MessageLabel.text = message;
		
		UnitSprite.atlas = entitySpriteAtlas;
		// The sprite name is kept so OnEnable can reassign it when the window becomes active
		// again.
		_unitSpriteName = entitySpriteName;
		UnitSprite.spriteName = entitySpriteName;
		
		// Scale is reset to the common maximum first, so the squeeze starts from the same size on
		// every call.
		UnitSprite.transform.localScale = MAX_ICON_FRAME;
		UnitSprite.transform.localScale = Utils.SqueezeIntoFrame(UnitSprite.transform.localScale, entitySpriteSize);
		
		// Subscriptions are added only if none exist, so repeated Init calls while enabled do not
		// subscribe twice.
		InitSubscribtions();
	}
	
	private void OnPostToFacebookWallFinished(bool finished)
	{
		if (finished)
		{
			GUIController.I.HideMessageBox();
		}
	}
	
	void OnLogged(bool logged)
	{
		UpdateFacebookButtonView();
	}

	/// <summary>
	/// Picks the label text from the reward state: a login offer with the reward, a login offer
	/// with no reward, or the share text at a fixed scale.
	/// </summary>
	private void UpdateFacebookButtonView()
	{
		var rewardState = ModelGame.I.Facebook.RewardState;
		Utils.LogWarning("UpdateFacebookButtonView", rewardState, ModelGame.I.AuthServer.FacebookNetActor.State, ModelGame.I.Facebook.IsRewardTaken);
		if (rewardState == FacebookAspect.RewardStateE.Unknown)
		{
			var reward = ModelGame.I.Facebook.Reward;
			// Reward text is the item's icon markup followed by the count, for example the icon
			// plus "50".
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
		if (_subscriptions == null)
		{
			_subscriptions = new CompositeDisposable();
			_subscriptions.Add(ModelGame.I.Facebook.Logged.Subscribe(OnLogged));
			_subscriptions.Add(ModelGame.I.Facebook.PostToFacebookWallFinished.Subscribe(OnPostToFacebookWallFinished));
			_subscriptions.Add(CommandsStreams.External.Subscribe<Evolution.Protocols.External.UsersEvent>(OnUsersEvent));
		}
	}

	/// <summary>
	/// When a publish-to-wall call fails while the loader is showing, the message and button come
	/// back so the player can retry or close.
	/// </summary>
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
	
	/// <summary>
	/// A fresh loader is made, centred and pushed forward, on each enable, and starts hidden until
	/// Continue shows it.
	/// </summary>
	void OnEnable()
	{
		UnitSprite.spriteName = _unitSpriteName;
		_loader = Utils.MakeGameObj(LoaderPrefab, transform, "FacebookAllyLoader", false);
		_loader.GetComponent<UIAnchor>().side = UIAnchor.Side.Center;
		_loader.GetComponentInChildren<UIPanel>().transform.localPosition = new Vector3(0, 0, -20);
		_loader.SetActive(false);
		
		MessageLabel.enabled = true;
		MainButton.SetActive(true);
		
	}
		
	/// <summary>
	/// Clearing the handlers means a later close after re-enabling does not record a rejection
	/// unless Init runs again.
	/// </summary>
	void OnDisable()
	{
		Utils.Destroy(ref _loader);
		
		_internalContinueClickHandler = null;
		_internalCloseClickHandler = null;

		Utils.DisposeAndSetNull(ref _subscriptions);
	}
}
