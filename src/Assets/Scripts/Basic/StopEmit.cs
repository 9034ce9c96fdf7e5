/*
 * Once Seconds has passed, turns off emission on each non-null ParticleEmitter and stops each
 * non-null ParticleSystem. The timer starts in Start, and Reset restarts it.
 */
using UnityEngine;
using System.Collections;
using System.Collections.Generic;

/// <summary>
/// This script stops particle emission after a specified amount of time.
/// </summary>

public class StopEmit : MonoBehaviour
{
	public float Seconds;
	public ParticleEmitter[] Emitters;
	public ParticleSystem[] Systems;

	void Start()
	{	
		this.Reset ();
	}

	IEnumerator StartTimer()
	{
		yield return new WaitForSeconds(this.Seconds);
		foreach(ParticleEmitter emitter in Emitters)
		{
			if(emitter != null)
				emitter.emit = false;
		}

		foreach (ParticleSystem system in Systems) {
			if(system != null)
				system.Stop();
		}
	}

	public void Reset()
	{
		// Stopping coroutines first keeps an earlier timer from firing; note that this stops every
		// coroutine running on this component.
		this.StopAllCoroutines ();
		this.StartCoroutine (this.StartTimer());
	}
}
