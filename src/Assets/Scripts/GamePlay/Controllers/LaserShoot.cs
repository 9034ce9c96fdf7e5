using System.Collections;
using System.Collections.Generic;
using Evolution.Protocols.Battle;
using UnityEngine;

/// <summary>
/// Полёт пуль юнита: из каждой точки выстрела оружия пуля летит к цели (в щит, если цель за щитом,
/// мимо - в землю рядом), долетев, оставляет эффект попадания. flyTimeK - доля времени полёта
/// (0 - пуля у цели сразу); в рукопашной пуль нет.
/// </summary>
public class LaserShoot : MonoBehaviour
{
	public GameObject Bullet;
	public GameObject SniperBullet;
	public Color32 Color;

	/// <summary>Время полёта пули через всю арену, секунды</summary>
	public float FlyTime = 0.2f;

	/// <summary>Насколько далеко от цели падает промах</summary>
	public float MissSpread = 1.5f;

	public void Shoot(UnitController enemy, List<Transform> firePoints, Transform target, GameObject damagePrefab,
		GameObject shieldDamageEffect, GameObject shieldHitEffect, Transform shield, GameObject groundFxPrefab,
		bool isMiss, bool isCrit, bool melee, ExecuteShot.TypeE type, float flyTimeK, bool hitShield)
	{
		// Hits aim one unit above the target's pivot.
		Vector3 to = target.position + Vector3.up;
		GameObject hitFx = damagePrefab;
		// A shield hit takes precedence over a miss. Without a shieldHitEffect, the shield damage
		// effect is used.
		if (hitShield && shield != null)
		{
			to = shield.position;
			hitFx = shieldHitEffect ?? shieldDamageEffect;
		}
		else if (isMiss)
		{
			// Misses land on the ground within ±MissSpread of the target on x and z.
			to = target.position + new Vector3(Random.Range(-MissSpread, MissSpread), 0f, Random.Range(-MissSpread, MissSpread));
			hitFx = groundFxPrefab;
		}
		if (melee || firePoints == null || firePoints.Count == 0)
		{
			SpawnFx(hitFx, to);
			return;
		}
		bool sniper = type == ExecuteShot.TypeE.Headshot || type == ExecuteShot.TypeE.BotHeadshot;
		GameObject bulletPrefab = sniper && SniperBullet != null ? SniperBullet : Bullet;
		foreach (Transform firePoint in firePoints)
		{
			StartCoroutine(Fly(bulletPrefab, firePoint.position, to, FlyTime * flyTimeK, hitFx));
			// Only the first bullet carries the hit effect, so several fire points still produce
			// one impact.
			hitFx = null;
		}
	}

	private IEnumerator Fly(GameObject bulletPrefab, Vector3 from, Vector3 to, float time, GameObject hitFx)
	{
		GameObject bullet = null;
		// A zero fly time spawns no bullet and shows the effect at once.
		if (bulletPrefab != null && time > 0f)
		{
			bullet = (GameObject)Instantiate(bulletPrefab, from, Quaternion.LookRotation(to - from));
			foreach (Renderer r in bullet.GetComponentsInChildren<Renderer>())
			{
				// Renderer.material gives each renderer its own copy, so the tint leaves the
				// prefab's shared material unchanged.
				r.material.color = Color;
			}
			for (float t = 0f; t < time; t += Time.deltaTime)
			{
				bullet.transform.position = Vector3.Lerp(from, to, t / time);
				yield return null;
			}
			Destroy(bullet);
		}
		SpawnFx(hitFx, to);
	}

	private void SpawnFx(GameObject prefab, Vector3 position)
	{
		if (prefab != null && BattleController.I != null)
		{
			GameObject fx = BattleController.I.FxManager.NewFx(prefab, new FxParams(0f, true));
			fx.transform.position = position;
		}
	}
}
