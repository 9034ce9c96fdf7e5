/*
 * Shows the PvP bonus resources as a row of cells: grid children are reused by index, missing ones
 * are made from the ResItem template, extras are destroyed, and the row is then centred.
 */
using UnityEngine;
using Evolution.Client;
using ColorsNames = Assets.Plugins.GameModel.Constants.ColorsNames;

public class PVPBonusEntry : MonoBehaviour
{
    public PVPCellItem ResItem;
    public UIGrid ResGrid;

    public void Init(ModelPVP pvp)
    {
        for (var i = 0; i < pvp.PVPBonus.Length; i++)
        {
            var item = i >= ResGrid.transform.childCount ? null : ResGrid.transform.GetChild(i).GetComponent<PVPCellItem>();
            if (item == null)
                item = Utils.MakeGameObj(ResItem.gameObject, ResGrid.transform, string.Empty).GetComponent<PVPCellItem>();
            item.SetResItem(pvp.PVPBonus[i].Item, pvp.PVPBonus[i].Count, ColorsNames.Snow);
        }

        if (ResGrid.transform.childCount > pvp.PVPBonus.Length)
            for (var i = pvp.PVPBonus.Length; i < ResGrid.transform.childCount; i++)
            {
                Destroy(ResGrid.transform.GetChild(i).gameObject);
            }

        // Puts the row's middle on the parent's origin; for example, 4 cells of width 80 give x =
        // -160 + 40 = -120.
        var gridPos = ResGrid.transform.localPosition; gridPos.x = -(ResGrid.cellWidth*pvp.PVPBonus.Length)/2 + ResGrid.cellWidth/2; ResGrid.transform.localPosition = gridPos;
        ResGrid.Reposition();
    }
}
