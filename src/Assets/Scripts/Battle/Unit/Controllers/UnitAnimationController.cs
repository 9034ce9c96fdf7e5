/*
 * Plays named clips on the additive layer, blended over the unit's other animations, and fades
 * them out by weight. Play calls blend a clip up to full weight and record it in _anims. Loop
 * entries have no fade-out time and stay until FadeOutAnimation. Once entries fade near the clip's
 * end. Update walks the entries backward, lowering the weights and stopping and removing each one
 * that reaches zero.
 */
using System.Collections.Generic;
using UnityEngine;

public class UnitAnimationController : MonoBehaviour
{
   private class UnitAnimationState
   {
      public AnimationState Anim;
      /// <summary>
      /// Null means a loop that Update never fades. FadeOutTimer is set only by FadeOutAnimation;
      /// once set, Update fades from that request instead of near the clip's end.
      /// </summary>
      public float? FadeOutTime;
      public float? FadeOutTimer;
   }

   private readonly List<UnitAnimationState> _anims = new List<UnitAnimationState>();

   public void PlayMixedAnimationLoop(string animName, Transform mixingTransform, float fadeInTime)
   {
      PlayMixedAnimation(animName, mixingTransform, fadeInTime, null);
   }

   public void FadeOutAnimation(string animName, float fadeOutTime)
   {
      // Only the first entry with the name is handled, and a name that is not tracked is ignored.
      // A zero or negative time stops the clip at once.
      for (var i = 0; i < _anims.Count; i++)
      {
         var unitAnimationState = _anims[i];
         if (unitAnimationState.Anim.name == animName)
         {
            if (fadeOutTime > 0)
            {
               unitAnimationState.FadeOutTime = fadeOutTime;
               unitAnimationState.FadeOutTimer = fadeOutTime;
            }
            else
            {
               animation.Stop(unitAnimationState.Anim.name);
               _anims.RemoveAt(i);
            }
            break;
         }
      }
   }

   public void PlayMixedAnimationOnce(string animName, Transform mixingTransform, float fadeInTime, float fadeOutTime)
   {
      PlayMixedAnimation(animName, mixingTransform, fadeInTime, fadeOutTime);
   }

   private void PlayMixedAnimation(string animName, Transform mixingTransform, float fadeInTime, float? fadeOutTime)
   {
      var anim = animation[animName];
      if (anim != null)
      {
         if (fadeOutTime != null)
         {
            // A once clip that is already playing is stopped so that it restarts; a loop keeps
            // running.
            if (animation.IsPlaying(animName))
            {
               animation.Stop(animName);
            }
         }

         anim.layer = (int) UnitAnimationLayerE.AdditiveAnimationLayer;
         // Starting at zero weight lets Blend ramp it to 1 over fadeInTime.
         anim.weight = 0f;

         if (mixingTransform != null)
         {
            anim.AddMixingTransform(mixingTransform, true);
         }

         animation.Blend(animName, 1f, fadeInTime); // animation is played only if its weight is larger than 0

         var animExists = false;
         // Requesting a tracked clip again updates its entry: any pending fade is cancelled, and
         // the entry takes on the new loop or once mode.
         for (var i = 0; i < _anims.Count; i++)
         {
            if (_anims[i].Anim == anim)
            {
               _anims[i].FadeOutTime = fadeOutTime;
               _anims[i].FadeOutTimer = null;
               animExists = true;
            }
         }
         if (!animExists)
         {
            _anims.Add(new UnitAnimationState { Anim = anim, FadeOutTime = fadeOutTime });
         }
      }
      else
      {
         Utils.Log(Utils.F("{0} ERROR: Can't find animation - {1}", name, animName));
      }
   }

   private void Update()
   {
      for (var i = _anims.Count - 1; i >= 0; i--)
      {
         var anim = _anims[i];
         if (anim.FadeOutTime != null)
         {
            if (anim.FadeOutTimer != null)
            {
               // Linear fade from the request: with a fade time of 0.5, after 0.2 s the timer is
               // 0.3 and the weight is 0.6.
               anim.FadeOutTimer -= Time.deltaTime;
               anim.Anim.weight = anim.FadeOutTimer.Value / anim.FadeOutTime.Value;
            }
            else
            {
               // The fade ends at the clip's end. For a 2 s clip with a fade of 0.5, the fade
               // starts at 1.5 s, and at 1.75 s the weight is 0.5. If the fade is longer than the
               // clip, it starts at 0.
               var animFadeOutStart = anim.Anim.length - anim.FadeOutTime.Value;
               if (animFadeOutStart < 0)
               {
                  animFadeOutStart = 0;
               }
               if (anim.Anim.time >= animFadeOutStart)
               {
                  anim.Anim.weight = 1 - (anim.Anim.time - animFadeOutStart) / anim.FadeOutTime.Value;
               }
            }
            // Walking backward keeps the remaining indices valid after RemoveAt.
            if (anim.Anim.weight <= 0)
            {
               animation.Stop(anim.Anim.name);
               _anims.RemoveAt(i);
            }
         }
      }
   }
}
