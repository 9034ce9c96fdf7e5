/*
 * Keeps the inventory filter buttons in step with InventoryController's message channel. An
 * UpdateTopNews message shows the New marker on each button whose type has a new item in the
 * warehouse bag. A SelectFilterButton message highlights the button for a type chosen elsewhere. A
 * click on an unselected button publishes ChangeInventoryFiltration for its type and then
 * highlights it.
 */
using System;

using Assets.Plugins.Evolution.GUI.Inventory;
using static Assets.Plugins.GameModel.ModelWarehouse;
using ServerData;
using UnityEngine;

public class InventoryFilterController : MonoBehaviour
{
	public InventoryFilterButton[] Buttons;

	private Yarx.CompositeDisposable _subscriptions;

	private int _count = 0;

	private void Start()
	{
		_subscriptions = new Yarx.CompositeDisposable();
		_subscriptions.Add(InventoryController.Chan.Subscribe<InventoryControllerMessage>(OnInventoryControllerMessage));
	}

	private void OnInventoryControllerMessage(InventoryControllerMessage message)
	{
		switch (message.Tag)
		{
			case InventoryControllerMessage.TagE.UpdateTopNews:
				UpdateTopNews();
				break;
			case InventoryControllerMessage.TagE.SelectFilterButton:
				// Фильтровали из вне
				SelectButton(message.ItemType);
				break;
		}
	}

	private void OnDestroy()
	{
		_subscriptions.Dispose();
	}

	private void ClickHandler(UnityEngine.Object go)
	{
		var bname = go.name;
		// Buttons are matched by GameObject name; if several buttons share a name, the first one
		// in the array is used.
		var b = Array.Find(Buttons, (InventoryFilterButton btn) => btn.name == bname);
		if (b != null)
		{
			// Clicking the button that is already selected sends nothing.
			if (b.IsSelected)
				return;
			// Отослать сообщение что был произведён новый фильтр
			InventoryController.Chan.OnNext(new InventoryControllerMessage(InventoryControllerMessage.TagE.ChangeInventoryFiltration, b.ItemType));

			// Выбрали фильтр
			SelectButton(b.ItemType);
		}
	}

	private void SelectedByTabButton()
	{
        // _count increases on every call, so only the first call can select the first button, and
        // only while ShowItemChan holds no current value.
        if (_count++ == 0 && InventoryController.ShowItemChan.CurrentValue == null)
		{
			ClickHandler(Buttons[0]);
		}
	}

	public void SelectButton(Item.TypeE itemType)
	{
		// Every button whose type equals itemType is selected and all others are deselected; a
		// type with no button leaves none selected.
		foreach (var b in Buttons)
		{
			// Ищем кнопку по переданному типу
			if (b.ItemType.Equals(itemType))
				b.IsSelected = true;
			else
				b.IsSelected = false;
		}
	}

	private void UpdateTopNews()
	{
		// All markers are cleared first, so a type whose items are no longer new loses its marker.
		foreach (var b in Buttons)
		{
			b.New.enabled = false;
		}

		foreach (var item in ModelGame.I.Warehouse.Bag)
		{
			if (item.IsNew)
			{
				var type = item.Item.Type;
				var b = Array.Find(Buttons, (InventoryFilterButton btn) => btn.ItemType == type);
				if(b != null)
				{
					b.New.enabled = true;
				}
			}
		}
	}
}
