/*
 * On entry, stores the world position of the "wpn_fire" child of the left side's player unit. If
 * there is no player unit or no such child, StoreResult keeps its previous value.
 */
using System.Linq;
using HutongGames.PlayMaker;
using Evolution.GameModel;
using UnityEngine;

[ActionCategory("Evo/Battle")]
public class ControllerActionGetWeaponFirePos : FsmStateAction
{
    [RequiredField]
    [UIHint(UIHint.Variable)]
    public FsmVector3 StoreResult;

    public override void OnEnter()
    {
        base.OnEnter();

        var unit = BattleController.I.Players[ArenaSideE.Left].Units.FirstOrDefault(u => u.Role == ModelUnit.RoleE.Player);

        if (unit != null)
        {
            var firePos = Utils.FindChildByName(unit.transform, "wpn_fire", false);

            if (firePos != null)
            {
                StoreResult.Value = firePos.position;

                // Heights below 1.5 are lifted to 1.5: a fire point at y 0.8 is stored at 1.5,
                // while one at 2.0 is kept as is.
                const float halfArenaHeight = 1.5f;

                if (StoreResult.Value.y < halfArenaHeight)
                {
                    // Vector3 is a struct, so y is changed on a copy and the copy is written back.
                    var firePos2 = StoreResult.Value;
                    firePos2.y = halfArenaHeight;
                    StoreResult.Value = firePos2;
                }
            }
        }
    }
}
