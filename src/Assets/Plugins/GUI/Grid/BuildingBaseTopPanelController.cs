/*
 * Shows the building-base top panel's background and caption when the GUI switches to the
 * building-base view. The main command stream is subscribed on enable and disposed on disable, so
 * switches are only handled while the panel is active.
 */
using UnityEngine;
using Yarx;
using Evolution.GameModel;

public class BuildingBaseTopPanelController : MonoBehaviour
{
    public UILabel CaptionText;
    public UISprite Back;

    CompositeDisposable _subscription;

    private ModelBuildingBase _model;

    void OnEnable()
    {
        Back.enabled = false;
        _subscription = new CompositeDisposable();
        _subscription.Add(CommandsStreams.Main.Subscribe<GUISwitch>(OnGUISwitch));
    }

    void OnDisable()
    {
        Utils.DisposeAndSetNull(ref _subscription);
    }

    private void OnGUISwitch(GUISwitch msg)
    {
        if (msg.Next == GUIType.BuildingBase && ModelGame.I.CurrentShownBuilding is ModelBuildingBase)
        {
            Init();
        }
    }

    public void Init()
    {
        // An unchecked cast, so calling Init directly while another building type is shown throws.
        _model = (ModelBuildingBase)ModelGame.I.CurrentShownBuilding;

        Utils.SetSprite(Back, _model.IsFirstLevelBuild ? "evo_building-loader-screen_cs_fin" : "evo_building-loader-screen_main_building_fin");
        Utils.StretchScreenSprite(Back);

        CaptionText.text = _model.Title;

    }
}
