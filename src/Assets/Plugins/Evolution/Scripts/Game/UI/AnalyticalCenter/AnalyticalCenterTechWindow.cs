/*
 * Shows one analytical-center technology: its title, description, marker sprites, condition rows,
 * research price and time, plus research and bot-info buttons. Show stores the technology in the
 * static CurTech and pushes the window. OnEnable then passes CurTech to Init, takes the last
 * building from the location map, and subscribes to tech-tree and resource streams, both of which
 * lead to Invalidate. Invalidate rebuilds the whole view each time and reuses condition rows,
 * while Update scrolls the background strip every frame.
 */
using System.Collections.Generic;
using Assets.Plugins.Evolution.Protocols;
using static Assets.Plugins.GameModel.Constants;
using Evolution;
using Evolution.GameModel;
using Evolution.GameModel.Technologies;
using Evolution.Protocols.Game;
using Evolution.Util;
using ServerData;
using static ServerData.Item;
using static ServerData.Technology;
using UnityEngine;
using Yarx;
using System;
using DiscoveryAnalyticalCenter = ServerData.Technology.DiscoveryAnalyticalCenter;

public class AnalyticalCenterTechWindow : MonoBehaviour
{
	public const float cScrollSpeed = -0.6f;
	
	private CompositeDisposable _subscriptions;
	internal ModelBuildingAnalyticalCenter Building { get; private set; }
	public Tech Tech { get; private set; }
#region Unity inspector fields
	public static Tech CurTech { get; private set; }
	public UILabel TechInfo;
	public UILabel TechName;
	public UISprite TechImage;
	public UISlicedSprite TechFrame;
	public Transform CondRoot;
	public UILabel CondLabel;
	public UIGrid CondGrid;
	public Transform ResearchRoot;
	public UIGrid PriceGrid;
	public Transform PriceButtonRoot;
	public UITexture BgLine;
	public UILabel ResearchTime;
	public GameObject CondPrefab;
	public GameObject CellPrefab;
	public Texture BgLineNorm;
	public Texture BgLineOk;
	public UISprite[] Blood;
#endregion

#region Monobehavior
	/// <summary>
	/// CurTech must be set before the push, because OnEnable reads it when the window becomes
	/// active.
	/// </summary>
	public static void Show(Tech tech)
	{
		CurTech = tech;
		GUIController.I.Push(GUIType.AnalyticalCenterTechWindow);
	}

	public static void Hide()
	{
		GUIController.I.Switch(GUIType.BuildingAnalyticalCenter);
	}
	
	/// <summary>
	/// Init runs before subscribing, so the first draw uses the tech stored by Show. The
	/// subscriptions are disposed again in OnDisable.
	/// </summary>
	void OnEnable()
	{
		Init(CurTech);
		_subscriptions = new CompositeDisposable();
		_subscriptions.Add(CommandsStreams.Main.Subscribe<ModelTechTreeEvent>(OnModelTechTreeEvent));
		_subscriptions.Add(CommandsStreams.ResChan.Subscribe(OnResourceChange));
	}

	private void OnResourceChange(Dictionary<Tuple<Item.TypeE>, Tuple<int, int>> obj)
	{
		// Resource changes cause a redraw only while this window is the current GUI.
		if (GUIController.I.CurrentGUI == GUIType.AnalyticalCenterTechWindow)
		{
			Invalidate();
		}
	}

	void OnDisable()
	{
		Utils.DisposeAndSetNull(ref _subscriptions);
	}
#endregion Monobehavior

	void Init(Tech tech)
	{
		Tech = tech;
		Building = LocationMapController.LastBuilding as ModelBuildingAnalyticalCenter;
		Invalidate();
	}

	/// <summary>
	/// Reuses the child row at index when it exists and carries a LaboratoryTechCondition,
	/// otherwise instantiates CondPrefab under the grid. Either way the row is re-initialised with
	/// condition.
	/// </summary>
	LaboratoryTechCondition AddCondition(int index, Condition condition)
	{
		var gc = index >= CondGrid.transform.childCount ? null : CondGrid.transform.GetChild(index).GetComponent<LaboratoryTechCondition>();
		if (gc == null)
		{
			gc = CondPrefab.MakeGameObj(CondGrid.transform).GetComponent<LaboratoryTechCondition>();
		}
		gc.Init(condition);
		return gc;
	}


	/// <summary>
	/// Fills rows from 0 upward with the explicit conditions, removes rows left over from a
	/// previous draw, and returns whether any condition exists. Example: 5 old rows and 3
	/// conditions reuse rows 0 to 2 and remove rows 3 and 4.
	/// </summary>
	bool UpdateConditions()
	{
		var totalCondCount = 0;

		var lCondition = Tech.GetExplicitConditions(SelectionType.All);
		for (int i = 0; i < lCondition.Count; i++)
		{
			var condition = lCondition[i];
			AddCondition(totalCondCount++, condition);
		}

		var existingCount = CondGrid.transform.childCount;
		if (totalCondCount < existingCount)
		{
			for (int v = totalCondCount; v < existingCount; v++)
			{
				var dest = CondGrid.transform.GetChild(v).gameObject;
				// Destroy only takes effect at the end of the frame, so the row is deactivated
				// first to hide it at once.
				dest.SetActive(false);
				Destroy(dest);
			}
		}
		CondGrid.Reposition();
		return totalCondCount > 0;
	}


	void Invalidate()
	{
		NpcController.Left.Init("Scout", false);

		var isAllTechCompleted = Tech.IsAllConditionsCompleted;
		var incompletedTechs = Tech.GetTechConditions(-1, SelectionType.OnlyIncompleted);
		var incompletetTech = incompletedTechs.Count > 0 ? incompletedTechs[0]  : null; 
		// True only when the list of incomplete tech conditions is empty.
		var hasAnyIncompetedTech = incompletetTech == null;

			foreach (var e in Blood)
			{
				e.gameObject.SetActive(false);
			}

		int spriteIndex = 0;
		
			// Each typed technology gets a phrase and a count of Blood markers to switch on (1 to
			// 3). None uses the tech's own info and leaves every marker off.
			switch (Tech.AnalyticalCenterTech)
			{
				case DiscoveryAnalyticalCenter.TechTypeE.critUpgrade:
					TechInfo.text =
						ModelGame.I.ServerData.GetPhrase("VulnerabilityDescType1");
					spriteIndex = 1;
					break;
				case DiscoveryAnalyticalCenter.TechTypeE.sniperShotDamage:
					TechInfo.text =
						ModelGame.I.ServerData.GetPhrase("VulnerabilityDescType2");
					spriteIndex = 2;
					break;
				case DiscoveryAnalyticalCenter.TechTypeE.botKindDamage:
					TechInfo.text =
						ModelGame.I.ServerData.GetPhrase("VulnerabilityDescType3");
					spriteIndex = 3;
					break;
				case DiscoveryAnalyticalCenter.TechTypeE.None:
					TechInfo.text = Tech.Info;
					break;
			}

		for (int i = 0; i < spriteIndex; i++)
		{

			Blood[i].gameObject.SetActive(true);
		}
		
		TechName.text = Tech.Title;
		CondLabel.text = ModelGame.I.ServerData.GetPhrase("AnalyticalCenterConditionLabel");

		
			
		GameController.SetItemSprite(TechImage, Tech.AnalyticalCenterBotPicture.GetIconNameFromGarbage());
		BgLine.mainTexture =  isAllTechCompleted? BgLineOk : BgLineNorm;
		ResearchRoot.gameObject.SetActive(hasAnyIncompetedTech && !Tech.Completed && Tech.IsCanBeLearned);

		CondGrid.gameObject.SetActive(hasAnyIncompetedTech);
		var somethingConds = UpdateConditions();
		CondRoot.gameObject.SetActive(somethingConds || !hasAnyIncompetedTech);


		BuildingPolygonController.SetPrice(Tech.ResearchPrice, PriceGrid, CellPrefab);
		var ts = Tech.ResearchTime;
		// Hours come from TotalHours, so they do not wrap at a day. For example, 26 h 5 min 3 s
		// prints as 26:05:03.
		ResearchTime.text = Utils.F("{0:D2}:{1:D2}:{2:D2}", (int)ts.TotalHours, ts.Minutes, ts.Seconds);
		Utils.SetSprite(TechFrame, "frame_green_big");
	}

	void Update()
	{
		float delta = Time.deltaTime;
		Rect uvrect = BgLine.uvRect;
		// Scrolls the strip left. C# % keeps the sign, so x stays in (-1, 0]. From -0.99 with
		// delta 0.05, x becomes -1.02 % 1 = -0.02.
		uvrect.x = (uvrect.x + cScrollSpeed * delta) % 1;
		BgLine.uvRect = uvrect;
	}


	void OnResearchClicked(GameObject sender)
	{
		// StartResearch reports success. Only then does the window step back twice through the GUI
		// stack.
		if (Building.StartResearch(Tech, sender.transform))
		{
			GUIController.I.Back(true);
			GUIController.I.Back(false);
		}
	}

	void OnBotInfoClick(GameObject sender)
	{
		// Builds enemy parameters for the tech's bot on the right arena side and opens the player
		// info view with them.
		var uai = ModelGame.I.GenerateParamsForPvPEnemies(ArenaSideE.Right, Tech.AnalyticalCenterBotKind.Bot, 0);
		ModelGame.I.InfoViewerData = new Assets.Plugins.Evolution.Protocols.PlayerInfoViewerData(new[] { uai });
		GameController.I.FireGotoPlayerInfoView();
	}


	private void OnModelTechTreeEvent(ModelTechTreeEvent msg)
	{
		// Redraws only when a completed condition belongs to the tech being shown.
		if (msg.EventType == ModelTechTreeEvent.EventTypeE.CondCompleted && msg.Condition.Owner == Tech)
		{
			Invalidate();
		}
	}
}
