/*
 * Runs a battle ability button with a use counter and a default-ability check mark. It subscribes
 * in Start and disposes in OnDestroy, so it keeps reacting to start, end and default-ability
 * events while disabled. A start event whose item passes IsEnableCooldown marks the button pressed
 * and fills the cooldown sprite. Update drains that fill while the battle is not paused, and the
 * matching end event releases the button only if uses remain.
 */
using System;
using Assets.Plugins.Evolution.Protocols.GUICommands;
using Evolution.Battle.LocalServer;
using Evolution.Protocols.Battle;
using UnityEngine;
using Yarx;
using Object = UnityEngine.Object;

public class AbilityButton4 : MonoBehaviour
{
	private CompositeDisposable _subscriptions;
	public UISprite Bg;
	public UISprite Icon;
	public UIFilledSprite Cooldown;
	public UILabel Counter;
	public UISprite Check;
	public ServerData.Item AbilityItem;
	private bool _isPressed;
	private int _count;

	public int Count
	{
		get { return _count; }
		set
		{
			_count = value;
			Counter.text = _count.ToString();

		}
	}

	private float _cooldownTime;
	private float _timer;

	void Start()
	{
		Cooldown.fillAmount = 0;
		Check.gameObject.SetActive(false);
		_subscriptions = new CompositeDisposable();
		_subscriptions.Add( CommandsStreams.Main.Subscribe<GUIAbilityStart>( OnAbilityStart ) );
		_subscriptions.Add( CommandsStreams.Main.Subscribe<GUIAbilityEnd>( OnAbilityEnd ) );
		_subscriptions.Add( CommandsStreams.Main.Subscribe<SetDefaultAbility>( OnSetDefaultAbility ) );
	}

	private void OnDestroy()
	{
		_subscriptions.Dispose();
	}

	private void OnEnable()
	{

	}

	private void OnDisable()
	{
		
	}

	private void Update()
	{
		if( _isPressed &&
		    ModelGame.I.BattleData != null &&
		    !ModelGame.I.BattleData.IsBattleInPause )
		{
			_timer -= Time.deltaTime;
			var res = Mathf.Clamp01( _timer / _cooldownTime);
			Cooldown.fillAmount = res;
		}
	}


	/// <summary>
	/// Sends whenever a battle exists and is not paused; the pressed state and the count are not
	/// checked here.
	/// </summary>
	private void ClickHandler( GameObject button )
	{
		var battleData = ModelGame.I.BattleData;
		if( battleData != null &&
		    !battleData.IsBattleInPause )
		{
			CommandsStreams.Main.OnNext( new GUIAbilityCommand( AbilityItem ) );
		}
	}

	/// <summary>
	/// Grenades match only when both are freeze grenades or both are not; every other type matches
	/// by type alone. A freeze grenade start therefore leaves a plain grenade button untouched.
	/// </summary>
	private bool IsEnableCooldown( ServerData.Item item )
	{
		var itemType = item.Type;
		var abilityItemType = AbilityItem.Type;
		if( itemType == ServerData.Item.TypeE.Grenade && abilityItemType == ServerData.Item.TypeE.Grenade )
		{
			return item.IsFreezeGrenade() == AbilityItem.IsFreezeGrenade();
		}
		return itemType == abilityItemType;
	}

	void OnSetDefaultAbility(SetDefaultAbility obj)
	{
		if( obj.Item.Id == AbilityItem.Id )
		{
			Check.gameObject.SetActive(obj.Enable);
		}
	}

	private void OnAbilityStart( GUIAbilityStart obj )
	{
		bool enableCooldown = IsEnableCooldown(obj.AbilityItem);
		if( enableCooldown )
		{
			_cooldownTime = obj.CooldownTime;
			_timer = _cooldownTime;
			Cooldown.fillAmount = 1;
			_isPressed = true;
			// Only the button for this exact item takes the new count; other buttons of the same
			// type just share the cooldown.
			if( obj.AbilityItem.Id == AbilityItem.Id )
			{
				Count = obj.Count;
			}
			Bg.spriteName = "button_ability_frame";
		}
	}

	void OnAbilityEnd(GUIAbilityEnd obj)
	{
		if( obj.AbilityType != AbilityItem.Type ) return;
		if( obj.AbilityType == ServerData.Item.TypeE.Grenade  && (obj.IsFreezeGrenade != AbilityItem.IsFreezeGrenade()))
		{
			return;
		}
		_timer = 0;
		Cooldown.fillAmount = 0;
		// With no uses left the button stays pressed with the frame sprite. _count is written only
		// by a start event carrying this item's Id, so it stays 0 until one arrives.
		if( _count > 0 )
		{
			_isPressed = false;
			Bg.spriteName = "button_ability_bg";
		}
	}
}
