/*
 * Configures and handles a shared info dialog whose layout comes from the static ShowAs, which is
 * set before the dialog opens. On each switch to SearchBuildingInfo, Init shows either the buy and
 * cancel buttons or only the close button, fills the text from server phrases and colours the buy
 * button. The buy click acts by mode. A search or build squad purchase goes back only when it
 * reports success. A boss attack goes back and then invokes the static OnOkClick. The two max-info
 * modes have no buy action.
 */
using UnityEngine;
using System;
using Assets.Plugins.Evolution.GUI.Location;
using Assets.Plugins.Evolution.Util;
using Evolution.Util;
using Yarx;

public class LocationSearchBuildInfoController : MonoBehaviour
{
	public delegate void OnOkClickDelegate ();

	public enum ShowType
	{
		SearchBuyInfo = 0,
		SearchMaxInfo = 1,
		BuildingBuyInfo = 2,
		BuildingMaxInfo = 3,
        AttackBoss = 4,
	}


	#region Inspector

	public UILabel InfoLabel;

	public UIButton BuyButton;
	public UIButton CancelButton;
	public UIButton CloseButton;
	public UISprite BuyButtonBackground;
	public UILabel BuyButtonLabel;

	#endregion

	#region Static

	/// <summary>
	/// Static, so whoever opens the dialog sets it first; Init and OnBuyButtonClick both read it.
	/// </summary>
	public static ShowType ShowAs;
    /// <summary>
    /// Called only in AttackBoss mode, after going back, and is not cleared after use.
    /// </summary>
    public static OnOkClickDelegate OnOkClick;

	#endregion

    private CompositeDisposable _subscription;

	#region EntryPoints

	void CloseButtonClick ()
	{
		GUIController.I.Back();
	}

	#endregion

	#region Functions

    private void OnEnable()
    {
        _subscription = new CompositeDisposable
        {
            CommandsStreams.Main.Subscribe<GUISwitch>(OnGUISwitch)
        };
    }

    private void OnGUISwitch(GUISwitch msg)
    {
        // Other screen switches are ignored, so Init runs only when this dialog is the next
        // screen.
        if (msg.Next == GUIType.SearchBuildingInfo)
        {
            Init();
        }
    }

    private void OnDisable()
    {
        Utils.DisposeAndSetNull(ref _subscription);
    }

	private void Init()
	{
		// Stays empty in SearchBuyInfo, so that label reads the Buy phrase followed by a space.
		var costStr = string.Empty;
		switch (ShowAs) {
            case ShowType.SearchBuyInfo:
                NguiUtil.ShowWidgetsRecursively (BuyButton.gameObject, true);
                NguiUtil.ShowWidgetsRecursively (CancelButton.gameObject, true);
                NguiUtil.ShowWidgetsRecursively (CloseButton.gameObject, false);
                InfoLabel.text = ModelGame.I.ServerData.GetPhrase ("SearchBuySquad");
                BuyButtonLabel.text = ModelGame.I.ServerData.GetPhrase ("Buy") + " " + costStr;
                BuyButtonLabel.color = new Color32 (156, 192, 37, 255);
                Utils.SetSprite (BuyButtonBackground, "button_green");
                break;
            case ShowType.SearchMaxInfo:
                NguiUtil.ShowWidgetsRecursively (BuyButton.gameObject, false);
                NguiUtil.ShowWidgetsRecursively (CancelButton.gameObject, false);
                NguiUtil.ShowWidgetsRecursively (CloseButton.gameObject, true);
                InfoLabel.text = ModelGame.I.ServerData.GetPhrase ("SearchMaxSquad");
                break;
            case ShowType.BuildingBuyInfo:
                NguiUtil.ShowWidgetsRecursively (BuyButton.gameObject, true);
                NguiUtil.ShowWidgetsRecursively (CancelButton.gameObject, true);
                NguiUtil.ShowWidgetsRecursively (CloseButton.gameObject, false);

                // Appends an item icon string and count for each price entry; two entries give
                // icon1, count1, icon2, count2 with no separators.
                foreach(var price in ModelGame.I.ServerData.Settings.SecondBuildGroupPrice)
                    costStr += ResourceCounterController.GetItemIcon(price.Item) + price.Count;

                BuyButtonLabel.text = ModelGame.I.ServerData.GetPhrase ("Buy") + " " + costStr;
                InfoLabel.text = ModelGame.I.ServerData.GetPhrase ("BuildingBuySquad");
                BuyButtonLabel.color = new Color32 (156, 192, 37, 255);
                Utils.SetSprite (BuyButtonBackground, "button_green");
                break;
            case ShowType.BuildingMaxInfo:
                NguiUtil.ShowWidgetsRecursively (BuyButton.gameObject, false);
                NguiUtil.ShowWidgetsRecursively (CancelButton.gameObject, false);
                NguiUtil.ShowWidgetsRecursively (CloseButton.gameObject, true);
                InfoLabel.text = ModelGame.I.ServerData.GetPhrase ("BuildingMaxSquad");
                break;
            case ShowType.AttackBoss:
                NguiUtil.ShowWidgetsRecursively (BuyButton.gameObject, true);
                NguiUtil.ShowWidgetsRecursively (CancelButton.gameObject, true);
                NguiUtil.ShowWidgetsRecursively (CloseButton.gameObject, false);
                InfoLabel.text = ModelGame.I.ServerData.GetPhrase ("AttackBossWarning");
                BuyButtonLabel.text = ModelGame.I.ServerData.GetPhrase ("Attack");
                // Orange text and background mark the attack choice, against green for purchases.
                BuyButtonLabel.color = new Color32 (230, 109, 12, 255);
                Utils.SetSprite (BuyButtonBackground, "button_orange");
                break;
		}
	}

	void OnBuyButtonClick ()
	{
		switch (ShowAs) {
		case ShowType.SearchBuyInfo:
			var status = ModelGame.I.SearchQuads.BuySearchSquad();
			if (status) { 
				GUIController.I.Back ();
			}
			break;
		case ShowType.BuildingBuyInfo:
			status = ModelGame.I.BuyBuildSquad();
			if (status) { 
				GUIController.I.Back ();
			}
			break;
        case ShowType.AttackBoss:
            // The dialog goes back before the callback runs, whatever the callback then does.
            GUIController.I.Back();
            if (OnOkClick != null)
            {
                OnOkClick.Invoke();
            }

            break;
		}
	}

	#endregion
}
