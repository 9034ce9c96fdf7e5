/*
 * Shows a shop section filter button whose label colour and background sprite switch between an
 * olive and an orange look when its selection state changes. A subscription container is created
 * on each enable and disposed on each disable, so the two always pair up.
 */
using UnityEngine;
using Yarx;
using Assets.Scripts.GUI;


public class ShopFilterButton : MonoBehaviour
{
	private const string frameName = "section_";
	private static readonly string[] Colors = new string[] { "olive", "orange" };
	private static readonly Color olive = new Color32(188, 186, 119, 255);
	private static readonly Color orange = new Color32(224, 96, 0, 255);

	private CompositeDisposable _subscriptions;

	public UISprite Bg;
	public UILabel Label;

	public ShopController.Section ShopSection;

	public bool IsSelected
	{
		get
		{
			return _isSelected;
		}
		set
		{
			// Only a real change repaints. Because the field starts false, the look stays as set
			// elsewhere until the first change.
			if (value != _isSelected)
			{
				_isSelected = value;
				Select(_isSelected);
			}
		}
	}

	private bool _isSelected;

	private void Select(bool selected)
	{
		Label.color = !selected ? olive : orange;
		// Index 0 goes with olive and index 1 with orange, which gives section_olive or
		// section_orange.
		var name = frameName + (!selected ? Colors[0] : Colors[1]);
		Bg.spriteName = name;
	}


	private void Awake()
	{
	}

	private void OnEnable()
	{
		_subscriptions = new CompositeDisposable();
	}

	private void OnDisable()
	{
		_subscriptions.Dispose();
	}

	private void Start()
	{
	}
}
