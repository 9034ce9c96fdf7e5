/*
 * Shows the main building's income and capacity changes for the next level and lists the
 * location's buildings whose IsNone is true as a scrollable grid of build items. OnInit finds the
 * list panel and grid under the "items" child, then fills both parts; OnUpdateLevel refreshes them
 * again. Grid children are reused by position, missing ones are created from a prefab, and
 * leftovers are destroyed. Choosing build on an item closes this screen and moves the map camera
 * to that building.
 */
using System;
using Evolution;
using Evolution.GameModel;
using UnityEngine;
using Evolution.Protocols.Locations;
using ServerData;

public class BuildingBaseController : BuildingController
{
    internal static ModelBuilding GetBuilding()
    {
        var bb = ModelGame.I.CurrentLocation.Builder.GetBuilding(BuildingType.Main) as ModelBuilding;
        // Null when the main building is missing, is not a ModelBuilding, or has IsNone set, so
        // CheckState is true only for a real main building.
        return bb == null || bb.IsNone ? null : bb;
    }

    public static bool CheckState()
    {
        return GetBuilding() != null;
    }

    Transform _items;
    UIDraggablePanel _listPanel;
    UIGrid _listGrid;

    protected override void OnInit()
    {
        _items = transform.FindChild("items");
        _listPanel = _items.FindChild("list").GetComponent<UIDraggablePanel>();
        _listGrid = _items.FindChild("list/grid").GetComponent<UIGrid>();
		
        UpdateLevel();
        UpdateItems();
    }

    void ConstructItem(ModelBuilding building)
    {
        var go = Utils.MakeGameObj((GameObject)Utils.LoadResource("GUI/Building/BuildingItem"), null, string.Empty

);
        go.transform.parent = _listGrid.transform;
        go.transform.localPosition = Vector3.zero;
        go.transform.localScale = Vector3.one;
        go.transform.localRotation = Quaternion.identity;

        var comp = go.GetComponent<BuildingItemController>();
        comp.Init(building, _listPanel);

        // Every created item reports its build choice to OnBuild.
        comp.onBuild += OnBuild;
    }

    void UpdateLevel()
    {
        var capStr = string.Empty;
        var incStr = string.Empty;
        if (Model.NextLevel != null)
        {
            // The income change goes into capStr, which SetIncome receives, and the capacity
            // change goes into incStr for SetCapacity. Only positive values get a "+", so a change
            // of 0 prints "0" and -5 prints "-5".
            var capIncDelta = Model.ExtNextLevel.IncomeResourcePerHour - Model.ExtCurrentLevel.IncomeResourcePerHour;
            var capDelta = Model.ExtNextLevel.Capacity - Model.ExtCurrentLevel.Capacity;

            capStr = (capIncDelta <= 0 ? string.Empty : "+") + capIncDelta;
            incStr = (capDelta <= 0 ? string.Empty : "+") + capDelta;
        }

        SetIncome(Model.ExtCurrentLevel.Resource.Type, Model.ExtCurrentLevel.IncomeResourcePerHour.ToString(), capStr);
        SetCapacity(Model.ExtCurrentLevel.Resource.Type, Model.ExtCurrentLevel.Capacity.ToString(), incStr);
    }

    void UpdateItems()
    {
        var index = 0;

        // When the main building is not IsNormal, index stays 0 and the loop below removes every
        // existing item.
        if (Model.IsNormal)
        {
            foreach (var building in ModelGame.I.CurrentLocation.Builder.Buildings)
            {
                // Reuses the grid child at the same position when there is one.
                var item = (index >= _listGrid.transform.childCount) ? null : _listGrid.transform.GetChild(index).GetComponent<BuildingItemController>();
                // Only buildings with IsNone set are listed, and index advances only for them, so
                // grid positions match that filtered order.
                if (building != null && building.IsNone)
                {
                    if (item)
                    {
                        item.UpdateModel(building);
                    }
                    else
                    {
                        ConstructItem(building);
                    }
                    ++index;
                }
            }
        }

        for (var i = index; i < _listGrid.transform.childCount; ++i)
        {
            var obj = _listGrid.transform.GetChild(i);
            // Deactivated first so it disappears at once, because Destroy only takes effect at the
            // end of the frame.
            NGUITools.SetActive(obj.gameObject, false);
            UnityEngine.Object.Destroy(obj.gameObject);
        }

        _listGrid.repositionNow = true;
        _listGrid.Reposition();

    }

    void OnBuild(ModelBuilding model)
    {
        GUIController.I.Back();
        LocationMapController.I.MoveCamera(LocationMapController.I.GetBuildingPos(model), false);
    }

    /// <summary>
    /// The base Model cast to ModelBuildingBase; null if it is of another type.
    /// </summary>
    internal ModelBuildingBase Model
    {
        get
        {
            return base.Model as ModelBuildingBase;
        }
    }

    protected override void OnUpdateLevel()
    {
        UpdateLevel();
        UpdateItems();
    }
}
