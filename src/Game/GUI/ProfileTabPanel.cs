/*
 * Keeps exactly one tab button selected and lays the buttons out left to right. A selection comes
 * from the first button at start, a DoGUIProfileSwitch command or a click. Each real change
 * publishes GUIProfileTabSwitch with the old and new tab types. A GUISwitch command triggers a new
 * layout.
 */
using System;
using Evolution.GameModel;
using UnityEngine;
using Yarx;

public class TabPanel : MonoBehaviour
{
    TabButton _selectedButton;
    private CompositeDisposable _subscriptions;
    
	public TabButton[] Buttons;
	public ProfileTabType CurrentTab {
		get {
			// Reports Summary until some button has been selected.
			return _selectedButton == null ? ProfileTabType.Summary : _selectedButton.Type;
		}
	}

    void Start()
    {
        _subscriptions = new CompositeDisposable();
        _subscriptions.Add(CommandsStreams.Main.Subscribe<DoGUIProfileSwitch>(OnDoSwitch));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<GUISwitch>(OnGUISwitch));
        // Start needs Buttons to hold at least one element.
        Select(Buttons[0]);
        RepositionButtons();
    }

    void OnGUISwitch(GUISwitch obj)
    {
        RepositionButtons();
    }

    void RepositionButtons()
	{
		float interval = 15f;
		float pos = 0;
		for (int i = 0; i < Buttons.Length; i++)
		{
			var button = Buttons[i];
			// Each button's x is its center, with a 15-unit gap between buttons. For example,
			// widths 100 and 60 put the first center at 50 and the second at 100 + 15 + 30 = 145.
			pos += button.Width / 2 + ((i > 0) ? interval : 0);
			var _pos = button.transform.localPosition;
			_pos.x = pos;
			button.transform.localPosition = _pos;
			pos += button.Width / 2;
		}
	}

	void OnDestroy()
	{
        _subscriptions.Dispose();
	}

    void OnDoSwitch(DoGUIProfileSwitch doGUIProfileSwitch)
    {
        var type = doGUIProfileSwitch.To;
        var button = Array.Find(Buttons, tb => tb.Type == type);
        if (button != null)
        {
            Select(button);
        }
    }

	void Select(TabButton tbatton)
	{
		// A null button, or the one already selected, is ignored, so no switch event is published
		// for it.
		if (tbatton != null && tbatton != _selectedButton)
		{
			tbatton.IsSelected = true;
			foreach (var button in Buttons)
			{
				if (button != tbatton)
				{
					button.IsSelected = false;
				}
			}
			// The event is sent before _selectedButton changes, so the old selection supplies the
			// "from" type.
			CommandsStreams.Main.OnNext(new GUIProfileTabSwitch(
				_selectedButton == null ? ProfileTabType.Summary : _selectedButton.Type,
				tbatton.Type));
			_selectedButton = tbatton;
		}
	}

	void ClickHandler(GameObject buttonObject)
	{
		TabButton button = buttonObject.GetComponent<TabButton>();
		Select(button);
	}
}
