/*
 * Sets the caption and background of the resource storage screen's top panel. Init runs on each
 * switch to that screen, and the bottom panel also calls it after building changes. It looks the
 * building up by type, stretches the background to the screen and shows the building's title.
 */
using Assets.Plugins;
using Evolution.GameModel;
using UnityEngine;
using Yarx;

public class BuildingResourceStorageTopPanelController : MonoBehaviour
{
    public UILabel CaptionText;
    public UISprite Back;

    private CompositeDisposable _subscription;
    private ModelBuildingResourceStorage _model;

    private void OnEnable()
    {
        _subscription = new CompositeDisposable();
        _subscription.Add(CommandsStreams.Main.Subscribe<GUISwitch>(OnGUISwitch));
    }

    private void OnDisable()
    {
        Utils.DisposeAndSetNull(ref _subscription);
    }

    private void OnGUISwitch(GUISwitch msg)
    {
        if (msg.Next == GUIType.BuildingResourceStorage)
        {
            Init();
        }
    }

    public void Init()
    {
        // Found by building type instead of through CurrentShownBuilding, as the bottom panel
        // does.
        _model = (ModelBuildingResourceStorage)ModelGame.I.GetBuilding(BuildingType.ResourceStorage);
        Utils.StretchScreenSprite(Back);
        CaptionText.text = _model.Title;
    }
}
