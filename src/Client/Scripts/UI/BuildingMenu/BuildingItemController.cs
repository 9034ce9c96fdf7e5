/*
 * Drives one building entry in a build menu. Init caches the child widgets and routes the build
 * button's click to OnButtonClick, then UpdateModel fills the name, description, icon, button look
 * and cost grids from a ModelBuilding. The static helpers rebuild a grid's cells from prefabs
 * under the building GUI path. FillCostGrid shows the needed-building condition when there is one,
 * and the resource price only when there is none. A successful StartBuild raises onBuild with the
 * current model.
 */
using System;
using Assets.Plugins.Evolution.GUI.Location;
using Assets.Plugins.GameModel;
using ServerData;
using UnityEngine;
using BuildingType = Evolution.GameModel.BuildingType;
using ModelBuilding = Evolution.GameModel.ModelBuilding;
using Math = System.Math;
using Random = System.Random;

public class BuildingItemController : MonoBehaviour
{
    private const string GUIPath = "GUI/Building/";

	/// <summary>
	/// Raised only when the sender is the build button, the building is open and StartBuild returns
	/// true.
	/// </summary>
	internal event Action<ModelBuilding> onBuild;

    internal ModelBuilding model { get; private set; }
    private UIButton _build;
    private UIGrid _resGrid;
    private UIGrid _condGrid;

    private UILabel _labelName;
    private UILabel _labelCost;
    private UILabel _labelDesc;
    private UISprite _icon;


    public static GameObject CreateResCell(string iconName, UIGrid grid, string name)
    {
        var cell = Utils.MakeGameObj(
            (GameObject)Utils.LoadResource(GUIPath + iconName), null, string.Empty);
        cell.name = name;
        cell.transform.parent = grid.transform;
        cell.transform.localPosition = Vector3.zero;
        cell.transform.localScale = Vector3.one;
        cell.transform.localRotation = Quaternion.identity;

        return cell;
    }

    /// <summary>
    /// Text overload: the value is shown as given, with the bonus appended in green when it is
    /// non-empty; the build-time cell uses it.
    /// </summary>
    public static void SetResCellData(GameObject gameObj, Item.TypeE type, string value, string bonus)
    {
		string iconName = ItemTypeToIcons.TypeToIcoName_64x68(type);
        Transform t = gameObj.transform;

        UISprite s = t.FindChild("ico").GetComponent<UISprite>();
        s.spriteName = iconName;
        s.MakePixelPerfect();

		if (bonus != string.Empty)
		{
			value += Constants.GreenTextColorString + "+" + bonus + "[-]";
		}
        UILabel l = t.FindChild("value").GetComponent<UILabel>();
        l.text = value;
    }

    /// <summary>
    /// Count overload: the amount turns red when the warehouse holds fewer of that type than value,
    /// so a price of 50 with 30 stored shows a red 50, while 30 with 50 stored stays plain.
    /// </summary>
    public static void SetResCellData(GameObject gameObj, Item.TypeE type, int value, string bonus)
    {
		string iconName = ItemTypeToIcons.TypeToIcoName_64x68(type);
        Transform t = gameObj.transform;

        UISprite s = t.FindChild("ico").GetComponent<UISprite>();
        s.spriteName = iconName;
        s.MakePixelPerfect();

		string valStr = (ModelGame.I.Warehouse.GetCountableByType(type).Count.CurrentValue < value) ? 
			(Constants.RedTextColorString +value + "[-]") : value.ToString();

		if (bonus != string.Empty)
		{
			valStr += Constants.GreenTextColorString + "+" + bonus + "[-]";
		}
        UILabel l = t.FindChild("value").GetComponent<UILabel>();
        l.text = valStr;
    }

    internal static bool FillResourcesGrid(ModelBuilding model, UIGrid grid, bool onlyClean, bool setTime)
    {
        foreach (Transform cell in grid.transform)
        {
            // Deactivating hides each old cell at once, because Unity's Destroy only takes effect
            // later in the frame.
            NGUITools.SetActive(cell.gameObject, false);
            Destroy(cell.gameObject);
        }

        // With onlyClean the grid is just emptied and false is returned.
        if (onlyClean)
            return false;

        int num = 0;

        if (model.TotalBuildTime > 0)
        {

            if (setTime)
            {
                TimeSpan tSpan = new TimeSpan(0, 0, (int)model.TotalBuildTime);
                // Only hours and minutes are read, so whole days are dropped: 90061 seconds (1
                // day, 1 h, 1 min, 1 s) shows as 1 h 1 min.
                int hours = tSpan.Hours;
                int min = tSpan.Minutes;
                string time = string.Format(ModelGame.I.ServerData.GetPhrase("BuildTimeHMShort"), hours,min);

                // num numbers the cells cell0, cell1 and so on, with the time cell first and then
                // one cell per price entry in BuildPrice order.
                var cell = CreateResCell("ItemResCell", grid, "cell" + (num++));
                SetResCellData(cell, Item.TypeE.Time, time, string.Empty);
            }
        }

        

        foreach (var p in model.BuildPrice)
        {
            var cell = CreateResCell("ItemResCell", grid, "cell" + (num++));
            SetResCellData(cell, p.Item1.Type, p.Item2, string.Empty);
        }

		grid.gameObject.SetLayerRecursively(LayerMask.NameToLayer("GUI_01"));

        grid.Reposition();
        grid.repositionNow = true;
        return grid.transform.childCount > 0;
    }

	internal static bool FillCondGrid(ModelBuilding model, UIGrid grid, bool onlyClean)
	{
        foreach (Transform cell in grid.transform)
        {
            NGUITools.SetActive(cell.gameObject, false);
            Destroy(cell.gameObject);
        }

        if (onlyClean)
            return false;

        // A null title means there is no prerequisite, so the grid stays empty and the method
        // returns false.
        var condition = model.NeededBuildingTitle;

        int num = 0;
		if (condition != null)
		{
			var cell = CreateResCell("ItemCondCell", grid, "cell" + (num++));
			cell.transform.FindChild("label").GetComponent<UILabel>().text = condition;
		}

		grid.Reposition();
        grid.repositionNow = true;
        return condition != null;
	}

    internal static void FillCostGrid(ModelBuilding model, UIGrid resGrid, UIGrid condGrid)
	{
		bool hasConds = FillCondGrid(model, condGrid, false);
		// Conditions are filled first. When one exists, the resource grid is only cleared, so a
		// locked building shows its requirement instead of its price.
		FillResourcesGrid(model, resGrid, hasConds, true);
	}

    /// <summary>
    /// This must run before UpdateModel, which uses the cached widgets. Each child named here must
    /// exist under this object.
    /// </summary>
    internal void Init(ModelBuilding model, UIDraggablePanel panel)
    {
        _build = transform.Find("build").GetComponent<UIButton>();
        var msgList = _build.GetComponent<UIButtonMessage>();
        // UIButtonMessage invokes the method by name on this object, which is how the private
        // OnButtonClick receives clicks.
        msgList.functionName = "OnButtonClick";
        msgList.target = gameObject;

        _resGrid = transform.Find("resGrid").GetComponent<UIGrid>();
        _condGrid = transform.Find("condGrid").GetComponent<UIGrid>();

        _labelName = transform.Find("labelName").GetComponent<UILabel>();
        _labelCost = transform.Find("labelCost").GetComponent<UILabel>();
        _labelDesc = transform.Find("labelDesc").GetComponent<UILabel>();
        _icon = transform.Find("icon").GetComponent<UISprite>();

        UpdateModel(model);
    }

    private void OnButtonClick(GameObject sender)
    {
        if (sender == _build.gameObject && model.IsOpen && model.StartBuild(sender))
        {
			if (onBuild != null)
				onBuild(model);
		}
    }

    internal void UpdateModel(ModelBuilding model)
    {
        this.model = model;

        _labelName.text = model.Title;
        _labelDesc.text = model.Description;

        _icon.spriteName = model.IconName;

        // IsOpen decides the button's enabled state, its sprite and text colour, and whether the
        // cost label reads as a price or a condition.
        _build.isEnabled = model.IsOpen;

        //--- Buttons state ---
        if (_build.isEnabled)
        {
            _build.GetComponentInChildren<UISlicedSprite>().spriteName = "button_green";
            _build.GetComponentInChildren<UILabel>().color = Constants.GreenTextColorRGBA;
        }
        else
        {
            _build.GetComponentInChildren<UISlicedSprite>().spriteName = "button_gray";
            _build.GetComponentInChildren<UILabel>().color = Constants.GrayTextColorRGBA;
        }


        //--- Butons text ---
        var labelBuild = _build.transform.FindChild("Label").GetComponent<UILabel>();
        // A ViewedLevel of 1 or less shows the construct phrase; 2 and above shows the improve
        // phrase.
        labelBuild.text = ModelGame.I.ServerData.GetPhrase(model.ViewedLevel <= 1 ? "CtorBuild" : "BuildImprove");
        
        _labelCost.text = ModelGame.I.ServerData.GetPhrase(model.IsOpen ? "BuildCost" : "BuildCondition");
        FillCostGrid(model, _resGrid, _condGrid);
	}
}
