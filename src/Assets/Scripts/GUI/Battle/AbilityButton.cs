/*
 * Runs one battle ability button. It listens on the main command stream for ability start, end and
 * cooldown events, sends a GUIAbilityCommand when clicked, and shows a draining cooldown fill. Two
 * state machines work together: ButtonState (Up, Down, Clip, Blocked) decides whether the button
 * may be clicked or raised, and Cooldown (Wait, Ready) decides whether Update drains the fill.
 * Pressing is shown by tweening ButtonPositionFromDown, whose setter moves the icon, background
 * and count together.
 */
using System;
using Assets.Plugins.Evolution.Protocols.GUICommands;
using Evolution.Protocols.Battle;
using UnityEngine;
using Yarx;
using Object = UnityEngine.Object;

[ExecuteInEditMode]
public class AbilityButton : MonoBehaviour
{
	private CompositeDisposable _subscriptions;
	public ServerData.Item AbilityItem;
	public Transform tweenTarget;
	public Transform tweenIco;
	public Transform tweenCount;
	public float duration = 0.2f;
	public UILabel CountLabel;
	public UISprite Icon;
	private Vector3 _localPos;
	private ButtonState _buttonState;

	private Cooldown _cooldownState = Cooldown.Ready;
	private UIFilledSprite _cooldown;
	private float _cooldownTime;
	private float _timer;

	public const float BUTTON_WIDTH = 112f;

	private float _buttonPositionFromDown;

	public float ButtonPositionFromDown
	{
		get { return _buttonPositionFromDown; }
		// Rounds the value and lays every part out from it. At 15 (raised) the icon sits at y 30,
		// the background is 112 by 109 and the count is at y 0. At 0 (pressed) these become y 15,
		// 112 by 94 and y -15.
		set
		{
			_buttonPositionFromDown = value;
			var buttonPositionFromDown = Mathf.RoundToInt(value);
			tweenIco.localPosition = new Vector3(0,  15 + buttonPositionFromDown );
			tweenTarget.localScale = new Vector3( BUTTON_WIDTH, 94 + buttonPositionFromDown );
			tweenCount.localPosition = new Vector3(35, (buttonPositionFromDown - 15), tweenCount.localPosition.z);
		}
	}

	private void Awake()
	{
		if( tweenTarget == null )
		{
			tweenTarget = transform;
		}
		// The rest position is read once here, and OnEnable puts the target back at it each time
		// the button is re-enabled.
		_localPos = tweenTarget.localPosition;
		_cooldown = GetComponentInChildren<UIFilledSprite>();
	}

	private void OnEnable()
	{
		
		// A new composite is made on each enable because OnDisable disposes the old one. State is
		// reset to Up and Ready, so a button disabled mid-cooldown comes back clickable.
		_subscriptions = new CompositeDisposable();
		_buttonState = ButtonState.Up;
		_cooldownState = Cooldown.Ready;
		tweenTarget.localPosition = _localPos;
		_subscriptions.Add(CommandsStreams.Main.Subscribe<GUIAbilityStart>(OnAbilityStart));
		_subscriptions.Add(CommandsStreams.Main.Subscribe<GUIAbilityEnd>(OnAbilityEnd));
		_subscriptions.Add(CommandsStreams.Main.Subscribe<GUIAbilityCooldown>(OnAbilityCooldown));
		_subscriptions.Add(CommandsStreams.Main.Subscribe<GUIAfterSwitch>(OnGUIAfterSwitch));

	}

	private void OnGUIAfterSwitch( GUIAfterSwitch obj )
	{
		CheckClipping();
	}

	private void OnClick()
	{
		// Only an Up button with no running cooldown sends the command; Down, Clip and Blocked
		// buttons ignore clicks.
		if( _buttonState == ButtonState.Up && _cooldownState == Cooldown.Ready )
		{
			CommandsStreams.Main.OnNext( new GUIAbilityCommand( AbilityItem ) );
		}
	}

	void OnAbilityCooldown( GUIAbilityCooldown guiAbilityCooldown )
	{
		// Unlike the start and end handlers, cooldown progress is matched by item Id, not by
		// ability type.
		if( guiAbilityCooldown.AbilityItem.Id != AbilityItem.Id) return;
		_cooldown.fillAmount = guiAbilityCooldown.Cooldown;
	}
	void OnAbilityEnd(GUIAbilityEnd guiAbilityEnd)
	{
		if( guiAbilityEnd.AbilityType != AbilityItem.Type ) return;
		Utils.Log( "OnAbilityEnd " + guiAbilityEnd ) ;
		_timer = 0;
		// Clipped and blocked buttons stay lowered when the ability ends; StopCooldown then
		// returns every state except Blocked to Up.
		if( _buttonState != ButtonState.Clip && _buttonState != ButtonState.Blocked  )
		{
			Offset( false );
		}
		StopCooldown();
	}

	private void OnAbilityStart(GUIAbilityStart guiAbilityStart)
	{
		if( guiAbilityStart.AbilityItem.Type == AbilityItem.Type )
		{
			Utils.Log( "OnAbilityStart " + guiAbilityStart );
			// Every button of the same ability type enters cooldown, but only the one with the
			// matching Id updates its count. A count of 0 leaves it Blocked until OnEnable resets
			// it.
			_cooldownTime = guiAbilityStart.CooldownTime;
			_timer = _cooldownTime;
			FireCooldown();
			if( _buttonState != ButtonState.Blocked )
			{
				_buttonState = ButtonState.Down;
			}
			Offset( true );
			if( guiAbilityStart.AbilityItem.Id == AbilityItem.Id ) // Это моя способность!
			{
				CountLabel.text = guiAbilityStart.Count.ToString();
				if( guiAbilityStart.Count == 0 )
				{
					_buttonState = ButtonState.Blocked;
				}
			}
		}
	}

	void Start()
	{
		CheckClipping();
	}

	void OnDisable()
	{
		_subscriptions.Dispose();
	}

	private void Update()
	{
		if(_cooldownState == Cooldown.Wait)
		{
			if( _timer > 0 )
			{
				_timer -= Time.deltaTime;
				// The fill is remaining time over total time, clamped to 0..1: with a 4 s cooldown
				// and 1 s left it is 0.25. The timer stops at 0, but the state stays Wait until
				// the end event arrives.
				var res = Mathf.Clamp01( _timer / _cooldownTime);
				_cooldown.fillAmount = res;
			}
		}
	}

	private void CheckClipping()
	{
		if (_buttonState == ButtonState.Blocked) // Если кнопка заболокирована, то не считаем клипы
		{
			return;
		}

		UIPanel panel = NGUITools.FindInParents<UIPanel>(gameObject);
		float leftMargin = UICamera.HalfScreenWidth2D;
		var cw = 112;
		// A button counts as clipped once its x, measured in the panel's parent space, comes
		// within 30 plus half a 112-wide button of either screen edge. With a half width of 480
		// the limit is ±394.
		leftMargin = leftMargin - 30f - cw / 2f;
		var localPos = transform.localPosition.x + panel.transform.localPosition.x;

		if (localPos <= -leftMargin ||
		    localPos >= leftMargin)
		{
			if (_buttonState != ButtonState.Clip)
			{
				_buttonState = ButtonState.Clip;
				Offset( true );
			}
		}
		else
		{
			// A clipped button is raised again only when no cooldown is running.
			if (_buttonState == ButtonState.Clip && _cooldownState == Cooldown.Ready)
			{
				_buttonState = ButtonState.Up;
				Offset( false );
			}
		}
	}

	void FireCooldown()
	{
		_cooldownState = Cooldown.Wait;
		_cooldown.fillAmount = 1f;
		TweenColor.Begin( _cooldown.gameObject, 0.2f, Color.white );
	}
	
	void StopCooldown()
	{
		_cooldownState = Cooldown.Ready;
		_cooldown.fillAmount = 0f;
		if( _buttonState != ButtonState.Blocked )
		{
			_buttonState = ButtonState.Up;
		}
	}

	void Offset( bool isPressed )
	{
		if( Application.isPlaying )
		{
			// Killing tweens first keeps a running press or raise from competing with the new one.
			// The string must match the ButtonPositionFromDown property for the tween to drive it.
			// This is skipped in edit mode, where the class also runs.
			Go.killAllTweensWithTarget( this );
			Go.to( this, duration, new TweenConfig().floatProp( "ButtonPositionFromDown", isPressed ? 0 : 15 ) );
		}
	}

	enum ButtonState
	{
		Up,
		Down,
		Clip,
		Blocked
	}
	enum Cooldown
	{
		Wait,
		Ready,
	}
}
