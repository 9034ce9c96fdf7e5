/*
 * Places battle HUD markers: a per-weapon aim marker over the player's current target, a ground
 * highlight under that target, threat markers over enemy units, and a bot-sniper marker over the
 * player's crit bone. Every state change arrives as a message on CommandsStreams.Main, subscribed
 * in OnEnable and released in OnDisable. LoadContent must come before ContentLoaded, because the
 * second handler reparents the objects the first one creates. Each frame, world points are
 * projected through the battle camera into the UI camera: Update moves the sniper marker and
 * highlight, and LateUpdate moves the aim and threat markers.
 */
using System;
using Yarx;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using Assets.Plugins.Evolution.Util;
using UnityEngine;
using Evolution;
using Evolution.GameModel;
using Evolution.Protocols;
using Evolution.Protocols.Battle;
using Evolution.Protocols.BattleOut;
using Yarx.Collections;
using Evolution.Util;

public class TargetsController : MonoBehaviour 
{
	public AnimationCurve ThreatFadeIn;
	public AnimationCurve ThreatFadeOut;

	public GameObject TargetPistolPrefab;
	public GameObject TargetShotgunPrefab;
	public GameObject TargetRiflePrefab;
	public GameObject TargetBlockedPrefab;
	public GameObject TargetBotSniperPrefab;
	public GameObject TargetThreatPrefab;
	public GameObject TargetHighlightPrefab;

	/// <summary>
	/// Enemy units whose threat marker is on, each mapped to the height offset computed in OnThreat
	/// and to the marker object. UpdateTargetPosition re-projects every entry each frame, and an
	/// entry is removed when its threat turns off or its unit dies.
	/// </summary>
	private Dictionary<UnitController, Tuple<float, GameObject>> _currentThreatTargets = new Dictionary<UnitController, Tuple<float, GameObject>>(); 

	private CompositeDisposable _subscriptions;
	private UnitController _playerUnit = null;
	private Transform _playerCritBone = null;
	private TargetController _targetPistol = null;
	private TargetController _targetShotgun = null;
	private TargetController _targetRifle = null;
	private GameObject _targetBlocked = null;
	private TargetController _targetBotSniper = null;
	/// <summary>
	/// One threat marker per enemy slot. OnLoadContent creates three, and OnThreat picks one by
	/// SlotId, so slot ids are expected in the range 0 to 2.
	/// </summary>
	private GameObject[] _targetsThreat = null;

	private TargetController _currentTarget = null;
	private UnitController _targetUnit = null;

	private Transform _targetTopBone = null;
	/// <summary>
	/// World-height offset added above the target unit when the aim marker is projected. Only
	/// OnChangePose writes it, so it stays 0 until that handler runs.
	/// </summary>
	private float _targetY = 0f;

	/// <summary>
	/// Ground highlight effect under the target. It is null when the debug flag skips its creation
	/// or after DestroyHighlight, and every use checks for null first.
	/// </summary>
	public GameObject _targetHighlight = null;
	private const bool USE_HIGHLIGHT = true;

	void OnEnable () 
    {
		// A new CompositeDisposable is made on each enable, so a disable/enable cycle subscribes
		// again after OnDisable has disposed the previous set.
		_subscriptions = new CompositeDisposable();
		_subscriptions.Add(CommandsStreams.Main.Subscribe<LoadContent>(OnLoadContent));
		_subscriptions.Add(CommandsStreams.Main.Subscribe<ContentLoaded>(OnContentLoaded));
		_subscriptions.Add(CommandsStreams.Main.Subscribe<ExecuteShot>(OnExecuteShot));
		_subscriptions.Add(CommandsStreams.Main.Subscribe<SwitchWeapon>(OnSwitchWeapon));
		_subscriptions.Add(CommandsStreams.Main.Subscribe<SetTarget>(OnSetTarget));
		_subscriptions.Add(CommandsStreams.Main.Subscribe<StartFullReload>(OnStartFullReload));
		_subscriptions.Add(CommandsStreams.Main.Subscribe<StopFullReloadAmmo>(OnStopFullReloadAmmo));
		_subscriptions.Add(CommandsStreams.Main.Subscribe<FinishBattle>(OnFinishBattle));
		_subscriptions.Add(CommandsStreams.Main.Subscribe<ChangePose>(OnChangePose));
		_subscriptions.Add(CommandsStreams.Main.Subscribe<AimTimeLeftReset>(OnAimTimeLeftReset));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<UnitDie>(OnUnitDie));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<BotSniperShotMode>(OnBotSniperShotMode));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<BotSniperShotDiscard>(OnBotSniperShotDiscard));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<MoveToDistance>(OnMoveToDistance));
		_subscriptions.Add(CommandsStreams.Main.Subscribe<RunFinished>(OnRunFinished));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<BeginSniperShotMode>(OnBeginSniperShotMode));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<GUIHideSniperTarget>(OnGUIHideSniperTarget));
		_subscriptions.Add(CommandsStreams.Main.Subscribe<Evolution.Protocols.Battle.Threat>(OnThreat));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<GUIDamageAnimFinished>(OnGUIDamageAnimFinished));
		_subscriptions.Add(CommandsStreams.Main.Subscribe<DistanceChanged>(OnDistanceChanged));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<FinishSniperShotMode>(OnFinishSniperShotMode));
		_subscriptions.Add(CommandsStreams.Main.Subscribe<Ressurection>(OnRessurection));
	}

	/// <summary>
	/// Re-evaluates the glow from the current target's stored distance, since OnUnitDie turns it
	/// off when the player dies.
	/// </summary>
	private void OnRessurection(Ressurection obj)
	{
		if(_targetUnit != null)
		{
			CheckDistanceHighlight(_targetUnit.Model.Distance);
		}
	}

	void OnDisable () 
    {
		_subscriptions.Dispose();
	}

	void LateUpdate()
	{
		// LateUpdate runs after every Update of the frame, so the markers are placed after
		// Update-time movement.
		UpdateTargetPosition();
	}

	void OnFinishSniperShotMode (FinishSniperShotMode obj) 
	{
		EnableTargetHightlight(true);
	}

	/// <summary>
	/// Toggles only the child named fx_cylinder, not the highlight object itself. It does nothing
	/// when there is no highlight, no target or no such child. The highlight object's own
	/// visibility is set in OnSetTarget.
	/// </summary>
	private void EnableTargetHightlight(bool enabled)
	{
		if(_targetHighlight != null && _targetUnit != null)
		{
			var glow = Utils.FindChildByName(_targetHighlight.transform, "fx_cylinder");
			if(glow != null)
			{
				glow.gameObject.SetActive(enabled);
			}
		}
	}

	void OnThreat(Evolution.Protocols.Battle.Threat obj) 
	{
		// Threat units are looked up only on the right side; an unknown id is ignored.
		var threatUnit = BattleController.I.Players[ArenaSideE.Right].Units.FirstOrDefault(u => u.Id == obj.UnitId);
		if(threatUnit != null)
		{
			var threatTarget = _targetsThreat[threatUnit.SlotId];
			// The fade starts whether or not the unit is already tracked; a fade-out deactivates
			// the marker when it ends.
			StartCoroutine(FadeInOut(obj.On, threatTarget));
			
			var top = FindTop(threatUnit.GetComponent<UnitController>());
			// The offset is the unit's world y plus half the top bone's world y. Example: unit at
			// y 0 with its top bone at y 1.8 gives topY 0.9, so the marker sits 0.9 above the
			// unit's position.
			float topY = threatUnit.transform.position.y + top.transform.position.y / 2.0f;
			threatTarget.transform.position = CalculateScreenPos(threatUnit.transform.position + new Vector3(0, topY, 0));
			threatTarget.transform.localPosition = MathUtil.RoundToInt(threatTarget.transform.localPosition);
			if(obj.On)
			{
				// A repeated On message keeps the first stored offset; an Off message for an
				// untracked unit changes nothing.
				if(_currentThreatTargets.ContainsKey(threatUnit) == false)
				{
					_currentThreatTargets.Add(threatUnit, new Tuple<float, GameObject>(topY, threatTarget));	
				}
			}
			else
			{
				if(_currentThreatTargets.ContainsKey(threatUnit))
				{
					_currentThreatTargets.Remove(threatUnit);	
				}
			}
		}
	}
										
    /// <summary>
    /// Restores what OnBeginSniperShotMode hid: the glow (except at Near, matching
    /// CheckDistanceHighlight), the current aim marker and every tracked threat marker.
    /// </summary>
    void OnGUIHideSniperTarget(GUIHideSniperTarget obj)
    {
		if(_targetUnit != null && _targetUnit.Model.Distance != MoveToDistance.DistanceE.Near)
		{
			EnableTargetHightlight(true);
		}

		if(_currentTarget != null)
		{
			_currentTarget.gameObject.SetActive(true);
		}

		foreach(var item in _currentThreatTargets)
		{
			item.Value.Item2.SetActive(true);
		}

    }

    /// <summary>
    /// The glow is hidden only when the type is Success, but threat markers are hidden for every
    /// type.
    /// </summary>
    void OnBeginSniperShotMode(BeginSniperShotMode obj)
    {
		if(obj.Type == BeginSniperShotMode.TypeE.Success)
		{
			EnableTargetHightlight(false);
		}

		foreach(var item in _currentThreatTargets)
		{
			item.Value.Item2.SetActive(false);
		}
    }

    /// <summary>
    /// The laser sound needs a matching right-side bot, while the warning banner is shown or hidden
    /// from obj.Start alone, even when no bot is found.
    /// </summary>
    void OnBotSniperShotMode(BotSniperShotMode obj)
    {
		var bot = BattleController.I.Players[ArenaSideE.Right].Units.FirstOrDefault(b=>b.Id == obj.UnitId);

		if (bot != null)
		{
            if (obj.Start)
                SoundController.I.PlayBattleSound(bot.gameObject, "EnemyLaser");
		}
			
        if(obj.Start)
            BattleMessageController.I.ShowSniperWarning();
        else
            BattleMessageController.I.HideSniperWarning();
    }

    void OnBotSniperShotDiscard(BotSniperShotDiscard obj)
    {
		var bot = BattleController.I.Players[ArenaSideE.Right].Units.FirstOrDefault(b=>b.Id == obj.UnitId);
		if (bot != null)
		{
             SoundController.I.PlayBattleSound(bot.gameObject, "EnemyLaser");
		}
    }

    /// <summary>
    /// The player's own death turns the glow off. An enemy death hides and drops that enemy's
    /// threat marker. Ids not found on the right side change nothing.
    /// </summary>
    void OnUnitDie(UnitDie obj)
    {
		if(obj.MyId == ModelGame.I.BattleData.PlayerUnit.Id)
		{
			EnableTargetHightlight(false);
		}
		else
		{
			var bot = BattleController.I.Players[ArenaSideE.Right].Units.FirstOrDefault(u=>u.Id == obj.MyId);
			if(bot != null)
			{
				if (_currentThreatTargets.ContainsKey(bot))
				{
					_currentThreatTargets[bot].Item2.SetActive(false);
					_currentThreatTargets.Remove(bot);
				}
			}
		}
    }

	/// <summary>
	/// A second path that drops a threat marker, taken when the damage animation ends for a unit at
	/// zero health or flagged dead. Removing the entry stops UpdateTargetPosition from moving that
	/// marker.
	/// </summary>
	void OnGUIDamageAnimFinished(GUIDamageAnimFinished obj)
	{
		var bot = BattleController.I.Players[ArenaSideE.Right].Units.FirstOrDefault(u=>u.Id == obj.UnitId);
		if(bot != null)
		{
			if(bot.Health <=0 || bot.Model.IsDead)
			{
				if (_currentThreatTargets.ContainsKey(bot))
				{
					_currentThreatTargets[bot].Item2.SetActive(false);
					_currentThreatTargets.Remove(bot);
				}
			}
		}
	}

    void OnAimTimeLeftReset(AimTimeLeftReset obj)
    {
		// Restarts the aim marker with the current weapon's timeout. _playerUnit must already be
		// set by OnContentLoaded, because its Id is read here.
		if(obj.UnitId == _playerUnit.Id && _currentTarget != null)
		{
			_currentTarget.OnShoot(ModelGame.I.BattleData.PlayerUnit.Model.CurrentInBattleWeaponParams.Timeout);
		}
    }

    /// <summary>
    /// Hides every marker. The loop over the threat array also covers markers that are still fading
    /// or no longer tracked in the dictionary.
    /// </summary>
    void OnFinishBattle(FinishBattle obj)
    {
		if(_currentTarget!=null)
		{
			_currentTarget.gameObject.SetActive(false);
		}
		if (_targetBlocked != null)
		{
			_targetBlocked.gameObject.SetActive(false);
		}
		foreach(var item in _currentThreatTargets)
		{
			item.Value.Item2.SetActive(false);
		}

		foreach (var item in _targetsThreat)
		{
			item.SetActive(false);
		}
    }

	/// <summary>
	/// Only creates the objects; OnContentLoaded parents them to the HUD. The highlight comes from
	/// the FX manager unless the debug flag is set, and it stays hidden until a target is set.
	/// </summary>
	private void OnLoadContent(LoadContent obj)
	{
		if(GameModelDebugButtons.DestroyHighlight == false)
		{
			_targetHighlight = BattleController.I.FxManager.NewFx(TargetHighlightPrefab);
			_targetHighlight.SetActive(false);
		}

		_targetBotSniper = Utils.MakeGameObj(TargetBotSniperPrefab).GetComponent<TargetController>();

		_targetsThreat = new GameObject[3];
		for (int i = 0; i < 3; i++)
			_targetsThreat[i] = Utils.MakeGameObj(TargetThreatPrefab);
	}

    /// <summary>
    /// After this call the null checks turn all highlight handling into a no-op.
    /// </summary>
    public void DestroyHighlight()
    {
        Destroy(_targetHighlight);
        _targetHighlight = null;
    }

    private void OnContentLoaded(Evolution.Protocols.BattleOut.ContentLoaded obj)
	{
		// Each HUD marker is reparented under the UnitHUD instance, so its localPosition is in
		// that panel's space.
		var parent = Utils.FindChildByName(GUIController.I.UIRoot.transform, "UnitHUD(Clone)", true).gameObject;

		_targetBotSniper.transform.parent = parent.transform;
		_targetBotSniper.transform.localPosition = new Vector3();
        _targetBotSniper.transform.localScale = Vector3.one;
        _targetBotSniper.gameObject.SetActive(false);

		foreach(var unit in BattleController.I.Players[ArenaSideE.Left].Units)
		{
			// The first left-side unit with the Player role becomes _playerUnit. Its crit bone,
			// named by ContentFxs, is where Update draws the bot-sniper marker.
			if(unit.Role == Evolution.GameModel.ModelUnit.RoleE.Player)
			{
				_playerUnit = unit;
				var fxs = _playerUnit.gameObject.GetComponentInChildren<ContentFxs>();
				if(fxs != null)
				{
					_playerCritBone = Utils.FindChildByName(_playerUnit.transform, fxs.CritDamagePos);
				}
				break;
			}
		}

		foreach (var item in _targetsThreat)
		{
			item.transform.parent = parent.transform;
			item.transform.localPosition = new Vector3();
			item.transform.localScale = Vector3.one;
			item.SetActive(false);
		}
	}

	/// <summary>
	/// Hides the previous marker, then picks one per weapon; MachineGun and Heavygun share the
	/// rifle marker. Any other weapon value keeps the previous marker, now hidden. The chosen
	/// marker is shown only when the player is standing.
	/// </summary>
	void ChangeCurrentTarget(WeaponE weaponType)
	{
		if(_currentTarget != null)
		{
			_currentTarget.gameObject.SetActive(false);
		}

		switch(weaponType)
		{
		case WeaponE.Pistol:
			_currentTarget = _targetPistol;
			break;
		case WeaponE.MachineGun:
			_currentTarget = _targetRifle;
			break;
		case WeaponE.Shotgun:
			_currentTarget = _targetShotgun;
			break;
		case WeaponE.Heavygun:
			_currentTarget = _targetRifle;
			break;
		}

		if(_playerUnit.Pose == ChangePose.PoseE.StandUp)
		{
			_currentTarget.gameObject.SetActive(true);
		}
	}

	void OnDistanceChanged(DistanceChanged obj)
	{
		if(_targetUnit != null && _targetUnit.Id == obj.UnitId)
		{
			CheckDistanceHighlight(obj.Distance);
		}
	}

	void OnMoveToDistance(MoveToDistance obj)
	{
		// Reacts only when the current target, now at Middle, moves to Near; other moves are left
		// to OnDistanceChanged.
		if(_targetUnit != null && _targetUnit.Id == obj.UnitId && _targetUnit.Model.Distance == MoveToDistance.DistanceE.Middle && obj.Distance == MoveToDistance.DistanceE.Near)
		{
			CheckDistanceHighlight(obj.Distance);
		}
	}

	void OnRunFinished(RunFinished obj)
	{
	}

	void OnExecuteShot(ExecuteShot obj)
	{
		if(obj.MyId != _playerUnit.Id)
		{
			return;
		}
	}

	void OnSwitchWeapon(SwitchWeapon obj)
	{
		if(obj.UnitId != _playerUnit.Id)
		{
			return;
		}
	}

	/// <summary>
	/// The aim marker shows when the player is standing and either the weapon reaches far or the
	/// target is not at Far; the blocked marker shows in exactly the opposite case. Example:
	/// standing, short-range weapon, target at Far gives onStance false, so only the blocked marker
	/// appears.
	/// </summary>
	void CheckDistance(WeaponParams weapon)
	{
        bool onStance = _playerUnit.Pose == ChangePose.PoseE.StandUp && (weapon.IsCanAttackFarDistance || !weapon.IsCanAttackFarDistance && _targetUnit != null && _targetUnit.Model.Distance != MoveToDistance.DistanceE.Far);

		if(_currentTarget != null)
		{
            _currentTarget.gameObject.SetActive(onStance);
		}

		if(_targetBlocked != null)
		{
            _targetBlocked.SetActive(!onStance);
		}
	}

	void CheckDistanceHighlight(MoveToDistance.DistanceE distance)
	{
        // Sniper mode overrides distance, and the glow stays off.
        if (BattleSniperController.I.IsSniperModeOn)
        {
            EnableTargetHightlight(false);
            return;
        }

		// Far and Middle show the glow; Near hides it.
		switch(distance)
		{
		case MoveToDistance.DistanceE.Far:
		case MoveToDistance.DistanceE.Middle:
			EnableTargetHightlight(true);
		break;
		case MoveToDistance.DistanceE.Near:
			EnableTargetHightlight(false);
		break;
		}
	}

	/// <summary>
	/// Moves the in-target flag on health bars from the old target to the new one. A target id not
	/// found on the right side clears _targetUnit and hides the highlight.
	/// </summary>
	void OnSetTarget(SetTarget obj)
	{
		if(obj.UnitId != _playerUnit.Id)
		{
			return;
		}

		if(_targetUnit != null)
		{
			_targetUnit.Hud.HealthBar.SetInTarget(false);
		}

		_targetUnit = BattleController.I.Players[ArenaSideE.Right].Units.FirstOrDefault(u=>u.Id == obj.TargetId);

		if(_targetUnit != null)
		{
			_targetUnit.Hud.HealthBar.SetInTarget(true);

			if(_targetHighlight != null)
			{
				_targetHighlight.SetActive(true);
				// The highlight is placed here at once; while it is active, Update keeps it on the
				// unit.
				_targetHighlight.transform.position = _targetUnit.transform.position;
			}

			CheckDistanceHighlight(_targetUnit.Model.Distance);
		}
		else
		{
			if(_targetHighlight != null)
			{
				_targetHighlight.SetActive(false);
			}
		}
	}

	/// <summary>
	/// Depth-first walk over every transform under the unit's Root, comparing y in Root's local
	/// space, so the result is the highest bone in the unit's own frame wherever the unit stands.
	/// Root is the fallback, and because the comparison is strict, the first bone visited wins a
	/// tie.
	/// </summary>
	Transform FindTop(UnitController unit)
	{
		Stack<Transform> bones = new Stack<Transform>();
		bones.Push(unit.Root.transform);
		Transform res = unit.Root.transform;
		Vector3 topBone = new Vector3(0, float.MinValue, 0);
		while(bones.Count > 0)
		{
			Transform current = bones.Pop();

			Vector3 curPos = unit.Root.transform.InverseTransformPoint(current.position);
			if(curPos.y > topBone.y)
			{
				topBone = curPos;
				res = current;
			}
			foreach(Transform transform in current)
			{
				bones.Push(transform);
			}
		}
		return res;
	}

	void UpdateTargetPosition()
	{
		// The aim marker follows the target only when both exist and the UI camera is set. z is
		// zeroed to keep the marker in the UI plane, and the blocked marker copies the same local
		// position.
		if(_currentTarget != null && _targetUnit != null && GUIController.I.UICamera != null)
		{
			var screenPoint = CalculateScreenPos(_targetUnit.transform.position + new Vector3(0, _targetY, 0));
			_currentTarget.transform.position = screenPoint;
			var currentTargetLocalPos = _currentTarget.transform.localPosition;
			currentTargetLocalPos.z = 0;
			_currentTarget.transform.localPosition = MathUtil.RoundToInt(currentTargetLocalPos);

			_targetBlocked.transform.localPosition = _currentTarget.transform.localPosition;
		}

		if (GUIController.I.UICamera != null && CameraController.I != null && CameraController.I.SingleCamera != null)
		{
			foreach (var item in _currentThreatTargets)
			{
				// The height is the unit's current y plus the stored offset. Example: unit y 0 and
				// stored 0.9 put the marker 0.9 above the unit's position.
				float itemTopY = item.Key.transform.position.y + item.Value.Item1;
				item.Value.Item2.transform.position = CalculateScreenPos(item.Key.transform.position + new Vector3(0, itemTopY, 0));
				var currentItemLocalPos = item.Value.Item2.transform.localPosition;
				item.Value.Item2.transform.localPosition = MathUtil.RoundToInt(currentItemLocalPos);
			}
		}
	}

	/// <summary>
	/// Maps a world point to viewport coordinates with the battle camera's WorldToViewportPointEx,
	/// then back to world space with the UI camera, so a UI object placed there appears over the
	/// point. z is zeroed for the UI plane.
	/// </summary>
	private Vector3 CalculateScreenPos(Vector3 worldPos)
	{
		var viewPoint = CameraController.I.SingleCamera.WorldToViewportPointEx(worldPos);
		var screenPoint = GUIController.I.UICamera.ViewportToWorldPoint(viewPoint);

		screenPoint.z = 0;
		return screenPoint;
	}

	void OnStartFullReload(StartFullReload obj)
	{
		if(obj.UnitId != _playerUnit.Id || _currentTarget == null)
		{
			return;
		}
	}

	void OnStopFullReloadAmmo(StopFullReloadAmmo obj)
	{
		if(obj.UnitId != _playerUnit.Id)
		{
			return;
		}
	}

	void OnChangePose(ChangePose msg)
	{
		if(_playerUnit != null && msg.UnitId == _playerUnit.Id)
		{
		}

		// Reads the top bone 15 frames after the message. It applies only when the changed unit is
		// the current target and a top bone is set.
		Utils.DoFramesLater(this, 15, ()=>
		                        {
			if(_targetUnit != null && _targetTopBone != null && _targetUnit.Id == msg.UnitId)
			{
				_targetY = _targetUnit.transform.position.y + _targetTopBone.transform.position.y / 2.0f;
			}
		});
	}

	/// <summary>
	/// Keeps the bot-sniper marker over the player's crit bone while it is active, using the same
	/// two-camera projection as CalculateScreenPos, and keeps the active highlight under the
	/// target.
	/// </summary>
	void Update()
	{
		if(_targetBotSniper != null && _playerCritBone != null && _targetBotSniper.gameObject.activeSelf)
		{
			var screenPoint = CameraController.I.SingleCamera.WorldToViewportPointEx(_playerCritBone.position);
			var screenPos = GUIController.I.UICamera.ViewportToWorldPoint(screenPoint);
			screenPos.z = 0;
			_targetBotSniper.transform.position = screenPos;
			var pos = _targetBotSniper.transform.localPosition;
			pos.z = 0;
			_targetBotSniper.transform.localPosition = MathUtil.RoundToInt(pos);
		}

		if(_targetUnit != null && _targetHighlight != null && _targetHighlight.activeSelf)
		{
			_targetHighlight.transform.position = _targetUnit.transform.position;
		}
	}

	/// <summary>
	/// A fade-in activates the marker before animating; a fade-out deactivates it afterwards. The
	/// duration is the time of the curve's last key, and each frame the alpha of the first UISprite
	/// child is set from the curve. With duration 0 or no sprite, only the activation change
	/// happens.
	/// </summary>
	IEnumerator FadeInOut(bool fadeIn, GameObject target)
	{
		AnimationCurve curve = fadeIn ? ThreatFadeIn : ThreatFadeOut;
		if(fadeIn)
		{
			target.SetActive(true);
		}

		UIWidget widget = target.GetComponentInChildren<UISprite>();
		float duration = curve.keys[curve.length - 1].time;
		if(duration > 0)
		{
			float timer = 0f;
			while(widget != null && timer < duration)
			{
				timer += Time.deltaTime;
				widget.alpha = curve.Evaluate(timer);
				yield return null;
			}
		}
		if(!fadeIn && target != null)
		{
			target.SetActive(false);
		}
	}
}
