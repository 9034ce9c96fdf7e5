/*
 * Draws one row of a supply list: a grid of selectable resource cells and a button whose label and
 * action depend on whether the supply item is taken, unlocked or locked. Init fills the grid and
 * wires each cell's selection event, and OnItemSelect leaves only the clicked cell selected.
 * OnButtonClick either unlocks the item or starts production with the selected cell's index, found
 * by matching it back against the data list.
 */
using static Assets.Plugins.GameModel.Constants;
using Evolution.GameModel;
using Evolution.Util;
using UnityEngine;
using System;

public class SupplyEntry : MonoBehaviour
{
	internal ModelBuildingSupply.SupplyItem Item { get; private set; }

	public UIGrid ResGrid;

	public Transform Button;

	public UILabel ButtonLabel;

	public UILabel TimeLabel;

	internal void Init(BuildingProvisionController owner, ModelBuildingSupply.SupplyItem item, bool reset = false)
	{
		Item = item;
		BuildingPolygonController.SetPrice(item.Data.ItemsRes.ConvertAll(a => Tuple.Create(a.Item, a.Count)), ResGrid, owner.PVPCellItem);
		for (var i = 0; i < ResGrid.transform.childCount; i++)
		{
			var cell = ResGrid.transform.GetChild(i).GetComponent<PVPCellItemSel>();
			cell.OnSelect += OnItemSelect;
			// Cells start with their selection applied only for an unlocked, untaken item and when
			// reset is false. In every other case they are cleared.
			if (!item.Taken && item.Unlocked && !reset)
			{
				cell.ApplySelection();
			}
			else
			{
				cell.Selected = false;
			}
		}
		if (item.Taken)
		{
			ButtonLabel.text = ModelGame.I.ServerData.GetPhrase("SupplyTaken");
			NguiUtil.SetButtonEnabled(Button, ColorsNames.ButtonGreenText, false);
			TimeLabel.enabled = false;
			SetResAlpha(0.5f);
		}
		else if (item.Unlocked)
		{
			var time = item.GetDeliveryTime();
			// Uses total hours, so a delivery time of 26 h 5 min 3 s is shown as 26:05:03 rather
			// than wrapping at a day.
			TimeLabel.text = Utils.F("{0:D2}:{1:D2}:{2:D2}", (int)time.TotalHours, time.Minutes, time.Seconds);
			TimeLabel.enabled = true;
			ButtonLabel.text = ModelGame.I.ServerData.GetPhrase("SupplyDelivery");
			NguiUtil.SetButtonEnabled(Button, ColorsNames.ButtonGreenText, true);
			SetResAlpha(1f);
		}
		else
		{
			var p = item.GetUnlockPrice();
			// When there is no unlock price, a literal placeholder is shown in place of the icon
			// and amount.
			var priceText = p == null ? "<Price>" : ResourceCounterController.GetItemIcon(p.Item1) + p.Item2;
			ButtonLabel.text = Utils.F(ModelGame.I.ServerData.GetPhrase("SupplyPrice"), priceText);
			NguiUtil.SetButtonEnabled(Button, ColorsNames.ButtonGreenText, true);
			TimeLabel.enabled = false;
			SetResAlpha(1f);
		}
	}

	private void SetResAlpha(float alpha)
	{
		var widgets = ResGrid.GetComponentsInChildren<UIWidget>(true);
		foreach (var w in widgets)
		{
			w.alpha = alpha;
			var label = w.GetComponent<UILabel>();
			// Labels are only recolored when faded. Each label is set to the named white, then the
			// color it had before is restored with the new alpha.
			if (label && alpha < 1f)
			{
				var oldColor = label.color;
				label.SetNamedColor(ColorsNames.White);
				oldColor.a = alpha;
				label.color = oldColor;
			}
		}
	}

	private PVPCellItemSel GetSelItem()
	{
		PVPCellItemSel sel = null;
		for (var i = 0; i < ResGrid.transform.childCount; i++)
		{
			var cell = ResGrid.transform.GetChild(i).GetComponent<PVPCellItemSel>();
			if (!cell.Selected)
			{
				continue;
			}
			sel = cell;
			break;
		}
		return sel;
	}

	/// <summary>
	/// Returns the index in ItemsRes whose item id and count both match the selected cell. For
	/// example, a cell showing id 5 with count 100 that matches entry 2 returns 2. The result is -1
	/// when no cell is selected or nothing matches, and duplicate entries resolve to the first one.
	/// </summary>
	private int GetSelIndex()
	{
		var i = GetSelItem();
		if (i == null)
		{
			return -1;
		}
		for (var j = 0; j < Item.Data.ItemsRes.Count; j++)
		{
			if (Item.Data.ItemsRes[j].Item.Id != i.Item.Id ||
				Item.Data.ItemsRes[j].Count != i.Count)
			{
				continue;
			}
			return j;
		}
		return -1;
	}

	private void OnItemSelect(PVPCellItemSel cell)
	{
		// Selection changes are ignored for taken or locked items, which keeps the initial state
		// from Init.
		if (Item.Taken ||
			!Item.Unlocked)
		{
			return;
		}
		for (var i = 0; i < ResGrid.transform.childCount; i++)
		{
			var c = ResGrid.transform.GetChild(i).GetComponent<PVPCellItemSel>();
			c.Selected = c == cell;
		}
	}

	private void OnButtonClick(GameObject sender)
	{
		if (Item.Taken)
		{
			return;
		}
		if (!Item.Unlocked)
		{
			Item.Unlock(sender.transform);
		}
		else
		{
			var selIndex = GetSelIndex();
			// With no selection, a message box is shown and production is not started.
			if (selIndex != -1)
			{
				Item.Owner.StartProduce(Item, selIndex, sender.transform);
				GUIController.I.Back();
			}
			else
			{
				GUIController.I.ShowMessageBox("SupplyNotChoised", "OK", () => { }, false, gameObject, false);
			}
		}
	}
}
