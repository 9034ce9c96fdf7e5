/*
 * Shows one map slot's status icon and routes clicks on it. Init picks the icon once: a mining
 * building gets its resource item's icon plus a fill indicator, and any other slot gets a state
 * sprite. For mining buildings, Update redraws the icon each frame and shows an offline icon while
 * internet time is invalid. When the storage is full, Update pulses the icon's scale through
 * IconAnimCurve. A click goes to the bound building, mine or game point, or opens a message chosen
 * by the state name when nothing is bound.
 */
using UnityEngine;
using Evolution;
using Evolution.GameModel;
using Assets.Plugins.Evolution.GUI.Location;
using Assets.Plugins.GameModel;

using GamePoint = Evolution.GameModel.LocationExplorer.GamePoint;

using Evolution.Util;

public class GeoStateController : MonoBehaviour
{
    public Transform Child;

    public Transform StateSpriteRoot;
    public UISprite StateSprite;

    public Transform Indicator;
    public UIFilledSprite IndicatorBar;
    public UISprite IndicatorBg;

    public Collider IconCollider;

    public UIAtlas ItemsAtlas;
    public UIAtlas StateAtlas;
    public UIAtlas LocAtlas;

    /// <summary>
    /// Sprite name used as the fallback icon, and as the key that picks the empty-slot message on
    /// click.
    /// </summary>
    private string _stateName = string.Empty;

    public AnimationCurve IconAnimCurve;
    /// <summary>
    /// -1 means the pulse is stopped; any value of 0 or more is the elapsed seconds fed to
    /// IconAnimCurve.
    /// </summary>
    private float _iconAnim = -1f;
    public float IconAnimMagnitude = 1.5f;

    internal ModelBuilding Building { get; private set; }
    internal Mine SearchMine { get; private set; }
    internal GamePoint GamePoint { get; private set; }

    internal void Init(ModelBuilding building, Mine searchMine, GamePoint gamePoint, string stateName)
    {
        _stateName = stateName;

        Building = building;
        this.SearchMine = searchMine;
        this.GamePoint = gamePoint;

        // Stops any pulse left from an earlier Init and puts Child back to unit scale.
        StartIconAnim(false);

        if (Building != null && Building.ResMining != null && Building.ResMining.ResItem != null)
        {
            NguiUtil.ShowWidgetsRecursively(Indicator.gameObject, true);

            StateSprite.atlas = ItemsAtlas;
            Utils.SetSprite(StateSprite, ItemTypeToIcons.TypeToIcoName_64x68(Building.ResMining.ResItem.Type), true);
        }
        else
        {
            NguiUtil.ShowWidgetsRecursively(Indicator.gameObject, false);

            StateSprite.atlas = StateAtlas;

            // The first match wins: building, then search mine, then a game point with a hack
            // game, then one with a puzzle, and only then the given state name.
            if (Building != null)
                Utils.SetSprite(StateSprite, "state_build", true);
            else if (SearchMine != null)
                Utils.SetSprite(StateSprite, "state_search", true);
            else if (GamePoint != null && GamePoint.HackGame != null)
                Utils.SetSprite(StateSprite, "state_break", true);
            else if (GamePoint != null && GamePoint.Puzzle != null)
                Utils.SetSprite(StateSprite, "state_search", true);
            else
                Utils.SetSprite(StateSprite, _stateName, true);
        }
    }

    private void AnimateIcon(float alpha)
    {
        // Child's scale runs from 1 up to IconAnimMagnitude; with the default 1.5 and alpha 0.5
        // the scale is 1.25.
        Child.localScale = Vector3.Lerp(Vector3.one, Vector3.one * IconAnimMagnitude, alpha);
    }

    private void StartIconAnim(bool start)
    {
        var running = this._iconAnim != -1;
        // Returns early when the pulse is already in the requested state, so calling this every
        // frame with true does not reset the timer to 0.
        if (start == running)
            return;
        this._iconAnim = start ? 0f : -1;
        if (!start)
            AnimateIcon(0f);
    }

    private void Update()
    {
        if (Building != null && Building.ResMining != null && Building.ResMining.ResItem != null)
        {
            // While internet time is missing or invalid, the indicator is hidden and the offline
            // icon is shown; this check runs every frame.
            var isValid = ModelGame.I.InternetTime != null && ModelGame.I.InternetTime.IsValidDate;
            if (!isValid)
            {
                Indicator.gameObject.SetActive(false);
                StateSprite.atlas = LocAtlas;
                Utils.SetSprite(StateSprite, "netStateOff", true);
            }
            else
            {
                Indicator.gameObject.SetActive(true);
                StateSprite.atlas = ItemsAtlas;
                BuildingIconController.SetRadialIndicator(StateSprite, IndicatorBar, IndicatorBar, IndicatorBg, Building.ResMining.ResItem, true,
                                                          Building.ResMining.ResAmount, Building.ResMining.ResCapacity, 36f);
                // The pulse runs only while the storage is full (ResFullness of 1 or more) and
                // stops as soon as it drops below.
                StartIconAnim(Building.ResMining.ResFullness >= 1);
            }
        }

        if (_iconAnim >= 0f)
            AnimateIcon(IconAnimCurve.Evaluate(_iconAnim += Time.deltaTime));
    }

    private void OnButtonClick(GameObject sender)
    {
        // Navigation follows the same priority as the icon choice in Init.
        if (Building != null)
            ModelGame.I.GoTo(Building);
        else if (SearchMine != null)
            ModelGame.I.GoTo(SearchMine);
        else if (GamePoint != null)
            ModelGame.I.GoTo(GamePoint.Owner.Location, GamePoint.Coord);
        else
        {
            var msg = string.Empty;
            // Any state name not listed here, including the build-empty one, gets the build-empty
            // message.
            switch (_stateName)
            {
                case "state_search_empty":
                    msg = "GeoSlotSearchEmpty";
                    break;
                case "state_break_empty":
                    msg = "GeoSlotBreakEmpty";
                    break;
                case "state_build_empty":
                default:
                    msg = "GeoSlotBuildEmpty";
                    break;
            }
            GUIController.I.ShowMessageBox(msg, "OK", () => {}, false, GUIController.CalculateScreenPoint(this.gameObject));
        }
    }
}
