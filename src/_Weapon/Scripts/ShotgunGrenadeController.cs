/*
 * Starts a grenade flight by writing FlyDuration and the start position into the PlayMaker FSM's
 * variables and sending it the Go event, then switches on every trail renderer, particle renderer
 * and particle emission under the FSM's GrenadeMesh object.
 */
using HutongGames.PlayMaker;
using UnityEngine;

public class ShotgunGrenadeController : MonoBehaviour
{
	public GameObject GrenadePrefab;
	public float FlyDuration = 1f;
	public PlayMakerFSM Fsm;

	public void Init(Vector3 startPos)
	{
		Fsm.Fsm.GetFsmFloat("FlyDuration").Value = FlyDuration;
		Fsm.Fsm.GetFsmVector3("StartPos").Value = startPos;
		Fsm.Fsm.Event("Go");

		var grenade = Fsm.Fsm.GetFsmGameObject("GrenadeMesh").Value;
		// Passing true includes inactive children, so effects on disabled child objects are
		// switched on as well.
		var trailRenderers = grenade.GetComponentsInChildren<TrailRenderer>(true);
		if (trailRenderers != null)
		{
			for (int i = 0; i < trailRenderers.Length; i++)
			{
				trailRenderers[i].enabled = true;
			}
		}
		var particleSystems = grenade.GetComponentsInChildren<ParticleSystem>(true);
		if (particleSystems != null)
		{
			for (int i = 0; i < particleSystems.Length; i++)
			{
				particleSystems[i].renderer.enabled = true;
				particleSystems[i].enableEmission = true;
			}
		}
	}
}
