/*
 * Places a shield object on a unit and drives its PlayMaker open and close animations. With a
 * bone, Close parents the shield to the bone, and LateUpdate snaps it to the bone's origin. Open
 * moves it to the unit root, where LateUpdate leaves it. Without a bone, LateUpdate sets it beside
 * the unit root each frame, facing away along x by arena side.
 */
using UnityEngine;

public class Shield : MonoBehaviour
{
   private float _transitionDuration = 0.3f; //Фиксированная длина перехода взад вперёд в секундах.

   public GameObject DamageEffect;
   public GameObject DamageHitEffect;

   private Transform _bone;
   public string BoneName;
   private UnitController _unit;
   public Vector3 Offset;
   private float _transitionTimer;

   internal void Init(UnitController unit)
   {
      if (!string.IsNullOrEmpty(BoneName))
      {
         // The bone is looked up under the shield's current parent before the next lines move it,
         // so the shield must start inside a hierarchy that contains the bone.
         _bone = Utils.FindChildByName(transform.parent, BoneName);
      }
      _unit = unit;
      transform.parent = _unit.transform;
      Close();
   }

   /// <summary>
   /// Clearing _unit makes LateUpdate return early until Init is called again.
   /// </summary>
   internal void Reset()
   {
      _bone = null;
      _unit = null;
   }

   internal void Open()
   {
      var fsm = GetComponent<PlayMakerFSM>().Fsm;
      fsm.Event("AnimateOpen");

      if (_bone != null)
      {
         // В случае перехода в состояние open, т.е. к новозникшим снарядам нужно слинковать их с корнем юнита.
         transform.parent = _unit.transform;  

         _transitionTimer = 0f;
      }
   }

   internal void Close()
   {
      var fsm = GetComponent<PlayMakerFSM>().Fsm;  
      fsm.Event("AnimateClose");

      if (_bone != null)
      {
         transform.parent = _bone;

         _transitionTimer = 0f;
      }
   }


   private void LateUpdate()
   {
      if (_unit == null) return;

      if (_bone == null)
      {
         // Left-side units get the shield 0.6 units toward +x, facing yaw 90. Right-side units get
         // −x, facing yaw 270. Any other side leaves the transform untouched.
         switch (_unit.Owner.ArenaSide)
         {
            case ArenaSideE.Left:
               transform.position = transform.parent.position + new Vector3(0.6f, 0f, 0f) + Offset;
               transform.rotation = Quaternion.Euler(0f, 90f, 0f);
               break;
            case ArenaSideE.Right:
               transform.position = transform.parent.position + new Vector3(-0.6f, 0f, 0f) + Offset;
               transform.rotation = Quaternion.Euler(0f, 270f, 0f);
               break;
         }
      }
      else
      {
         // While opened it is parented to the unit root, not the bone, so it is left where it is.
         if (transform.parent != _bone) return;
         var localPos = new Vector3();
         var localRot = Quaternion.identity;

         transform.localPosition = localPos;
         transform.localRotation = localRot;
      }
   }
}
