using System.Collections.Generic;
using UnityEngine;

// Set on an effect prefab: the emitters that emit once (a burst) rather than continuously, and the time the
// effect lasts at least.
public class FxInstParams : MonoBehaviour
{
	public List<ParticleEmitter> OneShotEmitters = new List<ParticleEmitter>();
	public float LifeTime;
}
