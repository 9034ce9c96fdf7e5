/*
 * Once SuicideTime seconds have passed, destroys or deactivates its game object, or only stops
 * emission on its child ParticleEmitters. Time is counted either as unscaled real time since
 * startup or as accumulated Time.deltaTime. A SuicideTime of zero or less turns the timer off, and
 * DestroyOnDisable triggers the same action when the component is disabled. Reset restarts the
 * count and reactivates the object in deactivate mode.
 */
using UnityEngine;

/// <summary>
/// This script destroys the game object after a specified amount of time.
/// </summary>

public class Suicidal : MonoBehaviour
{
	private float _startTime;

	public float SuicideTime;
	public bool RealTime;
	public bool DestroyOnDisable;
	public bool DestroyEmittersOnly;
	public bool DeactivateInsteadOfDestroy{get;set;}

	void Start()
	{	
		this.Reset ();
	}

	void OnDisable()
	{
		if(DestroyOnDisable)
			DestroySelf();
	}
	
	void Update ()
	{ 
		if(SuicideTime <= 0) return;

		if(RealTime)
		{
			if(Time.realtimeSinceStartup - _startTime >= SuicideTime)
				DestroySelf();
		}
		else
		{
			// The check comes before the delta is added; with SuicideTime 1 and frames of 0.5, the
			// accumulated time reads 0, 0.5 and then 1.0, so the action runs on the third Update.
			if(_startTime >= SuicideTime)
				DestroySelf();
			
			_startTime+= Time.deltaTime;
		}
	}

	void DestroySelf()
	{
		if (DeactivateInsteadOfDestroy) {
			if(DestroyEmittersOnly)
			{
				var emitters = GetComponentsInChildren<ParticleEmitter>();
				foreach (var pe in emitters)
				{
					pe.emit = false;
				}
			}
			else
			{
				gameObject.SetActive(false);
			}
		} else {
			if(!DestroyEmittersOnly)
			{
				Destroy(gameObject);
			}
			else
			{
				var emitters = GetComponentsInChildren<ParticleEmitter>();
				foreach (var pe in emitters)
				{
					pe.emit = false;
				}
				
				// Emission stops immediately, and the object itself is destroyed 10 seconds later.
				Destroy(gameObject, 10);
			}
		}
	}

	public void Reset()
	{
		if (DeactivateInsteadOfDestroy)
			gameObject.SetActive (true);

		if(RealTime)
			_startTime = Time.realtimeSinceStartup;
		else
			_startTime = 0;
	}
}
