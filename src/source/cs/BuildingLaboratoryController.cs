/*
 * Runs the laboratory screen, which lists the technologies of the laboratory building last
 * selected on the location map. OnEnable takes that building and subscribes to tech-tree and
 * GUI-switch events, and OnDisable saves the scroll offset into Building.LastPos and drops the
 * subscriptions. Each rebuild runs through Invalidate and UpdateEntryList. It reuses or creates
 * entry objects, trims any surplus, sorts them, and names them in sorted order. It then lays out
 * the grid and restores the saved scroll offset through Reposition.
 */
using System;
using Assets.Plugins;
using Evolution.GameModel;
using Evolution.GameModel.Technologies;
using Evolution.Protocols.Game;
using Yarx;
using System.Collections.Generic;
using UnityEngine;
using Assets.Scripts.GUI;

public class BuildingLaboratoryController : MonoBehaviour
{
    /// <summary>
    /// Created in OnEnable and disposed in OnDisable, so the event handlers fire only while this
    /// screen is enabled.
    /// </summary>
    private CompositeDisposable _subscriptons;

    public UILabel Caption;
    public UISprite SpriteBg;
    public Transform Content;
    public UIGrid EntryGrid;
    public UIDraggablePanel EntryPanel;
    public UIPanel EntryPanelUI;
    public UISprite EntryPanelScrollBg;
    public Transform InstanceEntry;
    public UILabel InstanceEntryLabel;
    public ArrowHandController InstanceHand;
    public UISprite InstanceFrame;
    public UISprite InstanceBox;
    public GameObject TechEntry;
    public UIDraggablePanel ClippingPanel;
    public UIScrollBar Scroll;

    /// <summary>
    /// Holds the entries in display order after sorting; AddEntry reuses them by position before
    /// creating new ones.
    /// </summary>
    private List<LaboratoryTechEntry> _techs = new List<LaboratoryTechEntry>();

    internal ModelBuildingLaboratory Building { get; private set; }

    private void OnEnable()
    {
        // The "as" cast yields null when the last selected building is not a laboratory; OnDisable
        // checks for that before saving the scroll offset.
        Building = LocationMapController.LastBuilding as ModelBuildingLaboratory;

        InstanceEntryLabel.text = ModelGame.I.ServerData.GetPhrase("InstLabShop");

        LaboratoryTechEntry.Select(false, InstanceBox, InstanceFrame, InstanceEntryLabel);

        _subscriptons = new CompositeDisposable
            {
                CommandsStreams.Main.Subscribe<ModelTechTreeEvent>(OnModelTechTreeEvent),
                CommandsStreams.Main.Subscribe<GUISwitch>(OnGUISwitch)
            };
    }

    private void OnGUISwitch(GUISwitch msg)
    {
        // Switching into the laboratory from any screen except Bank rebuilds the list and resets
        // the scroll; coming back from Bank skips the rebuild.
        if (msg.Next == GUIType.BuildingLaboratory && msg.Current != GUIType.Bank)
        {
            Invalidate();
        }
    }

    /// <summary>
    /// Moves the panel down by the saved offset and shifts the clip centre up by the same amount,
    /// so the visible window lands on the saved spot; e.g. LastPos 200 with clip height 600 gives
    /// clip.y = -200 - 300 = -500.
    /// </summary>
    private void Reposition()
    {
        var pos = ClippingPanel.transform.localPosition;
        pos.y = Building.LastPos;
        ClippingPanel.transform.localPosition = pos;

        var clip = ClippingPanel.panel.clipRange;
        clip.y = -Building.LastPos - clip.w / 2f;
        ClippingPanel.panel.clipRange = clip;

        Scroll.ForceUpdate();
    }
    
    /// <summary>
    /// Fits the list's clip height to the space below the content; e.g. screen height 640 with
    /// content at y -120 gives height 520, centred at -260, and the scroll background is stretched
    /// to 520.
    /// </summary>
    private void Start()
    {
        Utils.StretchScreenSprite(SpriteBg);

        var contentY = Mathf.Abs(Content.transform.localPosition.y);

        var clip = EntryPanelUI.clipRange;
        clip.w = UICamera.ScreenHeight2D - contentY;
        EntryPanelUI.clipRange = new Vector4(clip.x, -clip.w / 2, clip.z, clip.w);

        var scale = EntryPanelScrollBg.transform.localScale;
        scale.y = clip.w;
        EntryPanelScrollBg.transform.localScale = scale;
    }

    private void OnDisable()
    {
        // Stores the current scroll offset so Reposition can restore it the next time the screen
        // opens.
        if (Building != null) Building.LastPos = ClippingPanel.transform.localPosition.y;
        Utils.DisposeAndSetNull(ref _subscriptons);
    }

    /// <summary>
    /// UpdateEntryList passes indices 0, 1, 2… in order, so a missing entry is always the next one
    /// and appending keeps list position equal to index.
    /// </summary>
    private LaboratoryTechEntry AddEntry(int index, Tech tech)
    {
        var entry = index >= _techs.Count ? null : _techs[index];
        if (entry == null)
        {
            entry = Utils.MakeGameObj(TechEntry, EntryGrid.transform)
                         .GetComponent<LaboratoryTechEntry>();
            _techs.Add(entry);
        }

        entry.Init(tech);
        return entry;
    }

    private void UpdateEntryList()
    {
        // добавляем записи
        var index = 0;
        // Only techs of type Common that pass CheckAvailable get an entry.
        foreach (var tech in Building.TechTree.Techs)
        {
            if (tech.Value.Type != Tech.TypeE.Common) continue;
            if (!tech.Value.CheckAvailable()) continue;
            AddEntry(index++, tech.Value);
        }

        // удаляем лишние
        var max = _techs.Count;
        if (index < max)
        {
            // SetActive(false) hides each surplus entry at once, because Unity's Destroy only
            // takes effect at the end of the frame; RemoveRange then drops them from the list.
            for (var i = index; i < max; i++)
            {
                var o = _techs[i].gameObject;
                o.SetActive(false);
                Destroy(o);
            }
            _techs.RemoveRange(index, max - index);
        }

        // сортируем
        _techs.Sort((a, b) =>
            {
                // done to end
                if (a.Tech.Completed && !b.Tech.Completed) return 1;
                // Completed techs go to the end, then ascending Order, then Id as the tiebreak.
                if (!a.Tech.Completed && b.Tech.Completed) return -1;
                // by order
                if (a.Tech.Order > b.Tech.Order) return 1;
                if (a.Tech.Order < b.Tech.Order) return -1;
                // by id
                return a.Tech.Id.CompareTo(b.Tech.Id);
            });
        
        // установка имен
        for (var i = 0; i < _techs.Count; i++)
        {
            // The names rise with sorted position, so ordering by name matches the sort; e.g. with
            // 3 entries the names are entry_00999996, entry_00999997 and entry_00999998.
            _techs[i].name = "entry_" + (999999 - _techs.Count + i).ToString("D8");
        }
        
        // сценарные диалоги
        var instanceShopDialog = ModelGame.I.Dialogs.GetInstancesShopDialog();
        // The instance-shop entry appears only when that scenario dialog exists and has already
        // been shown.
        InstanceEntry.gameObject.SetActive(instanceShopDialog != null && ModelGame.I.Dialogs.WasDialogShown(instanceShopDialog));
        InstanceHand.Direction = ArrowHandController.ArrowDirection.Left;

        // The grid is laid out first and the panel reset second, and Reposition runs last so the
        // saved offset overrides the reset.
        EntryGrid.Reposition();
        EntryPanel.ResetPosition();
        Reposition();
    }

    private LaboratoryTechEntry GetEntry(Tech tech)
    {
        // Matches by reference, so only the exact Tech instance passed to Init is found.
        return _techs.Find(item => ReferenceEquals(item.Tech, tech));
    }

    private void Invalidate()
    {
        UpdateEntryList();
        Caption.text = ModelGame.I.ServerData.GetPhrase("LaboratoryLabel");
    }

    private void OnModelTechTreeEvent(ModelTechTreeEvent msg)
    {
        if (msg.EventType == ModelTechTreeEvent.EventTypeE.Invalidate)
            Invalidate();
    }

    private void OnInstanceShopClick(GameObject sender)
    {
        ShopController.ShowInstance(false);
    }

    /// <summary>
    /// Pressing highlights the instance-shop entry and releasing restores it, using the same look
    /// as the tech entries.
    /// </summary>
    private void OnInstanceShopDown(GameObject sender)
    {
        LaboratoryTechEntry.Select(true, InstanceBox, InstanceFrame, InstanceEntryLabel);
    }

    private void OnInstanceShopUp(GameObject sender)
    {
        LaboratoryTechEntry.Select(false, InstanceBox, InstanceFrame, InstanceEntryLabel);
    }
}
