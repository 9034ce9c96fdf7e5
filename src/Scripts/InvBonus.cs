/*
 * Shows a buff slot in the player inventory tab. Init sets the icon, timer and a grey icon variant
 * for a buff, or a sepia equipment placeholder with the top child hidden when buff is null. Every
 * frame Update greys the icon, shows the plus sign and uses the orange frame while the buff is not
 * activated. A click opens the buff popup, or an info box for the empty slot.
 */
using UnityEngine;

public class InvBonus : MonoBehaviour
{
    private static readonly Vector2 MAX_ICON_SIZE = new Vector2(110f, 80f);
    private InvPlayerTab _owner;
    private string _normIcon;
    private string _grayIcon;

    public ServerData.StoreGood Buff { get; private set; }
    public UISprite Frame;
    public UISprite Icon;
    public UISprite Plus;
    public TimerController Timer;
    public ProfileDraggableContents Contents;
    public Transform TopChild;

    public void Init(InvPlayerTab owner, ServerData.StoreGood buff)
    {
        _owner = owner;
        Buff = buff;
        Contents.SetPanels(owner.Owner.Panels.PanelHorizontalScroll, owner.VerticalPanel);

        if (buff != null)
        {
            _normIcon = buff.Item.Picture.GetIconNameFromGarbage();
            Utils.SetSprite(Icon, _normIcon);
            // Falls back to the normal icon when the atlas has no "_sepia" sprite, so the grey
            // state only ever names a sprite that exists.
            _grayIcon = Icon.atlas.GetSprite(_normIcon + "_sepia") == null ? _normIcon : _normIcon + "_sepia";
            Timer.Timer = buff.Timer;
            // The timer is given the buff's own timer and its full period in seconds.
            Timer.PeriodInSec = buff.GetTimeInSec();
            TopChild.gameObject.SetActive(true);
        }
        else
        {
            var i = ModelGame.I.ServerData.GetItemByType(ServerData.Item.TypeE.Equipment);
            Utils.SetSprite(Icon, i.Picture.GetIconNameFromGarbage() + "_sepia");
            TopChild.gameObject.SetActive(false);
        }

        var sz = Utils.SqueezeIntoFrame(Icon.transform.localScale, MAX_ICON_SIZE);
        Icon.transform.localScale = sz;
    }

    private void Update()
    {
        // For an empty slot notActive stays false, so its frame is olive.
        var notActive = false;
        if (Buff != null)
        {
            notActive = !ModelGame.I.Baffs.IsActivated(Buff);
            // Whenever a buff is set, the timer object is hidden again every frame, whatever Init
            // did.
            Timer.gameObject.SetActive(false);
            Plus.enabled = notActive;

            if (_normIcon != null) Icon.spriteName = notActive ? _grayIcon : _normIcon; 
        }
        Frame.spriteName = notActive ? "frame_orange_130x104" : "frame_olive_130x104";
    }

    private void OnIconClick(GameObject sender)
    {
        if (Buff != null)
        {
            GUIController.I.ShowBaffItemPopup(Buff, GUIController.CalculateScreenPoint(_owner.Owner.Panels.ClippingCamera, sender));
        }
        else
        {
            GUIController.I.ShowMessageBoxText(ModelGame.I.ServerData.GetPhrase("InvBonusInfo"),
                ModelGame.I.ServerData.GetPhrase("Ok"), () => { },
                false, GUIController.CalculateScreenPoint(_owner.Owner.Panels.ClippingCamera, sender));
        }
    }
}
