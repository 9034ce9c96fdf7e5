/*
 * Fires particle emitters, particle systems and an optional weapon sound each time the time
 * elapsed since Reset enters a new keyframe. Update advances the time and compares
 * GetKeyframeIndex with the last index fired; Reset clears both so the sequence replays.
 */
using System;
using UnityEngine;
using ServerData;
using Yarx;

public class AnimationFx : MonoBehaviour
{
	private float _time = 0f;
	public float[] Keyframes;
	public ParticleEmitter[] Emitters;
	public ParticleSystem[] Systems;
    public Item SoundItem;

	private int _lastKeyframeIndex = -1;

	void Start() {
		if (Keyframes != null && Keyframes.Length > 0) {
		}
	}

	void Update() {
		if (Keyframes == null || Keyframes.Length == 0) {
			return;
		}
		var current = GetKeyframeIndex (_time);
		if (current != _lastKeyframeIndex) {
			foreach (var e in Emitters) {
				if (e != null) {
					// Emitters whose name starts with fx_shell drop their existing particles
					// before each burst.
					if (e.name.StartsWith("fx_shell")) {
						e.ClearParticles();
						e.Emit();
					}
					else {
						e.Emit ();
					}
				}
			}
			foreach (var e in Systems) {
				e.Play();
			}
		    if (SoundItem != null) {
		        SoundController.I.PlayWeaponSound(gameObject, SoundItem);
		    }
			_lastKeyframeIndex = current;
		}
		_time += Time.deltaTime;
	}

	/// <summary>
	/// Returns the first index whose time is still ahead, or the last index once all are passed.
	/// Example: Keyframes {0.5, 1.2} gives 0 at t=0, 1 at t=0.7 and 1 at t=2, so effects fire at
	/// t=0 and t=0.5 only.
	/// </summary>
	private int GetKeyframeIndex(float time) {
		int keyframe = 0;
		for (int i = 0; i < Keyframes.Length; ++i) {
			keyframe = i;
			if (time < Keyframes [i]) {
				break;
			}
		}
		return keyframe;
	}

	public void Reset() {
		_lastKeyframeIndex = -1;
		_time = 0;
		if (Emitters != null) {
			foreach (var e in Emitters) {
				if (e != null) {
					e.emit = false;
				}
			}
		}
		if (Systems != null) {
			foreach (var s in Systems) {
				if (s != null) {
					s.Stop();
				}
			}
		}
	}
}
