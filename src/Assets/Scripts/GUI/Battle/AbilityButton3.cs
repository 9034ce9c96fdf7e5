/*
 * Runs a battle ability button that sends a GUIAbilityCommand on click and mirrors cooldowns
 * reported on the main command stream. A start event for its ability type switches to the pressed
 * sprite and plays the start effect. Update then drains the cooldown fill while the battle is not
 * paused, and the end event restores the up sprite and plays the end effect. It has no clipping or
 * tweened layout.
 */
using System;
using Assets.Plugins.Evolution.Protocols.GUICommands;
using Evolution.Battle.LocalServer;
using Evolution.Protocols.Battle;
using UnityEngine;
using Yarx;
using Object = UnityEngine.Object;

public class AbilityButton3 : MonoBehaviour
{
	private CompositeDisposable _subscriptions;
	public ServerData.Item AbilityItem;
	public UIFilledSprite Cooldown;
	public UISprite ItemIcon;
	public UISprite Bg;
	public UILabel CountLabel;
	public UISprite Icon;
	public MovieClipBehaviour CooldownEndEffect;
	public MovieClipBehaviour CooldownStartEffect;
	private ButtonState _buttonState;

	private float _cooldownTime;
	private float _timer;

	void Start()
	{
		Cooldown.fillAmount = 0;
	}

	private void OnEnable()
	{
		_subscriptions = new CompositeDisposable();
		_subscriptions.Add( CommandsStreams.Main.Subscribe<GUIAbilityStart>( OnAbilityStart ) );
		_subscriptions.Add( CommandsStreams.Main.Subscribe<GUIAbilityEnd>( OnAbilityEnd ) );
	}

	private void OnDisable()
	{
		_subscriptions.Dispose();
	}

	private void Update()
	{
		if( _buttonState == ButtonState.Down &&
		    ModelGame.I.BattleData != null &&
		    !ModelGame.I.BattleData.IsBattleInPause )
		{
			// While the battle is paused the timer does not advance, so the fill resumes where it
			// stopped: a 3 s cooldown with 1.5 s left shows 0.5.
			_timer -= Time.deltaTime;
			var res = Mathf.Clamp01( _timer / _cooldownTime );
			Cooldown.fillAmount = res;
		}
	}


	private void ClickHandler()
	{
		if( _buttonState == ButtonState.Up )
		{
			var battleData = ModelGame.I.BattleData;
			if( battleData != null &&
			    !battleData.IsBattleInPause )
			{
				CommandsStreams.Main.OnNext( new GUIAbilityCommand( AbilityItem ) );
			}
		}
	}

	void OnAbilityEnd( GUIAbilityEnd guiAbilityEnd )
	{
		if( guiAbilityEnd.AbilityType != AbilityItem.Type ) return;
		_timer = 0;
		Cooldown.fillAmount = 0;
		// A blocked button keeps its pressed sprite after the cooldown ends, but the end effect
		// still plays.
		if( _buttonState != ButtonState.Blocked )
		{
			_buttonState = ButtonState.Up;
			Bg.spriteName = "ButtonUp";
		}
		CooldownEndEffect.movieClip.gotoAndPlay(0);
	}

	private void OnAbilityStart( GUIAbilityStart guiAbilityStart )
	{
		if( guiAbilityStart.AbilityItem.Type == AbilityItem.Type )
		{
			_cooldownTime = guiAbilityStart.CooldownTime;
			_timer = _cooldownTime;
			Cooldown.fillAmount = 1;
			// Down is set without a check, so Blocked is kept only when this event is for this
			// exact item and its count is zero.
			_buttonState = ButtonState.Down;
			if( guiAbilityStart.AbilityItem.Id == AbilityItem.Id ) // Это моя способность!
			{
				CountLabel.text = guiAbilityStart.Count.ToString();
				if( guiAbilityStart.Count == 0 )
				{
					_buttonState = ButtonState.Blocked;
				}
			}
			Bg.spriteName = "ButtonDown";
			CooldownEndEffect.movieClip.gotoAndStop(0);
			CooldownStartEffect.movieClip.gotoAndPlay(0);
		}
	}

	enum ButtonState
	{
		Up,
		Down,
		Blocked
	}
}
