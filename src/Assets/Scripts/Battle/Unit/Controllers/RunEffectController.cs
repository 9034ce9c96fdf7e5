/*
 * Switches particle emission on or off across the effect's emitters.
 */
using UnityEngine;

public class RunEffectController : MonoBehaviour {
   public GameObject Effect;

   public void Enable(bool enable) {
      // Passing true includes emitters on inactive children too.
      var emitters = Effect.GetComponentsInChildren<ParticleEmitter>(true);
      foreach (var em in emitters) {
         em.emit = enable;
      }
   }

}
