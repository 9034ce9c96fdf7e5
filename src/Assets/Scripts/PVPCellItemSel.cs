/*
 * A selectable resource cell: a click raises OnSelect for a listener to handle, and setting
 * Selected swaps the frame and label color at once.
 */
using System;
using UnityEngine;

public class PVPCellItemSel : PVPCellItem
{
    bool _selected;

    public event Action<PVPCellItemSel> OnSelect;
    public void OnItemClick(GameObject sender)
    {
        if (OnSelect != null)
            OnSelect(this);
    }

    public void ApplySelection()
    {
        Frame.spriteName = !_selected ? "gradient_bg_small" : "cell_orange";
        Label.SetNamedColor(_selected ? Assets.Plugins.GameModel.Constants.ColorsNames.TextBlue : Assets.Plugins.GameModel.Constants.ColorsNames.TextGrayLight);
        Label.RefreshColor();
    }

    /// <summary>
    /// The setter reapplies the visuals every time, even when the value is unchanged.
    /// </summary>
    public bool Selected
    {
        get { return _selected; }
        set { _selected = value; ApplySelection(); }
    }
}
