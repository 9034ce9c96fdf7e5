/*
 * Shows an upgrade window for the turret building last picked on the location map, with a spinning
 * 3D unit preview drawn in the world scene. OnEnable creates the preview object and subscribes to
 * the GUI-switch and resource streams. The window fills itself only when GUIAfterSwitch reports
 * the BuildingTurel screen, which turns the 3D scene on and calls Invalidate. Invalidate picks the
 * upgrading, upgradable or blocked state, lays out the panel, places the unit and starts LoadUnit.
 * Update runs the countdown, spins the unit, rolls the reload animation and refits the unit every
 * frame.
 */
using System;
using Assets.Plugins.Evolution.Protocols.GUICommands;
using Evolution;
using Evolution.GameModel;
using UnityEngine;

public class BuildingTurelController : MonoBehaviour
{
    private const float cUnitHeight = 1.01f;
    private const float cUnitSpace = 40f;
    private const float cTopSpace = 60f;

    /// <summary>
    /// The preview instance lives under the 3D scene root, not under this UI object. It is created
    /// in OnEnable and destroyed in OnDisable.
    /// </summary>
    private UnitController _unit;
    private Yarx.CompositeDisposable _subscriptons;

    internal ModelBuildingTurel Building { get; private set; }

    public UISprite SpriteBg;

    public UISprite PanelSprite;
    public UILabel NameLabel;
    public UILabel PowerLabel;
    public Transform ImproveRoot;

    public Transform ImproveButton;
    public UILabel ImproveButtonLabel;
    public UIGrid PriceGrid;
    public UILabel PriceLabel;
    public UILabel MaxLevelLabel;

    public UISlider TimerBar;
    public UILabel TimeBarText;
    public UILabel UpTimer;

    public Transform Loader;
    public GameObject CellPrefab;

    /// <summary>
    /// Seconds since the shot timer last started; a negative value means the timer is stopped.
    /// LoadUnit starts it at 0, and Update stops it after a reload animation.
    /// </summary>
    private float _shotTime = -1f;
    private float _idleTime = -1f;

    private void OnEnable()
    {
        // The "as" cast yields null when the last picked building is not a turret, and Update
        // checks for that null before doing anything.
        Building = LocationMapController.LastBuilding as ModelBuildingTurel;
        var unitPrefab = (GameObject)Resources.Load("Characters/UnitPrefab");
        _unit = Utils.MakeGameObj(unitPrefab, WorldController.I.Scene3dRoot).GetComponent<UnitController>();
        // The unit starts turned 180° around Y, and Update keeps adding rotation on top of this.
        _unit.transform.localRotation =
            Quaternion.AngleAxis(180f, new Vector3(0, 1, 0));
        _subscriptons = new Yarx.CompositeDisposable();
        _subscriptons.Add(CommandsStreams.Main.Subscribe<GUIAfterSwitch>(OnGUIAfterSwitch));
        _subscriptons.Add(CommandsStreams.ResChan.Subscribe(OnResourceChange));
    }

    private void OnDisable()
    {
        Utils.DisposeAndSetNull(ref _subscriptons);
        // Unity's bool conversion is false once the WorldController has been destroyed, so the
        // scene flags are only touched on a live object.
        if (WorldController.I)
        {
            WorldController.I.Scene3dEnable = false;
            WorldController.I.Scene3dLightEnable = false;
        }

        if (_unit != null && _unit.gameObject != null)
        {
            Destroy(_unit.gameObject);
            // Runs after the preview is destroyed so that assets referenced only by it can be
            // freed.
            Resources.UnloadUnusedAssets();
        }
    }

    private void LoadUnit(ModelUnit model)
    {
        // Restarts the shot timer even when the early return below skips reloading the model.
        _shotTime = 0f;
        _idleTime = -1;
        // Skips the load when the same unit is already shown and its previous load has finished,
        // which the hidden loader marks.
        if (_unit.Model != null && _unit.Model.Id == model.Id && !Loader.gameObject.activeSelf)
        {
            return;
        }
        Loader.gameObject.SetActive(true);
        if (_unit.Root)
        {
            _unit.Root.gameObject.SetActive(false);
        }

        // The callback runs after the model loads. The window may be disabled and the preview
        // destroyed by then, and Unity's null check below catches that.
        _unit.InitModelOnly(model, true, () =>
        {
            if (_unit == null)
            {
                return;
            }
            _unit.gameObject.SetLayerRecursively(LayerMask.NameToLayer("Unit"));
            // The root gets an identity local transform, so AdjustSize measures the unscaled model
            // before fitting it.
            _unit.Root.gameObject.SetActive(true);
            _unit.Root.transform.localPosition = Vector3.zero;
            _unit.Root.transform.localScale = Vector3.one;
            _unit.Root.transform.localRotation = Quaternion.identity;
            _unit.AnimateIdle();
            Loader.gameObject.SetActive(false);
            AdjustSize();
            CommandsStreams.Main.OnNext(new GUIUnitLoaded(_unit.gameObject));
        });
    }

    private void UpdateResCount()
    {
        BuildingPolygonController.SetPrice(Building.BuildPrice, PriceGrid, CellPrefab, null, true);
    }

    private void Invalidate()
    {
        NameLabel.text = Building.Title;
        var level1 = Building.DPS;
        var level2 = Building.NextDPS;
        // These are the discoveries still incomplete for the next level's building. A non-empty
        // list gates the upgrade, which hides the DPS gain, the price and the button. When there
        // is no next level, the list is empty.
        var busyTurels = Building.NextLevel == null
            ? new System.Collections.Generic.List<Evolution.GameModel.Technologies.DiscoveryBuilding>()
            : ModelGame.I.TechTree.GetBuildingDiscoveryList(Building.NextLevel.Building.Id,
                Evolution.GameModel.Technologies.SelectionType.OnlyIncompleted);
        string damageText = Utils.F("{0}", level1);
        // Example: DPS 40 and next DPS 55, with nothing gating, shows "40+[b5cf19]15[-]", where
        // the gain is colored with NGUI bracket markup.
        if (level2 != level1 && busyTurels.Count == 0)
        {
            damageText += Utils.F("+[b5cf19]{0}[-]", level2 - level1);
        }
        PowerLabel.text = damageText;
        MaxLevelLabel.enabled = false;
        // While an upgrade runs, the timer bar replaces the price. The button then offers to
        // finish now for the GetCompleteBuildPrice amount, shown as an item icon plus the count.
        if (Building.BuildTimer.Done == false)
        {
            TimerBar.gameObject.SetActive(true);
            PriceGrid.gameObject.SetActive(false);
            PriceLabel.enabled = false;
            UpTimer.enabled = false;
            ImproveButton.gameObject.SetActive(true);
            var price = Building.GetCompleteBuildPrice();
            var text = ResourceCounterController.GetItemIcon(price.Item1) + price.Item2;
            ImproveButtonLabel.text = Utils.F(ModelGame.I.ServerData.GetPhrase("SearchAcceleratePVP"), text);
        }
        else
        {
            TimerBar.gameObject.SetActive(false);
            PriceLabel.enabled = true;
            if (Building.BuildPrice != null && busyTurels.Count == 0)
            {
                PriceGrid.gameObject.SetActive(true);
                UpdateResCount();
                PriceLabel.text = ModelGame.I.ServerData.GetPhrase("Cost");
                ImproveButton.gameObject.SetActive(true);
                ImproveButtonLabel.text = ModelGame.I.ServerData.GetPhrase("BuildImprove");
                UpTimer.enabled = true;
                var span = Building.TotalBuildTimeSpan;
                UpTimer.text = Utils.F("{0:D2}:{1:D2}:{2:D2}", (int)span.TotalHours, span.Minutes, span.Seconds);
            }
            else
            {
                // With no price or with a tech gate, a message replaces the button. It shows the
                // first gating discovery's owner title if there is one, otherwise the max-level
                // phrase. Any lookup or formatting exception is only logged.
                PriceGrid.gameObject.SetActive(false);
                UpTimer.enabled = false;
                PriceLabel.enabled = false;
                MaxLevelLabel.enabled = true;
                try
                {
                    var data = ModelGame.I.ServerData;
                    if (busyTurels.Count > 0)
                        MaxLevelLabel.text = Utils.F(data.GetPhrase("TurelTechCondition"), busyTurels[0].Owner.Title);
                    else
                        MaxLevelLabel.text = data.GetPhrase("MainBaseMaxLevel");
                }
                catch (Exception e)
                {
                    Utils.LogWarning(e.Message);
                }
                ImproveButton.gameObject.SetActive(false);
            }
        }
        var uiSize = new Vector2(UICamera.ScreenWidth2D, UICamera.ScreenHeight2D);
        // Free height between the top margin and the panel. Example: UI height 768 and panel
        // height 300 give 768 - 300 - 60 = 408.
        var spaceHeight = uiSize.y - PanelSprite.transform.localScale.y - cTopSpace;
        Utils.StretchSprite(SpriteBg, uiSize);
        var scale2 = PanelSprite.transform.localScale;
        scale2.x = uiSize.x + 100;
        PanelSprite.transform.localScale = scale2;
        AdjustSize();
        var loaderPos = Loader.transform.localPosition;
        // UI coordinates are centered on the screen, so this centers the loader in the free space.
        // With the numbers above, that is 300 + 408/2 - 384 = 120.
        loaderPos.y = PanelSprite.transform.localScale.y + spaceHeight / 2f - uiSize.y / 2f;
        Loader.transform.localPosition = loaderPos;
        // Screen point at the horizontal center, (cTopSpace + spaceHeight + cUnitSpace) UI units
        // below the top edge. Dividing by UICamera.Scale turns that distance into pixels. With the
        // numbers above the distance is 508 units, which is 40 units below the panel's top edge.
        var unityPos = new Vector3(Screen.width / 2, Screen.height - (cTopSpace + spaceHeight + cUnitSpace) / UICamera.Scale);
        unityPos = WorldController.I.Scene3dCamera.ScreenToWorldPoint(unityPos);
        // The depth returned by ScreenToWorldPoint is dropped, and the unit is placed at z 0.
        unityPos.z = 0;
        _unit.transform.position = unityPos;
        if (Building.Unit != null)
        {
            LoadUnit(Building.Unit);
        }
    }

    /// <summary>
    /// Scales the unit so its rendered height takes the same share of the 3D camera's view height
    /// as the free space takes of the UI height.
    /// </summary>
    private void AdjustSize()
    {
        var uiSize = new Vector2(UICamera.ScreenWidth2D, UICamera.ScreenHeight2D);
        var spaceHeight = uiSize.y - PanelSprite.transform.localScale.y - cTopSpace;
        
        // The scale is reset to 1 first, so the bounds measure the model's own size rather than
        // last frame's scaled size.
        _unit.transform.localScale = Vector3.one;
        var renderers = _unit.GetComponentsInChildren<Renderer>();
        // Unites the bounds of all child renderers. It is seeded with the first renderer, because
        // a default Bounds would also enclose the origin.
        var bounds = new Bounds();
        var first = true;
        foreach (var r in renderers)
        {
            if (first)
            {
                bounds = r.bounds;
                first = false;
            }
            else
            {
                bounds.Encapsulate(r.bounds);
            }
        }
        // With no renderers, or with only empty ones, the extents stay zero; returning here avoids
        // dividing by zero below.
        if (bounds.extents == Vector3.zero)
        {
            return;
        }
        var unitHeight = bounds.extents.y * 2f;
        var height = WorldController.I.Scene3dCamera.orthographicSize * 2f;

        // Example: 408/768 ≈ 0.53 of the UI height. An orthographic size of 5 gives a view 10
        // units tall, so needHeight ≈ 5.31, and a unit 2 units tall gets a scale of about 2.66.
        var per = spaceHeight / uiSize.y;
        var needHeight = per * height;
        _unit.transform.localScale = Vector3.one * (needHeight / unitHeight);
    }

    private bool IsUnitLoaded
    {
        get
        {
            // The unit counts as loaded only once its state machine exists; the reload roll waits
            // for this.
            return _unit != null && _unit.gameObject != null && _unit.Fsm != null && _unit.Fsm.Fsm != null;
        }
    }

    private void Update()
    {
        if (Building == null)
            return;
        
        if (Building.BuildTimer.Done == false)
        {
            var span = Building.BuildTimer.TimeLeft;
            
            TimeBarText.text = Utils.F("{0:D2}:{1:D2}:{2:D2}", (int)span.TotalHours, span.Minutes, span.Seconds);
            TimerBar.sliderValue = Building.BuildTimer.Progress01;
        }
        // Spins the preview 30 degrees per second around Y, independent of frame rate.
        float degree = -Time.deltaTime * 30f;
        var q = Quaternion.AngleAxis(degree, new Vector3(0, 1, 0));
        _unit.transform.localRotation = q * _unit.transform.localRotation;
        if (_shotTime >= 0f)
        {
            // Once the timer passes 1 second, a loaded unit rolls UiReloadChance as a percentage.
            // On success it plays the reload animation and the timer stops until the next
            // LoadUnit; otherwise the timer restarts. Example: a chance of 25 gives 25% about once
            // a second. An unloaded unit keeps the timer running, so the roll happens on the first
            // frame after it loads.
            if ((_shotTime += Time.deltaTime) > 1.0f)
            {
                if (IsUnitLoaded)
                {
                    if (UnityEngine.Random.value < Building.UiReloadChance / 100f)
                    {
                        _unit.AnimateReload();
                        _shotTime = -1f;
                        _idleTime = 0f;
                    }
                    else
                    {
                        _shotTime = 0f;
                        _idleTime = -1;
                    }
                }
            }
        }
        if (_unit != null)
        {
            // Refits every frame so the size follows any change in the unit's renderer bounds.
            AdjustSize();
        }
    }

    private void OnResourceChange(System.Collections.Generic.Dictionary<System.Tuple<ServerData.Item.TypeE>, System.Tuple<int, int>> obj)
    {
        UpdateResCount();
    }

    private void OnImproveClick(GameObject sender)
    {
        // When no build is running, this starts the upgrade and redraws into the in-progress
        // state. When one is running, it finishes it through CompleteBuild with the clicked
        // object's transform.
        if (Building.BuildTimer.Done)
        {
            Building.StartBuild(sender);
            Invalidate();
        }
        else
        {
            Building.CompleteBuild(sender.transform);
        }
    }
    
    private void OnGUIAfterSwitch(GUIAfterSwitch msg)
    {
        // Only the turret screen turns the 3D scene on; OnDisable turns it off again.
        if (msg.Next ==GUIType.BuildingTurel)
        {
            WorldController.I.Scene3dEnable = true;
            WorldController.I.Scene3dLightEnable = true;
            Invalidate();
        }
    }
}
