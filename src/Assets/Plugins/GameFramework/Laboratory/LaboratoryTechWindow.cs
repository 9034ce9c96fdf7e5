using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using Evolution.GameModel;
using Evolution.GameModel.Technologies;
using Evolution.Protocols.Game;
using ServerData;
using static ServerData.Item;
using Yarx;
using static Assets.Plugins.GameModel.Constants;
using Yarx.Collections;
using UnityEngine;

public class LaboratoryTechWindow: MonoBehaviour
{
	#region Constants

	/// <summary>
	/// Скорость перелистывания фона текстуры изобретения.
	/// </summary>
	public const float cScrollSpeed = -0.6f;

	#endregion

	#region Vars

	private CompositeDisposable _subscriptions;

	#endregion

	#region Properties

	/// <summary>
	/// Лаборатория, в которой выбрано текущее изобретение.
	/// </summary>
	internal ModelBuildingLaboratory Building { get; private set; }

	/// <summary>
	/// Базовый виджет информации об изобретении.
	/// </summary>
	public UILabel TechInfo;

	/// <summary>
	/// Лейбл с названием изобретения.
	/// </summary>
	public UILabel TechName;

	/// <summary>
	/// Картинка изобретения.
	/// </summary>
	public UISprite TechImage;

	/// <summary>
	/// Виджет фона информации об изобретении.
	/// </summary>
	public UISlicedSprite TechFrame;

	/// <summary>
	/// Корень виджетов условий.
	/// </summary>
	public Transform CondRoot;

	/// <summary>
	/// Лейбл информации об условиях изобретения.
	/// </summary>
	public UILabel CondLabel;

	/// <summary>
	/// Грид для виджетов условий.
	/// </summary>
	public UIGrid CondGrid;

	/// <summary>
	/// Корень виджетов исследования.
	/// </summary>
	public Transform ResearchRoot;

	public UIGrid PriceGrid;

	/// <summary>
	/// Корень кнопки исследования.
	/// </summary>
	public Transform PriceButtonRoot;

	public UISprite BgSprite;

	public UITexture BgLine;

	public UILabel ResearchTime;

	public GameObject CondPrefab;

	public GameObject CellPrefab;

	public Texture BgLineNorm;

	public Texture BgLineOk;

	/// <summary>
	/// Текущее выбранное изобретение.
	/// </summary>
	public Tech Tech { get; private set; }

	/// <summary>
	/// Изобретение, открытое в данном окне.
	/// </summary>
	public static Tech CurTech { get; private set; }

	#endregion

	#region MonoBehaviour overrides

	private void OnEnable()
	{
		// инициализация
		Init(CurTech);

		// подписки
		_subscriptions = new CompositeDisposable();
		_subscriptions.Add(CommandsStreams.Main.Subscribe<ModelTechTreeEvent>(OnModelTechTreeEvent));
		_subscriptions.Add(CommandsStreams.ResChan.Subscribe(OnResourceChange));
	}

	private void OnResourceChange(Dictionary<Tuple<TypeE>, Tuple<int, int>> obj)
	{
		// если выбрано окно резерча
		if (GUIController.I.CurrentGUI == GUIType.TechWindow)
		{
			Invalidate();
		}
	}

	private void OnDisable()
	{
		Utils.DisposeAndSetNull(ref _subscriptions);
	}

	#endregion

	#region Funcs

	private void Init(Tech tech)
	{
		Tech = tech;
		Building = LocationMapController.LastBuilding as ModelBuildingLaboratory;

		Invalidate();
	}

	private LaboratoryTechCondition AddCondition(int index, Condition condition)
	{
		// получение контрола записи условия
		LaboratoryTechCondition condEntryWidget = 
			index >= CondGrid.transform.childCount ? null : 
			CondGrid.transform.GetChild(index).GetComponent<LaboratoryTechCondition>();

		if (condEntryWidget == null)
		{
			//создание
			condEntryWidget = 
				Utils.MakeGameObj(CondPrefab, CondGrid.transform).GetComponent<LaboratoryTechCondition>();
		}

		// инициализация
		condEntryWidget.Init(condition);

		return condEntryWidget;
	}

	private bool UpdateConditions()
	{
		int widgetCount = 0;
		var explicitConds = Tech.GetExplicitConditions(SelectionType.All);
		for (var i = 0; i < explicitConds.Count; i++)
		{
			var cond = explicitConds[i];

			AddCondition(widgetCount++, cond);
		}

		int totalChildCount = CondGrid.transform.childCount;

		if (widgetCount < totalChildCount)
		{
			for (int i = widgetCount; i < totalChildCount; ++i)
			{
				var go = CondGrid.transform.GetChild(i).gameObject;
				go.SetActive(false);

				Destroy(go);
			}
		}

		CondGrid.Reposition();

		return widgetCount > 0;
	}

	private void Invalidate()
	{
		NpcController.Left.Init("Scientist");

		var techComplete = Tech.IsAllConditionsCompleted;

		var parentTechCond = Tech.GetTechConditions(-1, SelectionType.OnlyIncompleted).FirstOrDefault();
		var techParentBind = parentTechCond == null;

		Utils.StretchScreenSprite(BgSprite);

		TechInfo.text = Tech.Info;
		TechName.text = Tech.Title;
		
		if (techParentBind)
			CondLabel.text = ModelGame.I.ServerData.GetPhrase(
			  techComplete ? "TechConditionCompleted" : "TechConditionNotCompleted");
		else
		{
			try
			{
				CondLabel.text = Utils.F(
				  ModelGame.I.ServerData.GetPhrase("TechParentNotCompleted"), parentTechCond.TechName);
			}
			catch (Exception ex)
			{
				Utils.LogWarning(ex.Message);
			}
		}

		GameController.SetItemSprite(TechImage, Tech.Picture.GetIconNameFromGarbage());
		
		BgLine.mainTexture = techComplete ? BgLineOk : BgLineNorm;

		ResearchRoot.gameObject.SetActive(techParentBind && !Tech.Completed);
		CondGrid.gameObject.SetActive(techParentBind);

		var condRootActive = UpdateConditions();

		// если список условий не пуст или выбрано изобретение изнутри другого
		CondRoot.gameObject.SetActive(condRootActive || !techParentBind);

		BuildingPolygonController.SetPrice(Tech.ResearchPrice, PriceGrid, CellPrefab);

		var researchTime = Tech.ResearchTime;

		ResearchTime.text = 
			Utils.F("{0:D2}:{1:D2}:{2:D2}", (int)researchTime.TotalHours, researchTime.Minutes, researchTime.Seconds);

		Utils.SetSprite(TechFrame, techComplete ? "frame_green_big" : "frame_olive_big");
	}

	private void Update()
	{
		// получение дельты времени
		var dt = Time.deltaTime;

		// получение uvRect текущей текстуры
		var rect = BgLine.uvRect;

		// изменение смещения rect по x
		rect.x = (rect.x + cScrollSpeed * dt) % 1;

		// установка нового значения для текущей текстуры
		BgLine.uvRect = rect;
	}

	private void OnResearchClicked(GameObject sender)
	{
		if (Building.StartResearch(Tech, sender.transform))
		{
			GUIController.I.Back(false);
		}
	}

	private void OnModelTechTreeEvent(ModelTechTreeEvent msg)
	{
		if (msg.EventType == ModelTechTreeEvent.EventTypeE.CondCompleted && msg.Condition.Owner == Tech)
			Invalidate();
	}

	#endregion

	#region, static

	public static void Show(Tech tech)
	{
		CurTech = tech;

		GUIController.I.Switch(GUIType.TechWindow, false);
	}

	public static void Hide()
	{
		GUIController.I.Switch(GUIType.BuildingLaboratory, false);
	}

	#endregion
}
