/*
 * Fills one grid cell for a unit: the count label, the preview icon, a shield badge and zero to
 * three blood-drop markers. Cells are reused, so Init first switches every badge off and then
 * turns on only what this unit needs.
 */
using ServerData;
using UnityEngine;

public class UnitCellController : MonoBehaviour
{
    public UILabel CountLabel;
    public UISprite Photo;
    public UISprite Frame;
    public UISprite Shild;
    public UISprite Blood1;
    public UISprite Blood2;
    public UISprite Blood3;

    public void Init(Unit unit, int count)
    {
        CountLabel.text = count.ToString();
        Utils.SetSprite(Photo, unit.Preview.GetIconNameFromGarbage());

        // Without this reset, a reused cell would keep badges from the unit it showed before.
        Shild.enabled = false;
        Blood1.enabled = false;
        Blood2.enabled = false;
        Blood3.enabled = false;

        // Immortal is checked before Armored, so a unit that is both shows only the immortal icon.
        if (unit.Immortal)
        {
            Utils.SetSprite(Shild, "immortal_icon_ok");
            Shild.enabled = true;
        }
        else if (unit.Armored)
        {
            Utils.SetSprite(Shild, "target_squad_shield");
            Shild.enabled = true;
        }

        // Any value other than 1, 2 or 3 (for example 0) leaves all drops hidden.
        switch (unit.ShowBloodDropsCount)
        {
            case 1:
                Blood1.enabled = true;
                break;
            case 2:
                Blood1.enabled = true;
                Blood2.enabled = true;
                break;
            case 3:
                Blood1.enabled = true;
                Blood2.enabled = true;
                Blood3.enabled = true;
                break;
        }

        var size = (Vector2) Frame.transform.localScale;
        // The frame's scale is used as its size, and the photo is stretched 20 smaller on each
        // axis. For example, a 100x100 frame gives an 80x80 photo.
        Utils.StretchSprite(Photo, size - new Vector2(20, 20), false);
    }
}
