/*
 * Shows a selectable friend row with a check mark in the send-gift list. A click publishes a
 * checked or unchecked embassy event on the main command stream rather than toggling locally. The
 * flag and check mark change only through SetChecker, and every enable resets both to unchecked.
 */
using Evolution;
using Evolution.GameModel;
using Evolution.Protocols.Locations;
using Evolution.Util;
using UnityEngine;
using Random = UnityEngine.Random;
public class EmbassyFriendSendGift : MonoBehaviour
{
    public FacebookIconLoader Icon;
    public UISprite IconFrame;
    public UILabel TitleLabel;
    public Texture2D EmptyPhoto;
    public GameObject Checker;
    public GameObject Active;

    private bool _isChecked;
    public BuildingEmbassyController Owner { get; private set; }
    internal ModelBuildingEmbassy.Friend Friend { get; private set; }

    public bool IsChecked
    {
        get
        {
            return _isChecked;
        }
    }
    private void OnEnable()
    {
        // Each enable clears the selection and shows the active part again.
        _isChecked = false;
        Checker.SetActive(false);
        SetActive(true);
    }
    internal void Init(BuildingEmbassyController owner, ModelBuildingEmbassy.Friend friend)
    {
        Owner = owner;
        Friend = friend;
        Invalidate();
        Icon.Init(friend);
    }

    public void Invalidate()
    {
        string nameText = Friend.Name;
        TitleLabel.text = Utils.TruncName(nameText, 17, "...");
    }

    public void OnCheckClick()
    {
        // The as-cast gives null if the lookup returns another type, and the event is sent either
        // way.
        var building = ModelGame.I.GetBuilding(BuildingType.Embassy, false) as ModelBuildingEmbassy;
        if (_isChecked)
        {
            CommandsStreams.Main.OnNext(new EmbassyEvent(building, EmbassyEvent.EventTypeE.UncheckedFriend, null, Friend));
        }
        else
        {
            CommandsStreams.Main.OnNext(new EmbassyEvent(building, EmbassyEvent.EventTypeE.CheckedFriend, null, Friend));
        }
    }
    public void SetDraggablePanel(UIDraggablePanel panel)
    {
        // Lets drags on the row scroll the given panel. Active must carry a UIDragPanelContents
        // component.
        Active.GetComponent<UIDragPanelContents>().draggablePanel = panel;
    }
    public void SetActive(bool value)
    {
        Active.SetActive(value);
    }

    public void SetChecker(bool value)
    {
        _isChecked = value;
        Checker.SetActive(value);
    }
}
