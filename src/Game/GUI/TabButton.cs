/*
 * A profile tab button that swaps its sprite and label colour when selected and shows or hides its
 * content panel. A hidden panel is moved far off to the side instead of being deactivated. The
 * button width is sized to fit the label.
 */
using UnityEngine;
using System;
using Yarx;

public class TabButton : MonoBehaviour
{
	bool _isSelected;
	Vector3 _tabStartPos;
	BoxCollider _collider;

	public UISprite Bg;
    public PhraseLabel Label;
    public GameObject Tab;
    public ProfileTabType Type;
    public Color ActiveColor;
    public Color InactiveColor;

	public float Width { get; private set; }

	/// <summary>
	/// установить чувство выбора этой вкладки
	/// в зависимости от того какая вкладка выбрана - меняется цвет
	/// кнопки и панели с информацией под кнопками
	/// </summary>
	public bool IsSelected {
		// When selected, the tab is moved back to its stored position and SelectedByTabButton is
		// broadcast to its children, with no receiver required. When deselected, it is moved to x
		// 10000.
		get {
			return _isSelected;
		}
		set {
			_isSelected = value;
			if (_isSelected)
			{
				Bg.spriteName = "tab_active";
				Label.color = ActiveColor;
			}
			else
			{
				Bg.spriteName = "tab_inactive";
				Label.color = InactiveColor;
			}
            if (Tab != null)
            {
                if (_isSelected)
                {
                    Tab.transform.localPosition = _tabStartPos;
                    Tab.transform.BroadcastMessage("SelectedByTabButton", SendMessageOptions.DontRequireReceiver);
                }
				else
				{
                    Tab.transform.localPosition = new Vector3(10000, 0, 0);
				}
            }
		}
	}

    void Start()
	{
		// Fetched before UpdateWidth, which resizes this collider.
		_collider = this.GetComponent<BoxCollider>();

		UpdateWidth();
	}

	void UpdateWidth()
	{
		// Width is the label width times its scale plus 15 on each side, with a minimum of 200: a
		// 100-wide label gives 200, a 250-wide label gives 280.
		float width = this.Label.relativeSize.x * this.Label.transform.localScale.x;
		float minWidth = 200f;
		float addon = 15;
		Vector3 scale = this.Bg.transform.localScale;
		scale.x = Mathf.Max(width + addon*2, minWidth);
		this.Bg.transform.localScale = scale;
		this.Width = scale.x;

		Vector3 sz = _collider.size;
		sz.x = this.Width;
		_collider.size = sz;
	}

    void OnEnable()
    {
        if ( Tab != null )
		{
            // The parked off-screen position is never recorded as home, so re-enabling a hidden
            // tab keeps its real start position.
            if (Tab.transform.localPosition != new Vector3(10000, 0, 0))
                _tabStartPos = Tab.transform.localPosition;
            Tab.SetActive(true);
        }
    }
}
