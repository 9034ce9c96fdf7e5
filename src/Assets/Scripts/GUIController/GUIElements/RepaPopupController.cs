/*
 * Popup for a countable item gain: the increment phrase is keyed by "CountableInc" followed by the
 * item type, and the total shows the current count.
 */
using UnityEngine;
using Evolution.GameModel;

public class RepaPopupController : BasePopupController
{
	public UILabel NumLabel;
	public UILabel TotalLabel;
	public void Init(Assets.Plugins.GameModel.ModelWarehouse.CountableItem item, int incValue, Vector3 startPoint, bool preferCorner = false)
	{
        Init(startPoint, preferCorner);

        NumLabel.text = Utils.F(ModelGame.I.ServerData.GetPhrase("CountableInc" + item.Item.Type), incValue);
        TotalLabel.text = Utils.F(ModelGame.I.ServerData.GetPhrase("CountableTotal"), item.Count.CurrentValue);

    }
}
