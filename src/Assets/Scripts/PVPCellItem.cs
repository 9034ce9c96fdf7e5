/*
 * A resource cell that records the item and count it shows and writes the item's icon text,
 * followed by the count or a custom text, into its label in a given color.
 */
using Evolution.Client;
using UnityEngine;

using Evolution.GameModel.Technologies;

public class PVPCellItem : MonoBehaviour
{
    public UILabel Label;
    public UISprite Frame;

    public ServerData.Item Item { get; private set; }
    public int Count { get; private set; }

    public void SetText(string value)
    {
        Label.text = value;
        // Resizes the label to fit the new text after each change.
        Label.MakePixelPerfect();
    }

    public void SetText(string value, Assets.Plugins.GameModel.Constants.ColorsNames color)
    {
        var txt = value;
        Label.color = Assets.Plugins.GameModel.Constants.GetColor(color);
        SetText(txt);
    }

    public void SetResItem(ServerData.Item item, int count, Assets.Plugins.GameModel.Constants.ColorsNames color, string customCountText = null)
    {
        Item = item;
        Count = count;
        var sprite = ResourceCounterController.GetItemIcon(item);
        
        Label.color = Assets.Plugins.GameModel.Constants.GetColor(color);
        // The orange button text color selects the orange frame; any other color gets the default
        // gradient frame.
        Frame.spriteName = color != Assets.Plugins.GameModel.Constants.ColorsNames.ButtonOrangeText ? "gradient_bg_small" : "cell_orange";
        SetText(sprite + (customCountText == null ? count.ToString() : customCountText));
    }

    /// <summary>
    /// Green for positive and red otherwise, always with the plain count.
    /// </summary>
    public void SetResItem(ServerData.Item item, int count, bool positive)
    {
        SetResItem(item, count, positive ? Assets.Plugins.GameModel.Constants.ColorsNames.GreenNormal : Assets.Plugins.GameModel.Constants.ColorsNames.RedNormal, null);
    }
}
