/*
 * Shows one unit's ammo as a row of bullet sprites: filled, empty, flickering while reloading, or
 * hidden beyond capacity. Reload start and end events for the matching unit switch the reload
 * state and the reload button. SetAmmo redraws every sprite and pops the newly filled ones.
 * Subscriptions live from OnEnable to OnDisable.
 */
using System;
using System.Linq;
using Assets.Plugins.Evolution.Protocols.GUICommands;
using UnityEngine;
using Yarx;

public class AmmoBar : MonoBehaviour
{
	private CompositeDisposable _subscriptions;

	private bool _isReloading;

	private int _ammo;
	private int _maxAmmo;

	public UnitHUD UnitHUD;
	public Color ColorFull;
	public Color ColorReloading;
	public Color ColorEmpty;
	public AnimationCurve ReloadingColorCurve;
	public UISprite[] BulletSprites;
	public GameObject ReloadButton;

	public UISlicedSprite Bg;

	private readonly Color _transparent = new Color(0,0,0,0);

	public float FlickeringSpeed = 1f; 

	private void OnEnable()
	{
		_subscriptions = new CompositeDisposable();
		_subscriptions.Add( CommandsStreams.Main.Subscribe<GUIReloadStart>( OnGUIReloadStart ) );
		_subscriptions.Add( CommandsStreams.Main.Subscribe<GUIReloadEnd>( OnGUIReloadEnd ) );
		if( ReloadButton != null )
		{
			ReloadButton.SetActive(false);
		}
	}

	private void OnDisable()
	{
		_subscriptions.Dispose();
	}

	private void Update()
	{
		if( _isReloading )
		{
			// Only the empty slots flicker. The curve is sampled on real time, so it keeps
			// animating when timeScale is 0.
			var lerp = Color.Lerp( ColorReloading, ColorEmpty, ReloadingColorCurve.Evaluate( Time.realtimeSinceStartup * FlickeringSpeed ) );
			for( var i = _ammo; i < _maxAmmo; i++ )
			{
				var sprite = BulletSprites[ i ];
				sprite.color = lerp;
			}
		}
	}


	private void ClickHandler()
	{
		if( !ModelGame.I.BattleData.IsBattleInPause )
		{
			CommandsStreams.Main.OnNext( new GUIReloadCommand( UnitHUD.UnitId ) );
		}
	}

	internal void SetAmmo(int ammo, int maxAmmo)
	{
		// The background is 20 wide plus 10 per slot, so 6 slots give 80.
		Bg.transform.localScale = new Vector3( 20 + maxAmmo * 10, Bg.transform.localScale.y, Bg.transform.localScale.z );
		var oldAmmo = _ammo;
		_ammo = ammo;
		_maxAmmo = maxAmmo;
		
		// The reload sound plays only when ammo rises, except for a jump from 0 straight to full,
		// such as the first call while _ammo is still 0.
		if( oldAmmo != 0 || ammo != maxAmmo )
		{
			if( oldAmmo < ammo )
			{
				SoundController.I.PlayWeaponSound( gameObject, "reload" );
			}
		}

		for( var i = 0; i < BulletSprites.Length; i++ )
		{
			var sprite = BulletSprites[ i ];
			if( i < ammo  )
			{
				sprite.color = ColorFull;
				// Only slots gained since the last call get the scale pop. Old tweens are killed
				// first so that quick refills don't stack.
				if( i >= oldAmmo )
				{	
					Go.killAllTweensWithTarget( sprite );
					var startScale = sprite.transform.localScale;
					Go.from( sprite.transform, 0.6f, new TweenConfig().scalePath( new GoSpline(new Vector3[]{startScale, startScale * 3f , startScale}), false ) );
				}
			}
			else if( i < maxAmmo )
			{
				if( _isReloading )
				{
					sprite.color = ColorReloading;
				}
				else
				{
					sprite.color = ColorEmpty;
				}
			}
			else
			{
				sprite.color = _transparent;
			}
		}
	}

	void OnGUIReloadEnd(GUIReloadEnd obj)
	{
		// Events for other units are ignored.
		if( obj.UnitId == UnitHUD.UnitId )
		{
			_isReloading = false;
			if( ReloadButton != null )
			{
				ReloadButton.SetActive(_isReloading);
			}
		}
	}

	void OnGUIReloadStart(GUIReloadStart obj)
	{
		if( obj.UnitId == UnitHUD.UnitId )
		{
			_isReloading = true;
			if( ReloadButton != null )
			{
				ReloadButton.SetActive(_isReloading);
			}
		}
	}
}
