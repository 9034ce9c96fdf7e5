/*
 * Drives the PVP radar panel of the globe UI. Awake creates the sensor prefab once and caches its
 * animations and sprites. Init and Release set the owner, through which the client and the
 * selected geo point are reached. Invalidate stores the ordeal, availability and connection flags
 * and picks one view: ordeal panel, not available message, no connection message, scanning with
 * countdown and explore button, or idle. Update uses those stored flags to refresh the countdown
 * during a scan, so Invalidate has to run whenever they change. The scan and explore clicks call
 * the model and then Invalidate.
 */
using UnityEngine;
using Assets.Plugins.GameModel;
using Evolution.Client;
using Evolution.GameModel.Instances;
using static Evolution.GameModel.ModelGlobe;
using Evolution.Util;
using Yarx.Collections;

public class PVPGlobeRadar : MonoBehaviour
{
    private Animation[] _sensorAnims;
    private UISprite[] _sensorSprites;
    private bool _ordealState;
    private bool _isAvailable;
    private bool _hasConnection;

    public Transform SensorRoot;
    public GameObject SensorPref;

    public Transform Loader;
    public Transform OrdealChild;
    public UILabel RadarDesc;
    public Transform PVPChild;
    public Transform PVPContent;
    public Transform ExploreBut;
    public UILabel ExploreLabel;
    public UILabel ExploreButtonLabel;
    public UILabel ScanLabel;
    public Transform ScanButton;
    public UILabel ScanButtonLabel;
    public UILabel InfoLabel;

    public GlobeUIController Owner { get; private set; }

    public GameClient Client
    {
        get { return Owner.Client; }
    }

    public GeoPointController GeoPoint
    {
        // Null when no geo point is selected on the globe.
        get { return Owner.Globe.SelectedGeoPoint ? Owner.Globe.SelectedGeoPoint.GetGeoPoint() : null; }
    }

    void Awake()
    {
        // The sensor is created once here; Update and PlayScanAnim only use the cached components.
        var sensor = Utils.MakeGameObj(SensorPref, SensorRoot, string.Empty, true);
        _sensorAnims = sensor.GetComponentsInChildren<Animation>();
        _sensorSprites = sensor.GetComponentsInChildren<UISprite>();
    }

    public void Init(GlobeUIController owner)
    {
        Owner = owner;
    }

    public void Release()
    {
        Owner = null;
    }

    private void UpdateRadarInProcess()
    {
        // Example: 1 h 2 min 3 s left passes 1, 2 and 3 to the "BuildTime" phrase; hours come from
        // TotalHours, so they can exceed 23.
        var remains = Client.PVP.ScanTimer.TimeLeft;
        var remainsColoredText = Utils.F(ModelGame.I.ServerData.GetPhrase("BuildTime"), (int)remains.TotalHours,
            remains.Minutes, remains.Seconds);

        remainsColoredText = remainsColoredText.MakeSymbol(Constants.ColorsNames.Snow);
        RadarDesc.text =
            Utils.F(ModelGame.I.ServerData.GetPhrase("PVPRadarInProcess"), remainsColoredText);

        var boostPriceInfo = Client.PVP.GetScanAccelerationPrice();
        // The price tuple gives the resource icon from Item1 followed by the amount in Item2.
        string boostPriceText = ResourceCounterController.GetItemIcon(boostPriceInfo.Item1) + boostPriceInfo.Item2;
        ScanButtonLabel.text =
            Utils.F(ModelGame.I.ServerData.GetPhrase("SearchAcceleratePVP"), boostPriceText);
    }

    void Update()
    {
        if (Client == null) return;

        foreach (var sensorSprite in _sensorSprites)
        {
            // Every sensor sprite is marked as changed each frame so that NGUI rebuilds it.
            sensorSprite.MarkAsChanged();
        }

        // Relies on the flags from the last Invalidate, not on fresh model values.
        if (!_ordealState && _isAvailable && _hasConnection && Client.PVP.ScanInProcess)
        {
            UpdateRadarInProcess();
        }
    }

    /// <summary>
    /// Starts or stops all the cached sensor animations together.
    /// </summary>
    private void PlayScanAnim(bool value)
    {
        foreach (var anim in _sensorAnims)
        {
            if (value)
            {
                anim.Play();
            }
            else
            {
                anim.Stop();
            }
        }
    }

    public void Invalidate()
    {
        // The ordeal state can only hold when a geo point is selected.
        _ordealState = GeoPoint != null && GeoPoint.OrdealState;
        _isAvailable = ModelGame.I.Client.PVP.IsAvailable;
        _hasConnection = ModelGame.I.Client.PVP.HasConnection;

        // Scanning stays disabled while opponents are loading, even when PVP is available.
        ScanButton.SetButtonEnabled(Constants.ColorsNames.ButtonGreenText,
            Client.PVP.IsAvailable && !Client.PVP.OpponentsLoading);
        ExploreBut.SetButtonEnabled(Constants.ColorsNames.ButtonGreenText, !Client.PVP.IsOpponentsExplored);

        if (_ordealState)
        {
            OrdealChild.gameObject.SetActive(true);
            PVPChild.gameObject.SetActive(false);
        }
        else
        {
            OrdealChild.gameObject.SetActive(false);
            PVPChild.gameObject.SetActive(true);

            // The checks run in order: availability first, then connection, then a running scan,
            // so a missing connection is only reported when PVP is available.
            if (!_isAvailable)
            {
                InfoLabel.enabled = true;
                InfoLabel.text = ModelGame.I.ServerData.GetPhrase("PVPNotAvailable2");
                PVPContent.gameObject.SetActive(false);
            }
            else if (!_hasConnection)
            {
                InfoLabel.enabled = true;
                InfoLabel.text = ModelGame.I.ServerData.GetPhrase("PVPNoConnection");
                PVPContent.gameObject.SetActive(false);
            }
            else if (Client.PVP.ScanInProcess)
            {
                UpdateRadarInProcess();

                InfoLabel.enabled = false;
                PVPContent.gameObject.SetActive(true);
                ExploreLabel.enabled = !Client.PVP.OpponentsLoading;
                ExploreBut.gameObject.SetActive(!Client.PVP.OpponentsLoading);

                var explorePriceInfo = Client.PVP.GetExplorePrice();
                // "<Price>" is shown when the model returns no explore price.
                var explorePrice = explorePriceInfo == null
                    ? "<Price>"
                    : ResourceCounterController.GetItemIcon(explorePriceInfo.Item1) + explorePriceInfo.Item2;

                ExploreButtonLabel.text = Utils.F(ModelGame.I.ServerData.GetPhrase("PVPExploreButton"), explorePrice);
            }
            else
            {
                RadarDesc.text = ModelGame.I.ServerData.GetPhrase("PVPRadarDesc");
                ScanButtonLabel.text = ModelGame.I.ServerData.GetPhrase("PVPScanStart");

                InfoLabel.enabled = false;
                PVPContent.gameObject.SetActive(true);
                ExploreLabel.enabled = false;
                ExploreBut.gameObject.SetActive(false);
            }
        }
    }

    private void OnIncreaseDistClick(GameObject sender)
    {
        Utils.Log("OnIncreaseDistClick");
    }

    private void OnScanClick(GameObject sender)
    {
        Utils.Log("OnScanClick");
        // In the ordeal state the scan button opens the selected point's ordeal window instead of
        // scanning.
        if (_ordealState)
        {
            OrdealWindow.Show(GeoPoint.GeoPoint.GetOrdeal(), false, false, true);
        }
        else
        {
            Client.PVP.ScanOpponents(sender.transform);
            Invalidate();
        }
    }

    private void OnExploreClick(GameObject sender)
    {
        Client.PVP.ExploreOpponents(sender.transform);

        Invalidate();
    }

    /// <summary>
    /// While loading, the explore controls and description are hidden; the loader itself is never
    /// shown in the ordeal state.
    /// </summary>
    public void ShowLoader(bool value)
    {
        ScanButton.SetButtonEnabled(Constants.ColorsNames.ButtonGreenText, Client.PVP.IsAvailable && !value);
        ExploreBut.gameObject.SetActive(!value);
        ExploreLabel.enabled = !value;

        RadarDesc.enabled = !value;
        Loader.gameObject.SetActive(value && !_ordealState);
    }
}
