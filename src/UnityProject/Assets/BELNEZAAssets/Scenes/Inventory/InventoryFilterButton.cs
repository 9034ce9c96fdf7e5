/*
 * Shows a filter button's selected state by swapping sprite names. The background becomes
 * "filter_button_" plus a color, and the icon becomes a type stem plus the same color: olive when
 * unselected, orange when selected. For example, a selected Weapon button gets "weapon_orange".
 */
using UnityEngine;

public class InventoryFilterButton : MonoBehaviour
{
	private const string frameName = "filter_button_";
	private static readonly string[] Colors = new[] { "olive", "orange" };

	private static readonly string[] Stems = new[] {
		"vest_",
		"helmet_",
		"weapon_",
		"equipment_",
		"ammo_"
	};

	public UISprite Bg;
	public UISprite Ico;
	public ServerData.Item.TypeE ItemType;
	public UISprite New;

	private bool _isSelected;
	private Vector3 _tabStartPos;

  public bool IsSelected
  {
    get
    {
      return _isSelected;
    }
    set
    {
      // Select runs only on a real change. Select sets IsSelected again, but _isSelected already
      // holds that value, so the nested call stops here and does not recurse.
      if (value != _isSelected)
      {
        _isSelected = value;
        Select(_isSelected);
      }
    }
  }

	private string GetStem(ServerData.Item.TypeE type)
	{
		switch (type)
		{
			case ServerData.Item.TypeE.Weapon: return Stems[2];
			case ServerData.Item.TypeE.Armor: return Stems[0];
			case ServerData.Item.TypeE.Helm: return Stems[1];
			case ServerData.Item.TypeE.Ammo: return Stems[4];
			case ServerData.Item.TypeE.Equipment: return Stems[3];
		}

		// Types without a listed stem fall back to the vest stem.
		return Stems[0];
	}

	private void Select(bool select)
	{
		// Смена состояния
		IsSelected = select;
		// Задаем фрейм
		string color = !select ? Colors[0] : Colors[1];
		Bg.spriteName = frameName + color;

		// Задаем иконку
		Ico.spriteName = GetStem(ItemType) + color;
	}
}
