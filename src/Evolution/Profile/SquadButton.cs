/*
 * Defines the squad member status values and a squad list button whose property setters update its
 * sprites immediately. Clicks are forwarded through SendMessage to ClickHandler on ClickReceiver,
 * passing the button's own GameObject. Selecting a button whose status is New resets the unit's
 * SquadStatus to None, and that unit status is the value the profile's squad badge checks.
 */
using Evolution;
using Evolution.GameModel;
using ServerData;
using UnityEngine;

public enum SquadMemberStatus
{
    None = 0,           //nothing
    InSquad = 1,        //In squad 
    New = 2,            // new member, first glance, reset when you select hero
}

public class SquadButton : MonoBehaviour
{
    public Transform ClickReceiver;
    public UISprite Frame;
    public UISprite UnitIcon;
    public UISprite RankIcon;
    public UISprite StatusIcon;
    /// <summary>
    /// Assigning null stores the null but leaves the previous icon sprite in place.
    /// </summary>
    internal Evolution.GameModel.ModelUnit Unit
    {
        get { return _unit; }
        set
        {
            _unit = value;
            if (_unit != null)
            {
                UnitIcon.spriteName = _unit.Picture;
                UnitIcon.MakePixelPerfect();
            }
        }
    }

    private SquadMemberStatus _status;
    public SquadMemberStatus Status
    {
        get { return _status; }
        set
        {
            _status = value;
            // Any other value changes nothing, so the icon keeps the state it had from the
            // previous status.
            switch (_status)
            {
                case SquadMemberStatus.None:
                    StatusIcon.enabled = false;
                    break;
                case SquadMemberStatus.New:
                    StatusIcon.spriteName = "new_bage";
                    StatusIcon.enabled = true;
                    StatusIcon.MakePixelPerfect();
                    break;
                case SquadMemberStatus.InSquad:
                    StatusIcon.spriteName = "InSquadIcon";
                    StatusIcon.enabled = true;
                    StatusIcon.MakePixelPerfect();
                    break;
                default:
                    break;
            }
        }
    }

    private bool _isSelected;
    private Evolution.GameModel.ModelUnit _unit;

    public bool IsSelected
    {
        get { return _isSelected; }
        set
        {
            _isSelected = value;
            if (_isSelected)
            {
                Frame.spriteName = "ActiveButton";
                //reset NEW status
                if(_status == SquadMemberStatus.New)
                    _unit.SquadStatus = SquadMemberStatus.None;

            }
            else
            {
                Frame.spriteName = "InactiveButton";
            }
        }
    }

    void OnClick()
    {
        if (ClickReceiver != null)
        {
            ClickReceiver.SendMessage("ClickHandler", gameObject);
        }
    }

    void Start()
    {
        // The status icon starts hidden.
        Status = SquadMemberStatus.None;
    }
}
