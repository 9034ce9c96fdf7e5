/*
 * Shows the turret list, the hit-chance figures and the shield state for the last selected radar
 * building. Building is fetched from LocationMapController.LastBuilding on every access.
 * Invalidate rebuilds all labels and the turret grid. Update refreshes the shield countdown every
 * frame and, through _lastShieldEnabled, calls Invalidate once when the shield turns off. The
 * start and continue clicks buy shield time and show the loader, which stays up until a
 * StartProduceResponse event for this building hides it.
 */
using System.Collections.Generic;
using static Assets.Plugins.GameModel.Constants;
using Evolution.GameModel;
using Evolution.Protocols.Locations;
using UnityEngine;
using Yarx;

public class BuildingRadarController : MonoBehaviour
{
    public UISprite SpriteBg;
    public UIGrid Turrets;
    public UILabel TurretChance;
    public UILabel TurretChanceVal;
    public UILabel RadarChanceBonus;
    public UILabel RadarChanceBonusVal;
    public UILabel RadarChance;
    public UILabel RadarChanceVal;

    internal ModelBuildingRadar Building
    {
        get { return LocationMapController.LastBuilding as ModelBuildingRadar; }
    }

    public Transform Shield;
    public Transform Loader;

    public Transform RadarOn;
    public UILabel RadarTimer;
    public UILabel RadarTimerAdd;
    public UILabel ActivateLabel;
    public UILabel CellLabel; 
    public Transform CellTimer;
    public Transform RadarOff;
    public UILabel StartLabel;
    public UILabel StartTimer;

    public GameObject TurretPrefab;

    private CompositeDisposable _subscriptons;

    private void OnEnable()
    {
        Invalidate();
        ShowLoader(Building.IsRadarActivating);
        _subscriptons = new CompositeDisposable();
        _subscriptons.Add(CommandsStreams.Main.Subscribe<BuildingRadarEvent>(OnBuildingRadarEvent));
        _lastShieldEnabled = Building != null && Building.IsShieldEnabled;
    }

    private void OnDisable()
    {
        Utils.DisposeAndSetNull(ref _subscriptons);
    }

    void UpdateTurrets(UIGrid grid, List<ModelBuildingTurel> turrets)
    {
        var i = 0;
        for (var j = 0; j < turrets.Count; j++)
        {
            // Reuses the grid child at the same index, or instantiates TurretPrefab when there is
            // none; i and j advance together.
            var child = i >= grid.transform.childCount ? null : grid.transform.GetChild(i);
            if (child == null)
                child = Utils.MakeGameObj(TurretPrefab, grid.transform).transform;
            var controller = child.GetComponent<RadarTurretController>();
            controller.Init(turrets[j]);
            i++;
        }
        var count = grid.transform.childCount;
        // Children beyond the turret count are destroyed.
        if (i < count)
            for (var j = i; j < count; j++)
                Destroy(grid.transform.GetChild(j).gameObject);
        grid.Reposition();
    }

    private void Invalidate()
    {
        // Despite its name, this holds the full 2D screen size, and the background is stretched to
        // it.
        var panelHeight = new Vector2(UICamera.ScreenWidth2D, UICamera.ScreenHeight2D);

        Utils.StretchSprite(SpriteBg, panelHeight, true, false, false);

        var turrets = ModelGame.I.GetTurrets(false);
        UpdateTurrets(Turrets, turrets);

        TurretChance.text = ModelGame.I.ServerData.GetPhrase("TurretChance");
        // Chance is computed from the number of turrets returned for true, whether a radar is
        // returned for true, and 0, then shown with a "%" suffix.
        TurretChanceVal.text = string.Concat(ModelGame.I.Client.PVP.GetTurretsChance(ModelGame.I.GetTurrets(true).Count, ModelGame.I.GetRadar(true) != null, 0), "%");
        Vector3 postion = TurretChanceVal.transform.localPosition;
        // Each value label sits 90 units to the right of the width of its caption's text.
        postion.x = TurretChance.TextWidth + 90;
        TurretChanceVal.transform.localPosition = postion;

        RadarChanceBonus.text = ModelGame.I.ServerData.GetPhrase("RadarChanceBonus");
        RadarChanceBonusVal.text = string.Concat(ModelGame.I.ServerData.SettingsPvP.RadarBonusChance, "%");
        postion = RadarChanceBonusVal.transform.localPosition;
        postion.x = RadarChanceBonus.TextWidth + 90;
        RadarChanceBonusVal.transform.localPosition = postion;

        // With the shield off, shows the start panel with the duration and price; otherwise shows
        // the running panel with the extend price.
        if(!Building.IsShieldEnabled)
        {
            RadarOn.gameObject.SetActive(false);
            RadarOff.gameObject.SetActive(true);
            var tt = Building.ProductTime;
            // Hours come from TotalHours cast to int, so durations over a day show as, for
            // example, 27:05:09 instead of wrapping.
            StartTimer.text = Utils.F("{0:D2}:{1:D2}:{2:D2}", (int)tt.TotalHours, tt.Minutes, tt.Seconds);
            var price = Building.ShieldPrice;
            // Item1 selects the resource icon and Item2 is the amount; the literal "<Price>" is
            // shown when no price is available.
            var pr = price != null ? string.Concat(ResourceCounterController.GetItemIcon(price.Item1), price.Item2) : "<Price>";
            StartLabel.text = Utils.F(ModelGame.I.ServerData.GetPhrase("RadarActivatePrice"), pr);
            RadarChance.SetNamedColor(ColorsNames.ButtonOrangeText);
            RadarChance.text = ModelGame.I.ServerData.GetPhrase("RadarChanceDone");
        }
        else
        {
            RadarOn.gameObject.SetActive(true);
            RadarOff.gameObject.SetActive(false);
            var price = Building.ShieldPrice;
            var pr = price != null ? string.Concat(ResourceCounterController.GetItemIcon(price.Item1), price.Item2) : "<Price>";
            ActivateLabel.text = Utils.F(ModelGame.I.ServerData.GetPhrase("RadarAddPrice"), pr);
            var tt = Building.ProductTime;
            RadarTimerAdd.text = Utils.F("{0:D2}:{1:D2}:{2:D2}", (int)tt.TotalHours, tt.Minutes, tt.Seconds);
            RadarChance.SetNamedColor(ColorsNames.ButtonGreenText);
            RadarChance.text = ModelGame.I.ServerData.GetPhrase("RadarChance");
            CellLabel.text = ModelGame.I.ServerData.GetPhrase("RadarTimer");
            postion = CellTimer.transform.localPosition;
            // Places the timer half the caption's text width plus 10 units past the caption's x
            // position.
            postion.x = CellLabel.transform.localPosition.x + CellLabel.TextWidth/2 + 10;
            CellTimer.transform.localPosition = postion;
        }

        RadarChanceVal.text = string.Concat(ModelGame.I.Client.PVP.GetMaxTurretsChanceWithEnabledRadar(), "%");
        postion = RadarChanceVal.transform.localPosition;
        postion.x = RadarChance.TextWidth + 90;
        RadarChanceVal.transform.localPosition = postion;
    }

    private void ShowLoader(bool show)
    {
        Loader.gameObject.SetActive(show);
        Shield.gameObject.SetActive(!show);
    }

    /// <summary>
    /// Last frame's shield state, so Update calls Invalidate only on the on-to-off transition and
    /// not every frame.
    /// </summary>
    bool _lastShieldEnabled;

    void Update()
    {
        if(Building.IsShieldEnabled)
        {
            _lastShieldEnabled = true;
            var tt = Building.TimeLeft;
            RadarTimer.text = Utils.F("{0:D2}:{1:D2}:{2:D2}", (int)tt.TotalHours, tt.Minutes, tt.Seconds);
        }
        else if (_lastShieldEnabled)
        {
            _lastShieldEnabled = false;
            Invalidate();
        }
    }

    private void OnRadarStartClick(GameObject sender)
    {
        // The loader appears only when the purchase call returns true; OnBuildingRadarEvent hides
        // it when the response arrives.
        if(Building.BuyShieldTime(sender.transform))
        {
            ShowLoader(true);
        }
    }

    private void OnRadarContinueClick(GameObject sender)
    {
        if(Building.BuyShieldTime(sender.transform))
        {
            ShowLoader(true);
        }
    }

    private void OnBuildingRadarEvent(BuildingRadarEvent msg)
    {
        // Events for other building models are ignored, using reference comparison.
        if (!ReferenceEquals(msg.Model, Building))
            return;
        if (msg.EventType == BuildingRadarEvent.EventTypeE.StartProduceResponse)
        {
            ShowLoader(false);
            if (msg.Success)
            {
                Invalidate();
            }
            else
            {
                // A failed start shows a message box whose callback does nothing.
                GUIController.I.ShowMessageBox("RadarNotAvailable", "OK", () =>
                    {
                    }, false, false, false);
            }
        }
        // Finished production also rebuilds the panel.
        if (msg.EventType == BuildingRadarEvent.EventTypeE.CompleteProduce)
        {
            Invalidate();
        }
    }
}
