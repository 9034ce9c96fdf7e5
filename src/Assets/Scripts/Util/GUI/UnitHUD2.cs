/*
 * Shows a unit's health bar and the floating combat labels above it. Init picks the bar by role:
 * the player reuses a BigHpBar already in the scene whose role matches, while bots and allies get
 * their own BotHpBar instantiated under this object. SetHealth, Block and Miss each take a label
 * from the "DamagePrefab" pool, size it by the target's depth and push it to the front of
 * _damageLabels. UpdateList then stacks the active labels by their reserved heights. Damage
 * numbers appear only for units in the Bot role, whereas Block and Miss do not check the role.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Yarx;
using Yarx.Collections;
using UnityEngine;
using Random = UnityEngine.Random;
using Object = UnityEngine.Object;
using Evolution.GameModel;
using Assets.Plugins.GameModel;

public class UnitHUD2 : MonoBehaviour
{
	/// <summary>
	/// Shared by every instance. When it is false no label spawns, but SetHealth still updates the
	/// bar.
	/// </summary>
	public static bool  Enabled = true;

	private readonly Color32 PLAYER_COLOR = new Color32(255, 255, 255, 255);

    CompositeDisposable _subscriptions;
    internal IHealthBar HealthBar;
	private UnitController _unit;

	public Transform DamageLabelTarget;
	public Transform HpBarPivot;
	public GameObject DamageLabelPrefab;

	/// <summary>
	/// Each entry pairs the vertical space a label reserves (20, or 50 for a crit) with the label
	/// itself. Index 0 is always the newest label.
	/// </summary>
	List<Tuple<float, DamageLabel>> _damageLabels = new List<Tuple<float, DamageLabel>>();
 
	public void Init(UnitController unit)
	{
		_unit = unit;
		// Any role other than Player, Bot or Ally leaves HealthBar null, so SetHealth then only
		// spawns labels.
		switch ((unit.Role))
		{
			case ModelUnit.RoleE.Player :
			{
				var huds = FindObjectsOfType(typeof(BigHpBar));
				// If no BigHpBar in the scene has this role, HealthBar stays unassigned.
				var first = huds.FirstOrDefault(b => ((BigHpBar)b).Role == unit.Role);
				if (first != null)	HealthBar = (IHealthBar)first;
			}
				break;
			case ModelUnit.RoleE.Bot:
			case ModelUnit.RoleE.Ally:
			{
				var prefab = (GameObject)Utils.LoadResource("GUI/Battle/BotHpBar");
				
				var go = Utils.MakeGameObj(prefab);
				go.transform.parent = transform;
				go.transform.localPosition = new Vector3();
				go.transform.localScale = Vector3.one;

				var healthBar = go.GetComponent<BotHpBar>();
				healthBar.Pivot = HpBarPivot;
				HealthBar = healthBar;

				// The rank icon is shown only for a unit marked as its group's captain.
				healthBar.RankIcon.gameObject.SetActive(unit.Model.InGroupType == ServerData.UnitInGroup.TypeE.Capitan);
			}
				break;
		}


	}

    /// <summary>
    /// health01 and realHp go straight to the bar. The sign of delta then shapes the label: a
    /// positive delta gets a "+" prefix and turns green, so 15 reads "+15", while -40 reads "-40"
    /// in the damage-type or player colour.
    /// </summary>
    public void SetHealth(float health01, int realHp, int delta, bool isCrit, bool isPlayer, bool isDot, string damageType)
    {
		if (HealthBar != null)
		{
			HealthBar.SetHealth(health01, realHp);
		}
		
		if (delta != 0 && Enabled)
		{
			if (_unit.Role == ModelUnit.RoleE.Bot)
			{
				var spawned = PoolManager.Pools["DamagePrefab"].Spawn(DamageLabelPrefab.transform);
			
				var go = spawned.gameObject;
				go.transform.parent = transform.parent;
				go.transform.localScale = Vector3.one;
			
				var damageLabel = go.GetComponent<DamageLabel>();
				if (damageLabel == null)
					return;
				if (isDot)
				{
					var icon = GetIcon(damageType);
					// For damage over time the type's icon comes before the number, so a fire tick
					// of -12 shows the fire symbol followed by "-12". An unknown type gets no
					// icon.
					damageLabel.Label.text = (!string.IsNullOrEmpty(icon) ? icon : string.Empty) + 
						(delta <= 0 ? string.Empty : "+") + delta;
					damageLabel.Label.color = GetColor(damageType);
				}
				else
				{
					damageLabel.Label.color = !isPlayer ? new Color32(120, 130, 120, 255) : PLAYER_COLOR;
					damageLabel.Label.text = (delta <= 0 ? string.Empty : "+") + delta;
				}
				// Healing overrides every colour chosen above.
				if (delta > 0)
				{
					damageLabel.Label.color = Color.green;
				}
				
				damageLabel.Target = DamageLabelTarget;
				damageLabel.Init();
				
				var z = DamageLabelTarget.position.z;
				float scale;

				// Labels shrink with depth: z below zero gives a scale of 1, z within 0.001 of
				// zero gives 0.8, and anything further gives 0.6. A crit then multiplies that, so
				// a crit at z = 0 ends at 1.2.
				if (z < 0) scale = 1f;
				else if (Mathf.Abs(0f-z) < 0.001) scale = 0.8f;
				else scale = 0.6f;
			
				if (isCrit)
				{
					scale *= 1.5f;
				}
			
				damageLabel.transform.localScale = new Vector3(scale, scale, 1f);
			
				var v3 = go.transform.localPosition;
				// Only the depth is zeroed. The x and y the label had after spawning are kept.
				v3.z = 0;
				go.transform.localPosition = v3;
			
				// A crit reserves 50 units of stacking space instead of 20, matching its larger
				// scale.
				_damageLabels.Insert(0, new Tuple<float, DamageLabel>(!isCrit ? 20 : 50, damageLabel));
				UpdateList();
			}
		}
    }

	/// <summary>
	/// Any unmatched type, including null, falls back to the white PLAYER_COLOR.
	/// </summary>
	Color GetColor(string damageType)
	{
		var color = PLAYER_COLOR;

		switch (damageType)
		{
			case "DamTypeChemical": color = new Color32(46, 210, 44, 255); break;
			case "DamTypeSpecial": color = new Color32(18, 165, 182, 255); break;
			case "DamTypeFire": color = new Color32(202, 41, 5, 255); break;
			case "Damage": color = new Color32(235, 116, 16, 255); break;
			case "DamageTypeCombastion": color = new Color32(202, 41, 5, 255); break;
		}

		return color;
	}

	/// <summary>
	/// Returns null for an unmatched type, and SetHealth then shows the number alone.
	/// </summary>
	string GetIcon(string damageType)
	{
		string icon = null;

		switch (damageType)
		{
			case "DamTypeChemical": icon = Constants.CorrosionSymbol; break;
			case "DamTypeSpecial": icon = Constants.EnergySymbol; break;
			case "DamTypeFire": icon = Constants.ExplosionFireSymbol; break;
			case "Damage": icon = Constants.BulletSymbol; break;
			case "DamageTypeCombastion": icon = Constants.CombustionFireSymbol; break;
		}

		return icon;
	}
 
	public void Block(bool isPlayer)
	{
		if (!Enabled)
			return;
		
		var spawned = PoolManager.Pools["DamagePrefab"].Spawn(DamageLabelPrefab.transform);
			
		var go = spawned.gameObject;
		go.transform.parent = transform.parent;
		go.transform.localScale = Vector3.one;
		
		var damageLabel = go.GetComponent<DamageLabel>();
		if (damageLabel == null)
			return;
		
		damageLabel.Label.text = "BLOCK";
		damageLabel.IsCrit = false;
		// When isPlayer is false, the label keeps whatever colour it already has.
		if (isPlayer)
			damageLabel.Label.color = PLAYER_COLOR;
		
		damageLabel.Target = DamageLabelTarget;
		damageLabel.Init();
		var z = DamageLabelTarget.position.z;
		var scale = 0f;
		
		if (z < 0) scale = 1f;
		else if (Mathf.Abs(0f-z) < 0.001) scale = 0.8f;
		else scale = 0.6f;
		
		damageLabel.transform.localScale = new Vector3(scale, scale, 1f);
		
		var v3 = go.transform.localPosition;
		v3.z = 0;
		go.transform.localPosition = v3;
		
		_damageLabels.Insert(0, new Tuple<float, DamageLabel>(20, damageLabel));
		UpdateList();
	}
	
	public void Miss(bool isPlayer)
	{
		if (!Enabled)
			return;
		
		var spawned = PoolManager.Pools["DamagePrefab"].Spawn(DamageLabelPrefab.transform);
			
		var go = spawned.gameObject;
		go.transform.parent = transform.parent;
		go.transform.localScale = Vector3.one;
		
		var damageLabel = go.GetComponent<DamageLabel>();
		if (damageLabel == null)
			return;
		
		damageLabel.Label.text = "MISS";
		damageLabel.IsCrit = false;
		if (isPlayer)
			damageLabel.Label.color = PLAYER_COLOR;
		
		damageLabel.Target = DamageLabelTarget;
		damageLabel.Init();
		
		var z = DamageLabelTarget.position.z;
		var scale = 0f;
		
		if (z < 0) scale = 1f;
		else if (Mathf.Abs(0f-z) < 0.001) scale = 0.8f;
		else scale = 0.6f;
		
		damageLabel.transform.localScale = new Vector3(scale, scale, 1f);
		
		var v3 = go.transform.localPosition;
		v3.z = 0;
		go.transform.localPosition = v3;
		
		_damageLabels.Insert(0, new Tuple<float, DamageLabel>(20, damageLabel));
		UpdateList();
	}
	
	/// <summary>
	/// Drops labels whose objects are no longer active. Each remaining label is then offset by the
	/// summed heights of the newer labels before it. For example, after a crit and then a normal
	/// hit, the normal label sits at offset 0 and the crit at 20.
	/// </summary>
	void UpdateList()
	{
		var offset = 0f;
		
		_damageLabels.RemoveAll(x => !x.Item2.gameObject.activeSelf);
		
		foreach (var tup in _damageLabels)
		{
			tup.Item2.Offset = offset;
			offset += tup.Item1;
		}
	}
}
