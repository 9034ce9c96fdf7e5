/*
 * Drives the location's clearing panel, which shows a boss preview, one label per non-boss unit
 * group (dead or alive) and a status line over a background sized to fit. OnEnable captures the
 * current location, hides the widgets and subscribes to LocationModelChanged, and each message
 * hides the widgets again. OnDisable undoes all of this. CreateButtons builds the labels from a
 * ModelLocation, sizes the background and shifts the grid. Clicking the boss selects its unit on
 * the map and moves the camera to it.
 */
using System;
using System.Collections.Generic;
using Evolution.GameModel;
using Evolution.Protocols.Locations;
using Evolution.Util;
using UnityEngine;
using Assets.Plugins.Common;
using Assets.Plugins.GameModel;
using ServerData;


public class LocationZachistkaController : MonoBehaviour
{
	public UISprite BossPreviewSprite;
    public GameObject Background;
	public GameObject ProtoDead;
	public GameObject ProtoLive;

	const string BotLabelName = "bot_label";

	Yarx.CompositeDisposable _subscriptions;

	public UIGrid Grid;

	private Vector3 _gridStartPos;
	private float _gridStep;

	private ModelLocation _currentLocation;

	private void Awake()
	{
		_gridStartPos = Grid.transform.localPosition;
		// The grid's X scale serves as the per-label step used to shift the grid in CreateButtons.
		_gridStep = Grid.transform.localScale.x;
	}

	void OnEnable()
	{
		_currentLocation = ModelGame.I.CurrentLocation;
		LocationChanged();

		UpdateBossText();

		_subscriptions = new Yarx.CompositeDisposable();
		// The subscription is disposed in OnDisable, so it only lives while the panel is enabled.
		_subscriptions.Add(CommandsStreams.Main.Subscribe<LocationModelChanged>(OnLocationModelChanged));
	}

	void OnDisable()
	{
		Utils.DisposeAndSetNull(ref _subscriptions);
		_currentLocation = null;

		gameObject.ShowWidgetsRecursively(false);
	}

	private void UpdateBossText()
	{
		Transform tr = Utils.FindChildByName(this.transform, "Label");
		if (tr != null)
		{
			tr.GetComponent<UILabel>().text = ModelGame.I.ServerData.GetPhrase("Boss");
		}
	}

	void DestroyAllButtons()
	{
		if (Grid == null)
			return;
		var buttonsToDestroy = new List<GameObject>();

		// Children are collected first and destroyed afterwards, so the grid's children are not
		// changed while being enumerated. Only objects named BotLabelName are removed.
		foreach (Transform child in Grid.transform)
		{
			if (child.gameObject.name == BotLabelName)
			{
				buttonsToDestroy.Add(child.gameObject);
			}
		}

		foreach (var button in buttonsToDestroy)
		{
			Destroy(button);
		}
	}

	private GameObject CreateBotLabel(GameObject proto)
	{
		var newObj = Utils.MakeGameObj(proto, null, string.Empty, true);
		newObj.GetComponent<UISprite>().depth = 1;

		// The fixed name is what lets DestroyAllButtons find this label later.
		newObj.name = BotLabelName;
		newObj.transform.parent = Grid.transform;
		newObj.transform.localPosition = Vector3.zero;
		newObj.transform.localScale = Vector3.one;
		return newObj.gameObject;
	}

	private void UpdateStatusText(string text)
	{
		var tr = Utils.FindChildByName(this.transform, "StatusLabel");
		if (tr == null)
			return;
		
		var label = tr.GetComponent<UILabel>();
		
		// Puts the label at the background's left edge, since the background's width is its X
		// scale.
		tr.localPosition = new Vector3(Background.transform.localScale.x / -2 , tr.localPosition.y);
		
		label.text = text;
		
		
		var printedSize = label.font.CalculatePrintedSize(text, true, UIFont.SymbolStyle.None);
	    printedSize.x = printedSize.x*label.transform.localScale.x;

		var tr2 = Utils.FindChildByName(this.transform, "StatusLableBlack");
		if (tr2 != null)
		{
			tr2.localPosition = tr.localPosition;
			// The black backing is as wide as the printed text in local units plus 20 of padding.
			tr2.transform.localScale = new Vector3(printedSize.x + 20, tr2.transform.localScale.y, 1);
		}
	    
	}

	private void CreateButtons(ModelLocation model)
	{
		int bossNum = 0;

		bool hasBoss = false;
		for (int i = 0; i < model.UnitGroups.Count; i++)
		{
			ModelLocation.UnitGroupData ug = model.UnitGroups[i];
			if (ug.IsDead && !ug.IsBoss)
			{
			    // Despite the variable name, this counts dead groups that are not the boss.
			    ++bossNum;
			}

		    if (ug.IsBoss)
		    {
		        hasBoss = true;
		        string botPreview = "boss";
		        // The preview comes from the first bot of Boss type. If there is none, "boss" is
		        // used, which is also the fallback name given to GetIconNameFromGarbage.
		        for (int j = 0; j < ug.UnitsGroup.GroupId.Bots.Length; j++)
		        {
		            if (ug.UnitsGroup.GroupId.Bots[j].Type == UnitInGroup.TypeE.Boss)
		            {
		                botPreview = ug.UnitsGroup.GroupId.Bots[j].Bot.Preview;
		                break;
		            }
		        }

		        var image = botPreview.GetIconNameFromGarbage("boss");
		        BossPreviewSprite.SetSprite(image, false);
		    }
		}

		// The boss group gets no label, so it is excluded from the count.
		var totalBots = model.UnitGroups.Count;
		if (hasBoss)
		    --totalBots;

		for (int i = 0; i < bossNum; i++)
		{
            CreateBotLabel(ProtoDead);

		}
		for (int i = 0; i < totalBots - bossNum; i++)
		{
            CreateBotLabel(ProtoLive);
		}
	    
        
	    bool isClearedFromBoss = true;
		
		// Each dead or live label adds its prototype's width, plus 200, and the total is clamped
		// to 400..600. For example, with both widths at 30, 2 dead and 3 live labels give 350,
		// which is raised to 400.
		var labelWidth = bossNum * ProtoDead.transform.localScale.x +
		                 (totalBots - bossNum) * ProtoLive.transform.localScale.x + 200;
		
		if (labelWidth < 400)
			labelWidth = 400;
		if (labelWidth > 600)
			labelWidth = 600;
		
		Background.transform.localScale = new Vector3(labelWidth, Background.transform.localScale.y, 1);
		UpdateStatusText(ModelGame.I.ServerData.GetPhrase(!isClearedFromBoss ? "Zachistka" : "FightWithBoss"));

		// The grid is shifted left by one step per label after the first, e.g. 4 labels move it 3
		// steps.
		Grid.transform.localPosition = new Vector3(_gridStartPos.x - _gridStep * (totalBots - 1) , _gridStartPos.y, _gridStartPos.z);
        
	    // The grid is repositioned through Utils.StartDelayedCoroutine with a zero delay rather
	    // than immediately.
	    Utils.StartDelayedCoroutine(this, 0, () => Grid.Reposition());
	}

	private int GetBossIndexOnLocation()
	{
		// Returns -1 when the location has no boss group. _currentLocation is only set while the
		// panel is enabled.
		return _currentLocation.UnitGroups.FindIndex(unit => unit.IsBoss);
	}

	private void LocationChanged()
	{
		gameObject.ShowWidgetsRecursively(false);
	}

	void OnLocationModelChanged(LocationModelChanged msg)
	{
		LocationChanged();
	}

    void OnBossClick(GameObject sender)
    {
        int bossId = GetBossIndexOnLocation();
        // Nothing happens when there is no boss group or the map has no unit at that index.
        if (bossId != -1)
        {
            var bot = LocationMapController.I.GetUnitByIndexOnLocation(bossId);
            if (bot != null)
            {
                LocationMapController.I.SelectActor(bot);
                LocationMapController.I.MoveCamera(bot.transform.localPosition, false);
            }
        }
    }
}
