/*
 * Keeps a unit's screen-space HUD (health slider, optional ammo bar and floating damage labels)
 * attached to a 3D target. Each LateUpdate projects Target through the game camera and disables
 * every child UIWidget when the target is inactive or off-screen. Otherwise it places the HUD at
 * the matching UI-camera point, rounded to whole local units. Start calls Init to cache both
 * cameras before any LateUpdate uses them. A HUD whose Target is gone destroys itself unless
 * InCache is set.
 */
using System;
using System.Collections.Generic;
using Yarx;
using Yarx.Collections;
using UnityEngine;
using Random = UnityEngine.Random;
using Object = UnityEngine.Object;
using Assets.Plugins.Evolution.Util;
using Assets.Plugins.GameModel;

public class UnitHUD : MonoBehaviour
{
	public static bool  Enabled = true;
	
	CompositeDisposable _subscriptions;
	
	GameObject _ammoBar;
	
	public Transform Target;
	public Transform DamageLabelTarget;
	
	public GameObject DamageLabelPrefab;
	public UISprite HealthBg;
	public UISlider Health;
	
	public int UnitId;
	
	/// <summary>
	/// Starts true, so the first off-screen frame disables the widgets and the first on-screen
	/// frame changes nothing.
	/// </summary>
	bool _visible = true;
	
	List<Tuple<float, DamageLabel>> _damageLabels = new List<Tuple<float, DamageLabel>>();
	
	bool _botHud;
	
	Camera _gameCam;
	Camera _uiCam;
	
	Vector3 _pos;

	/// <summary>
	/// When set, a missing Target does not destroy this HUD.
	/// </summary>
	internal bool InCache;

	public void SetBotOrPlayer(bool isBot)
	{
		_botHud = isBot;

		HealthBg.spriteName = !_botHud ? "health_bg" : "health_bg_mob";
		if (isBot)
		{
			// A bot loses its ammo bar. A non-bot HUD creates one only if it has none, so repeated
			// calls never stack bars.
			if (_ammoBar != null)
				Destroy(_ammoBar);
		}
		else if (_ammoBar == null)
		{
			var prefab = (GameObject)Utils.LoadResource("Characters/AmmoBar");
			_ammoBar = Utils.MakeGameObj(prefab);
			_ammoBar.transform.parent = transform;
			_ammoBar.transform.localPosition = new Vector3();
			_ammoBar.transform.localScale = new Vector3(1f, 1f, 1f);
			
			var ammo = _ammoBar.GetComponentInChildren<AmmoBar>();
			ammo.UnitHUD = this;
		}

		HealthBg.MakePixelPerfect();
		
		// Resets the bar to 0 of 0. Bots have no bar, so for them this does nothing.
		SetAmmo(0,0);
	}
	
	public void Miss()
	{
		if (!Enabled)
			return;
		
		var dl = Utils.MakeGameObj(DamageLabelPrefab);
		dl.transform.parent = transform.parent;
		dl.transform.localScale = Vector3.one;
		
		var damageLabel = dl.GetComponent<DamageLabel>();
		if (damageLabel == null)
			return;
		
		damageLabel.Label.text = "MISS";
		damageLabel.IsCrit = false;
		// Unlike the damage numbers, a miss is always yellow.
		damageLabel.Label.color = Color.yellow;
		
		damageLabel.Target = DamageLabelTarget;
		
		var z = DamageLabelTarget.position.z;
		var scale = 0f;
		
		if (z < 0) scale = 1f;
		else if (Mathf.Abs(0f-z) < 0.001) scale = 0.8f;
		else scale = 0.6f;
		
		damageLabel.transform.localScale = new Vector3(scale, scale, 1f);
		
		var v3 = dl.transform.localPosition;
		v3.z = 0;
		dl.transform.localPosition = v3;
		
		_damageLabels.Insert(0, new Tuple<float, DamageLabel>(20, damageLabel));
		UpdateList();
	}
	
	/// <summary>
	/// Removes null entries, stepping i back after each removal so that the entry which moved into
	/// slot i is not skipped. The rest are stacked newest-first by their accumulated heights, as 20
	/// for normal labels and 50 for crits.
	/// </summary>
	void UpdateList()
	{
		var offset = 0f;
		
		for (var i = 0; i < _damageLabels.Count; ++i)
		{
			var tup = _damageLabels[i];
			if (tup == null)
			{
				_damageLabels.RemoveAt(i);
				--i;
				continue;
			}
	
			tup.Item2.Offset = offset;
			offset += tup.Item1;
		}
	}
	
	public void SetHealth(float health, int damage, bool isCrit)
	{
		// The slider always receives a value clamped to 0..1, even when labels are disabled.
		health = Mathf.Clamp(health, 0f, 1f);
		Health.sliderValue = health;
		if (!Enabled)
			return;
		if (damage != 0)
		{
			var dl = Utils.MakeGameObj(DamageLabelPrefab);
			dl.transform.parent = transform.parent;
			dl.transform.localScale = Vector3.one;
			var damageLabel = dl.GetComponent<DamageLabel>();
			if (damageLabel == null)
				return;
			damageLabel.Label.text = (damage <= 0 ? string.Empty : "+") + damage;
			// A crit is white whatever its sign. Otherwise positive values turn green and negative
			// ones keep the label's existing colour.
			if (isCrit)
			{
				damageLabel.Label.color = Color.white;
			}
			else if (damage > 0)
			{
				damageLabel.Label.color = Color.green;
			}
			damageLabel.Target = DamageLabelTarget;
			
			var z = DamageLabelTarget.position.z;
			var scale = 0f;
			
			if (z < 0) scale = 1f;
			else if (Mathf.Abs(0f-z) < 0.001) scale = 0.8f;
			else scale = 0.6f;
			
			if (isCrit)
			{
				scale *= 1.5f;
			}
				
			
			damageLabel.transform.localScale = new Vector3(scale, scale, 1f);
			
			var v3 = dl.transform.localPosition;
			v3.z = 0;
			dl.transform.localPosition = v3;
			
			_damageLabels.Insert(0, new Tuple<float, DamageLabel>(!isCrit ? 20 : 50, damageLabel));
			UpdateList();
		}
	}

	public void SetAmmo(int ammo, int maxAmmo)
	{
		if(_ammoBar != null)
		{
			var _ammoBarTemp = _ammoBar.GetComponentInChildren<AmmoBar>();
			_ammoBarTemp.SetAmmo(ammo, maxAmmo);
		}
	}
	
	public void Init()
	{
		_gameCam = CameraController.I.SingleCamera;
		_uiCam = GUIController.I.UICamera;
	}
	
	void Awake()
	{
	}
	
	void OnEnable()
	{
		_subscriptions = new CompositeDisposable();
	}
	
	void OnDisable()
	{
		_subscriptions.Dispose();
	}
	
	void Start()
	{
		if (Target == null)
		{
			if (!InCache)
				Destroy(gameObject.gameObject);
			return;
		}
		
		Init();
	}
	
	void LateUpdate()
	{
		if (Target == null)
		{
			if (!InCache)
				Destroy(gameObject.gameObject);
			return;
		}
		
		// The target counts as visible only when it is active, in front of the camera (z > 0) and
		// strictly inside the 0..1 viewport square, so a point exactly on an edge counts as
		// hidden.
		_pos = _gameCam.WorldToViewportPointEx(Target.position);
		
		var visible = Target.gameObject.activeSelf && 
				_pos.z > 0 && _pos.x > 0 && _pos.x < 1 && _pos.y > 0 && _pos.y < 1;
		if (_visible != visible)
		{
			_visible = visible;
			
			// Widgets are toggled only when visibility changes, not on every frame.
			var uiWidgets = gameObject.GetComponentsInChildren<UIWidget>();
			foreach (var widget in uiWidgets)
			{
				widget.enabled = _visible;
			}
		}
		
		if (_visible)
		{
			// The viewport point is mapped through the UI camera and flattened to z = 0. The local
			// position is then rounded to whole units.
			_pos = _uiCam.ViewportToWorldPoint(_pos);
			_pos.z = 0;
			transform.position = _pos;

			var v3 = transform.localPosition;
			v3.z = 0;
			transform.localPosition = MathUtil.RoundToInt(v3);
		}
	}
}
