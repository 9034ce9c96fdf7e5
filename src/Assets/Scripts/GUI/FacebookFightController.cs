/*
 * Modal window shown after a fight that lets the player choose whether to post the victory,
 * showing the loot for each choice. Init stores the callbacks, resets the choice to posting,
 * builds the reward counters and sets the unit icon. Toggling the choice rebuilds the counters
 * from the post reward or the reject reward. Continue passes the choice to the action; declining
 * closes the box at once, while posting leaves it open until PostedToFacebookWallVictory closes
 * it.
 */
using UnityEngine;
using System.Collections.Generic;

public class FacebookFightController : ModalControllerBase
{
	public UILabel MainLabel;
	public Transform LootRoot;
	public GameObject LootCounterPrefab;
	public UISprite UnitSprite;
	public UISprite UnitFrameSprite;
	public UISprite PostSprite;
	
	public float LootAnimationPeriod = 0.7f;

	public Transform YesPost;
	public Transform NoPost;
	
	List<SwfResourceCounter> _counters = new List<SwfResourceCounter>();
	
	ActionD<bool> _action;
	ActionD _closeAction;
	
	/// <summary>
	/// The post choice is on by default and Init sets it back to on.
	/// </summary>
	bool _post = true;
	
	string _unitSpriteName = string.Empty;
	
	internal void OnPostYesNoClick(GameObject sender)
	{
		_post = !_post;
		UpdatePost();
	}
	
	internal void OnCloseClick(GameObject sender)
	{
		DestroyReward();
		GUIController.I.HideMessageBox();
		if (_closeAction != null)
		{
			_closeAction();
		}
	}
	
	internal void OnContinueClick(GameObject sender)
	{
		var post = _post;
		if (!post)
		{
			DestroyReward();
			GUIController.I.HideMessageBox();
		}
		if (_action != null)
		{
			_action(post);
		}
	}
	
	/// <summary>
	/// Each counter is unparented before Destroy, which is deferred to the end of the frame, so it
	/// does not stay under LootRoot while new counters are laid out.
	/// </summary>
	void DestroyReward()
	{
		while (_counters.Count > 0)
		{
			var counter = _counters[0];
			_counters.RemoveAt(0);
			counter.transform.parent = null;
			GameObject.Destroy(counter.gameObject);
		}
	}
	
	void OnSliderChange(float value)
	{
		if (ModelGame.I.ServerData == null)
			return;
		
		DestroyReward();
		// Any non-zero slider value shows the post reward, and zero shows the reject reward.
		InitReward(value != 0 ? ModelGame.I.ServerData.SettingsBattle.FacebookReward : ModelGame.I.ServerData.SettingsBattle.FacebookRewardReject, 0);
	}
	
	/// <summary>
	/// Counters are laid out left to right from x = 8, each moved along by the width of the one
	/// before: widths 40 and 50 give x = 8 and 48.
	/// </summary>
	void InitReward(ServerData.Bonus bonus, float currentDelay = 0.5f)
	{
		float pos = 8;
		foreach (var item in bonus.Items)
		{
			var gObj = Utils.MakeGameObj(LootCounterPrefab, null, string.Empty, true);
			gObj.transform.parent = LootRoot;
			gObj.transform.localPosition = new Vector3(pos, 0, 0);
			gObj.transform.localScale = new Vector3(1, 0, 1);
			var counter = gObj.GetComponent<SwfResourceCounter>();
			counter.IsPlaySound = Utils.AlwaysFalse;
			counter.SetItemCount(item.Item, item.Count, 0);
			pos += counter.Width;
			counter.Delay = currentDelay;
			counter.AnimationDuration = LootAnimationPeriod;
			_counters.Add(counter);
		}
	}
	
	private void UpdatePost()
	{
		YesPost.gameObject.SetActive(_post);
		NoPost.gameObject.SetActive(!_post);
		DestroyReward();
		InitReward(_post ? ModelGame.I.ServerData.SettingsBattle.FacebookReward : ModelGame.I.ServerData.SettingsBattle.FacebookRewardReject, 0);
	}

	internal void Init(Evolution.GameModel.ModelLocation.UnitGroupData unitsGroup, ActionD<bool> action, ActionD closeAction)
	{
		_action = action;
		_closeAction = closeAction;
		
		_post = true;
		UpdatePost();
		
		StartPoint = null;
		
		MainLabel.text = ModelGame.I.ServerData.GetPhrase("FacebookFightWindowCaption");
		
		var size = (Vector2)UnitFrameSprite.transform.localScale;
		// The icon is stretched to the frame size minus a 10-unit margin on each side.
		Utils.StretchSprite(UnitSprite, size - new Vector2(20, 20));
		var unit = unitsGroup.UnitsGroup.GroupId.UnitForPreview();
		_unitSpriteName = unit.Preview.GetIconNameFromGarbage();
		UnitSprite.spriteName = _unitSpriteName;
		
		_counters.Sort(SwfResourceCounter.SortLootX);
	}	
	
	void OnEnable()
	{
		UnitSprite.spriteName = _unitSpriteName;
	}
	
	internal void PostedToFacebookWallVictory()
	{
		DestroyReward();
		GUIController.I.HideMessageBox();
	}
}
