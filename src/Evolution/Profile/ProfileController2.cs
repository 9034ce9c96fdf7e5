using UnityEngine;
using Yarx.Subjects;
using Item = ServerData.Item;

// The profile screen: its pages (CurrentTab: summary, memo, the equipment slots, the squad) on a horizontal scroll.
public class ProfileController2 : MonoBehaviour
{
	public UIDraggablePanel HorizontalScrollPanel;
	public ProfilePanelsController Panels;

	private static readonly UnityBehavior<ProfileTab> _currentTab = new UnityBehavior<ProfileTab>(ProfileTab.Summary);

	public static ProfileController2 I { get; private set; }

	// The page shown.
	public static UnityBehavior<ProfileTab> CurrentTab { get { return _currentTab; } }

	private void Awake()
	{
		I = this;
	}

	private void OnDestroy()
	{
		if (I == this)
			I = null;
	}

	public static void Show()
	{
		GUIController.I.Push(GUIType.Profile, false);
	}

	// The page where an item is worn: a pistol in the first weapon slot, other weapons in the second.
	public static ProfileTab ItemToProfileTab(Item item)
	{
		switch (item.Type)
		{
			case Item.TypeE.Weapon:
				return item.GetWeaponType() == WeaponE.Pistol ? ProfileTab.Weapon : ProfileTab.Weapon2;
			case Item.TypeE.Armor:
				return ProfileTab.Armor;
			case Item.TypeE.Helm:
				return ProfileTab.Helmet;
			default:
				return ProfileTab.Summary;
		}
	}
}
