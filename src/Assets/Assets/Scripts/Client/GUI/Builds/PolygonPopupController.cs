/*
 * A modal popup that shows one thing per opening: a unit in training, a bot for hire, a workshop,
 * factory, supply or Zrk product, a laboratory or analytical center research, a store buff, an
 * item, or a building that can be repaired. Each typed Init overload first calls the generic Init,
 * which clears every model property, fills the shared picture, title, description and price label,
 * and renews the subscriptions. The overload then stores its own model and subscribes to that
 * model's event stream. Update and OnCompleteClick act on whichever model property is non-null,
 * and the event handlers close the modal when the tracked work ends.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using static Assets.Plugins.GameModel.Constants;
using Evolution.GameModel;
using static Evolution.GameModel.LocationNpc;
using Evolution.GameModel.Technologies;
using Evolution.Protocols.Game;
using Evolution.Protocols.Locations;
using Evolution.Util;
using ServerData;
using UnityEngine;
using Yarx;
using Yarx.Collections;

public class PolygonPopupController : ModalControllerBase
{
	#region Fields

	/// <summary>
	/// Format string for the complete button's label. When a price is given, its icon-plus-amount
	/// text fills the {0} slot; otherwise the template is shown as it is. It is kept in a field so
	/// UpdateTimeText can rebuild the label every frame.
	/// </summary>
	private string _priceTemplate = string.Empty;

	/// <summary>
	/// Cancel button position and sprite scale as they were in Awake. Every Init restores them, so
	/// each opening starts from that layout.
	/// </summary>
	private Vector3 _cancelPos;

	private Vector3 _cancelScale;

	/// <summary>
	/// Subscriptions for the current opening. Init replaces them and OnDisable disposes them, so no
	/// handler outlives the popup's active period.
	/// </summary>
	private CompositeDisposable _subscriptions;

	public UISprite UnitSprite;

	public UILabel UnitName;

	public UISprite UnitRank;

	public Transform FrameRoot;

	public UILabel UnitDesc;

	public UILabel UnitTime;

	public UIGrid UnitPriceGrid;

	public Transform CancelButton;

	public UILabel CancelLabel;

	public UISprite CancelSprite;

	public UILabel CompleteLabel;

	public Transform CompleteButton;

	public UISprite CompleteSprite;

	public Transform TapButton;

	public UIAtlas ItemsAtlas;

	public UIAtlas UnitAtlas;

	public UIAtlas BuildingAtlas;

	public UIAtlas LocAtlas;

	public UIFont Font24;

	public UIFont Font32;

	public GameObject CellItem;

	/// <summary>
	/// The generic Init nulls every one of these model properties, and each typed overload then
	/// sets its own. This leaves the non-null property to decide what Update shows and what the
	/// complete button does.
	/// </summary>
	internal ModelBuildingPolygon Model { get; private set; }

	internal ModelBuildingWorkshop Workshop { get; private set; }

	internal ModelBuildingLaboratory Laboratory { get; private set; }

	internal ModelBuildingAnalyticalCenter AnalyticalCenter { get; private set; }

	internal ModelBuildingFactory Factory { get; private set; }

	internal ModelBuildingSupply Supply { get; private set; }

	internal ModelBuildingZrk Zrk { get; private set; }

	internal ModelBuilding Building { get; private set; }

	internal StoreGood Baff { get; private set; }

	public NpcBot Bot { get; private set; }

	public Item Item { get; private set; }
	
	#endregion

	private void Awake()
	{
		// Captured before any Init runs, so the values reflect the layout as authored.
		_cancelPos = CancelButton.transform.localPosition;
		_cancelScale = CancelSprite.transform.localScale;
	}

	/// <summary>
	/// Shared setup for every kind of popup. A null price shows priceTpl verbatim, a null descPrice
	/// hides the price grid, and an empty rank hides the rank sprite. The typed overloads call this
	/// first and may then override anything it set, such as the sprite, the timer or the button
	/// visibility.
	/// </summary>
	internal void Init(
		string pic, 
		string name, 
		string rank, 
		Tuple<Item, int> price, 
		string priceTpl, 
		string desc, 
		IEnumerable<Tuple<Item, int>> descPrice, 
		UIAtlas iconAtlas, 
		UIFont descFont
		)
	{
		// Clearing every model here stops a model left over from a previous opening from being
		// picked up by Update or OnCompleteClick.
		Model = null;
		Bot = null;
		Workshop = null;
		Baff = null;
		Laboratory = null;
		Factory = null;
		Supply = null;
		Zrk = null;
		Building = null;
		Item = null;
		AnalyticalCenter = null;
		_priceTemplate = priceTpl;
		UnitSprite.atlas = iconAtlas;
		Utils.SetSprite(UnitSprite, pic);
		UnitName.text = name;
		UnitName.MakePixelPerfect();
		UnitRank.enabled = rank != string.Empty;
		if (rank != string.Empty)
		{
			Utils.SetSprite(UnitRank, rank);
			var localPosition = UnitRank.transform.localPosition;
			// Places the rank icon 20 units left of the name's left edge. With the name at x 0 and
			// a text width of 200, the rank goes to 0 - 100 - 20 = -120.
			localPosition.x = UnitName.transform.localPosition.x - UnitName.TextWidth / 2f - 20f;
			UnitRank.transform.localPosition = localPosition;
		}
		if (price != null)
		{
			// Builds the price text from the item's icon followed by the amount, and inserts it
			// into the template's {0} slot.
			var itemStr = ResourceCounterController.GetItemIcon(price.Item1) + price.Item2;
			CompleteLabel.text = Utils.F(_priceTemplate, itemStr);
		}
		else
		{
			CompleteLabel.text = _priceTemplate;
		}
		UnitDesc.font = descFont;
		UnitDesc.MakePixelPerfect();
		UnitDesc.text = desc;
		if (descPrice != null)
		{
			UnitPriceGrid.gameObject.SetActive(true);
			BuildingPolygonController.SetPrice(descPrice, UnitPriceGrid, CellItem, null, true, ColorsNames.Snow);
		}
		else
		{
			UnitPriceGrid.gameObject.SetActive(false);
		}
		// The timer is hidden by default. Overloads that track a countdown turn it back on after
		// this call.
		UnitTime.enabled = false;
		CompleteButton.gameObject.SetActive(true);
		FrameRoot.gameObject.SetActive(false);
		TapButton.gameObject.SetActive(false);
		CancelButton.gameObject.SetActive(true);
		CancelButton.transform.localPosition = _cancelPos;
		CancelSprite.transform.localScale = _cancelScale;
		// The old subscriptions are disposed before new ones are made, so calling Init again while
		// the popup is already active does not keep the previous model's handler subscribed.
		Utils.DisposeAndSetNull(ref _subscriptions);
		_subscriptions = new CompositeDisposable();
		_subscriptions.Add(CommandsStreams.Main.Subscribe<TutorialStart>(OnTutorialStart));
	}

	internal void Init(ModelBuildingPolygon model)
	{
		Init(
			model.TrainUnit.Picture, 
			model.TrainUnit.Rank.Title, 
			model.TrainUnit.Rank.Icon, 
			model.CompleteTrainPrice, 
			ModelGame.I.ServerData.GetPhrase("SearchAcceleratePVP"), 
			ModelGame.I.ServerData.GetPhrase("TrainComplete"), 
			null, 
			UnitAtlas, 
			Font32
		);
		Model = model;
		UnitTime.enabled = true;
		_subscriptions.Add(CommandsStreams.Main.Subscribe<BuildingPolygonEvent>(OnBuildingPolygonEvent));
	}

	internal void Init(NpcBot bot)
	{
		// The template is the phrase with {0} appended, so the recruit price follows the "Hire"
		// text. The rank icon comes from the local player's first rank, not from the bot.
		Init(
			bot.Player.Picture.GetIconNameFromGarbage(), 
			bot.Player.Title, 
			ModelGame.I.Player.GetFirstRank().Icon, 
			bot.RecruitPrice, 
			ModelGame.I.ServerData.GetPhrase("Hire") + "{0}", 
			bot.Player.Desc, 
			null, 
			UnitAtlas, 
			Font24
		);
		Bot = bot;
	}

	internal void Init(ModelBuildingWorkshop model)
	{
		var it = model.CurProduct.WorkshopItem.Item;
		Init(
			it.Picture.GetIconNameFromGarbage(), 
			it.Title, 
			string.Empty, 
			model.CompleteProducePrice, 
			ModelGame.I.ServerData.GetPhrase("SearchAcceleratePVP"), 
			ModelGame.I.ServerData.GetPhrase("ProduceComplete"), 
			null, 
			ItemsAtlas, 
			Font32);
		Workshop = model;
		UnitTime.enabled = true;
		_subscriptions.Add(CommandsStreams.Main.Subscribe<BuildingWorkshopEvent>(OnBuildingWorkshopEvent));
	}

	internal void Init(ModelBuildingLaboratory model)
	{
		// An empty picture is passed here because the generic Init would set the sprite the usual
		// way. The tech picture is set afterwards through GameController.SetItemSprite instead.
		Init(
			string.Empty, 
			model.CurTech.Title, 
			string.Empty, 
			model.CompleteTechPrice, 
			ModelGame.I.ServerData.GetPhrase("SearchAcceleratePVP"),
			ModelGame.I.ServerData.GetPhrase("ResearchComplete"), 
			null, 
			ItemsAtlas, 
			Font32
		);
		GameController.SetItemSprite(UnitSprite, model.CurTech.Picture.GetIconNameFromGarbage());
		Laboratory = model;
		UnitTime.enabled = true;
		_subscriptions.Add(CommandsStreams.Main.Subscribe<BuildingLaboratoryEvent>(OnBuildingLaboratoryEvent));
	}

	internal void Init(ModelBuildingAnalyticalCenter model)
	{
		Init(
			string.Empty, 
			model.CurTech.Title, 
			string.Empty, 
			model.CompleteTechPrice, 
			ModelGame.I.ServerData.GetPhrase("SearchAcceleratePVP"),
			ModelGame.I.ServerData.GetPhrase("ResearchComplete"), 
			null,
			ItemsAtlas, 
			Font32
		);
		GameController.SetItemSprite(UnitSprite, model.CurTech.Picture.GetIconNameFromGarbage());
		AnalyticalCenter = model;
		UnitTime.enabled = true;
		// This subscribes to the laboratory event stream with the laboratory handler, so a
		// CompleteResearch laboratory event closes this popup as well.
		_subscriptions.Add(CommandsStreams.Main.Subscribe<BuildingLaboratoryEvent>(OnBuildingLaboratoryEvent));
	}

	internal void Init(ModelBuildingFactory model)
	{
		Init(
			model.CurProduct.Item.Picture.GetIconNameFromGarbage(), 
			model.CurProduct.Item.Title, 
			string.Empty, 
			model.CompleteProductPrice, 
			ModelGame.I.ServerData.GetPhrase("SearchAcceleratePVP"),
			ModelGame.I.ServerData.GetPhrase("ProduceComplete"), 
			null, 
			ItemsAtlas, 
			Font32
		);
		Factory = model;
		UnitTime.enabled = true;
		_subscriptions.Add(CommandsStreams.Main.Subscribe<BuildingFactoryEvent>(OnBuildingFactoryEvent));
	}

	internal void Init(ModelBuildingSupply model)
	{
		// The product shown is the entry of the current product's resource list at
		// CurProductIndex.
		var item = model.CurProduct.Data.ItemsRes[model.CurProductIndex];
		Init(
			item.Item.Picture.GetIconNameFromGarbage(), 
			item.Item.Title, 
			string.Empty, 
			model.CompleteProductPrice, 
			ModelGame.I.ServerData.GetPhrase("SearchAcceleratePVP"),
			ModelGame.I.ServerData.GetPhrase("ProduceComplete"), 
			null,
			ItemsAtlas, 
			Font32
		);
		Supply = model;
		UnitTime.enabled = true;
		_subscriptions.Add(CommandsStreams.Main.Subscribe<BuildingSupplyEvent>(OnBuildingSupplyEvent));
	}

	internal void Init(ModelBuildingZrk model)
	{
		Init(
			"ico_nuke", 
			ModelGame.I.ServerData.GetPhrase("ZrkRocketHeader"), 
			string.Empty, 
			model.CompleteProductPrice, 
			ModelGame.I.ServerData.GetPhrase("SearchAcceleratePVP"),
			ModelGame.I.ServerData.GetPhrase("ProduceComplete"), 
			null,
			LocAtlas, 
			Font32
		);
		Zrk = model;
		UnitTime.enabled = true;
		_subscriptions.Add(CommandsStreams.Main.Subscribe<LocationZrkEvent>(OnLocationZrkEvent));
	}

	internal void Init(StoreGood model)
	{
		var info = model.Item.Info;
		info = StringUtils.SafeFormat1(info, ModelGame.I.Warehouse.GetFirstSkillIcon(model.Item));
		// Activation is read before Init. When the buff is already active, the buy and cancel
		// buttons are replaced by a single tap button, which only closes the popup.
		var activated = ModelGame.I.Baffs.IsActivated(model);
		Init(
			model.Item.Picture.GetIconNameFromGarbage(), 
			model.Item.Title, 
			string.Empty, 
			ModelGame.I.Baffs.GetPrice(model), 
			ModelGame.I.ServerData.GetPhrase("Buy") + "{0}", 
			info, 
			null, 
			ItemsAtlas, 
			Font24
		);
		if (activated)
		{
			CompleteButton.gameObject.SetActive(false);
			CancelButton.gameObject.SetActive(false);
			TapButton.gameObject.SetActive(true);
		}
		Baff = model;
	}

	internal void Init(Item item)
	{
		var info = item.Info;
		info = StringUtils.SafeFormat1(info, ModelGame.I.Warehouse.GetFirstSkillIcon(item));

		// No price is passed, so the label is just one of two phrases, chosen by the
		// DontGetInBattle flag. Pressing the complete button toggles that flag.
		Init(
			item.Picture.GetIconNameFromGarbage(), 
			item.Title, 
			string.Empty, 
			null,
			!item.DontGetInBattle ? ModelGame.I.ServerData.GetPhrase("CanUseItemInBattleTrue") : ModelGame.I.ServerData.GetPhrase("CanUseItemInBattleFalse"),
			info, 
			null, 
			ItemsAtlas, 
			Font24
		);
		Item = item;
		CompleteButton.gameObject.SetActive(true);
		CancelButton.gameObject.SetActive(true);
		TapButton.gameObject.SetActive(false);
	}

	internal void Init(ModelBuilding model)
	{
		var abortLabel = string.Empty;
		var timerLabel = string.Empty;
		// There are two states. During a repair, the label carries the complete-repair price and
		// the timer is shown. Otherwise, the label starts a repair, the description reads the
		// repair-price phrase, and the grid lists RepairPrice.
		if (model.IsRepairState)
		{
			abortLabel = ModelGame.I.ServerData.GetPhrase("SearchAcceleratePVP");
			timerLabel = ModelGame.I.ServerData.GetPhrase("RepairTimeLeft");
		}
		else
		{
			abortLabel = ModelGame.I.ServerData.GetPhrase("StartRepair");
			timerLabel = ModelGame.I.ServerData.GetPhrase("RepairPrice");
		}
		Init(
			model.IconName, 
			model.Title, 
			string.Empty, 
			model.CompleteRepairPrice, 
			abortLabel, 
			timerLabel, 
			model.IsRepairState? null : model.RepairPrice,
			BuildingAtlas, 
			Font32
		);
		Building = model;
		// The timer is shown only during a repair. Update checks the same state before writing to
		// it.
		UnitTime.enabled = model.IsRepairState;
		FrameRoot.gameObject.SetActive(true);
		_subscriptions.Add(CommandsStreams.Main.Subscribe<LocationBuildingEvent>(OnLocationBuildingEvent));
	}

	private void OnTutorialStart(TutorialStart msg)
	{
		// On this tutorial step, after a 0.1-second delay, the tutorial points at the complete
		// button with a swipe-down gesture.
		if (msg.TutorialName == "TutorialForceWorkshopProduction.Step2")
		{
			Utils.StartDelayedCoroutine(this, 0.1f, () =>
			{
				TutorialsController.I.SetTarget(CompleteButton.gameObject, true, false, GestureManager.GestureType.SwipeDown);
			});
		}
	}

	private void OnDisable()
	{
		Utils.DisposeAndSetNull(ref _subscriptions);
	}

	/// <summary>
	/// Rewrites the countdown and the complete label from the model's current values on every
	/// frame. The label logic matches the generic Init: a null price shows the bare template.
	/// </summary>
	private void UpdateTimeText(TimeSpan time, Tuple<Item, int> price)
	{
		UnitTime.text = Utils.GetHoursMinutesSecondText(time);
		if (price != null)
		{
			var itemStr = ResourceCounterController.GetItemIcon(price.Item1) + price.Item2;
			CompleteLabel.text = Utils.F(_priceTemplate, itemStr);
		}
		else
		{
			CompleteLabel.text = _priceTemplate;
		}
	}

	/// <summary>
	/// Only the timed models are refreshed here. Bot, Baff and Item have no countdown, so nothing
	/// is updated for them. A Building is refreshed only while it is repairing.
	/// </summary>
	private void Update()
	{
		if (Model != null)
		{
			UpdateTimeText(Model.Timer.TimeLeft, Model.CompleteTrainPrice);
			return;
		}
		if (Workshop != null)
		{
			UpdateTimeText(Workshop.Timer.TimeLeft, Workshop.CompleteProducePrice);
			return;
		}
		if (Laboratory != null)
		{
			UpdateTimeText(Laboratory.Timer.TimeLeft, Laboratory.CompleteTechPrice);
			return;
		}
		if (AnalyticalCenter != null)
		{
			UpdateTimeText(AnalyticalCenter.Timer.TimeLeft, AnalyticalCenter.CompleteTechPrice);
			return;
		}
		if (Factory != null)
		{
			UpdateTimeText(Factory.Timer.TimeLeft, Factory.CompleteProductPrice);
			return;
		}
		if (Supply != null)
		{
			UpdateTimeText(Supply.Timer.TimeLeft, Supply.CompleteProductPrice);
			return;
		}
		if (Zrk != null)
		{
			UpdateTimeText(Zrk.ProduceTimer.TimeLeft, Zrk.CompleteProductPrice);
			return;
		}
		if (Building != null && Building.IsRepairState)
		{
			UpdateTimeText(Building.RepairTimer.TimeLeft, Building.CompleteRepairPrice);
		}
	}
	
	private void OnCancelClick()
	{
		GUIController.I.HideModal();
	}

	/// <summary>
	/// The modal is hidden first, and then the action for the single non-null model runs. Each
	/// branch returns, so only one action fires per click.
	/// </summary>
	private void OnCompleteClick(GameObject sender)
	{
		GUIController.I.HideModal();
		if (Model != null)
		{
			Model.CompleteTrain();
			return;
		}
		if (Bot != null)
		{
			Bot.Recruit(transform);
			return;
		}
		if (Workshop != null)
		{
			Workshop.CompleteProduce();
			return;
		}

		if (Laboratory != null)
		{
			// The tech is read into a local before CompleteResearch, so the camera step below uses
			// the tech that was current when the button was clicked.
			var tech = Laboratory.CurTech;
			Laboratory.CompleteResearch();
			if (tech != null)
			{
				// If the tech's first building discovery has a building with an effect object on
				// the map, the camera moves there and a voice event plays. With no discovery or no
				// effect object, nothing further happens.
				var dis = tech.GetDiscoveryList<DiscoveryBuilding>(DiscoveryType.Building).ToList();
				if (dis.Count > 0 && dis[0].Building != null)
				{
					var bfx = LocationMapController.I.GetBuildingFxByBuildingId(dis[0].Building.Id);
					if (bfx)
					{
						LocationMapController.I.MoveCamera(bfx.transform.localPosition, false);
						VoiceController.I.ProcessComputerEvent(ServerData.SoundProfileEntry.EventE.BuildingNowAvailable);
					}
				}
			}
			return;
		}

		if (AnalyticalCenter != null)
		{
			AnalyticalCenter.CompleteResearch();
			return;
		}

		if (Baff != null)
		{
			ModelGame.I.Baffs.Activate(Baff);
			return;
		}
		if (Building != null)
		{
			if (Building.IsRepairState)
			{
				Building.CompleteRepair(transform);
			}
			else
			{
				Building.StartRepair(transform);
			}
			return;
		}
		if (Factory != null)
		{
			Factory.CompleteProduce();
			return;
		}
		if (Supply != null)
		{
			Supply.CompleteProduce();
			return;
		}
		if (Zrk != null)
		{
			Zrk.CompleteProduce();
			return;
		}
		if (Item != null)
		{
			// For an item, the button flips whether it is used in battle. The label is not redrawn
			// because the popup has already been hidden.
			Item.DontGetInBattle = !Item.DontGetInBattle;
		}
	}

	private void OnTapClick(GameObject sender)
	{
		GUIController.I.HideModal();
	}

	private void OnBuildingPolygonEvent(BuildingPolygonEvent msg)
	{
		// The popup closes when training either completes or is cancelled.
		if (msg.EventType == BuildingPolygonEvent.EventTypeE.TrainComplete ||
			msg.EventType == BuildingPolygonEvent.EventTypeE.TrainCancel)
		{
			GUIController.I.HideModal();
		}
	}

	private void OnBuildingWorkshopEvent(BuildingWorkshopEvent msg)
	{
		if (msg.EventType == BuildingWorkshopEvent.EventTypeE.ProduceComplete ||
			msg.EventType == BuildingWorkshopEvent.EventTypeE.ProduceCancel)
		{
			GUIController.I.HideModal();
		}
	}
	private void OnBuildingLaboratoryEvent(BuildingLaboratoryEvent msg)
	{
		if (msg.EventType == BuildingLaboratoryEvent.EventTypeE.CompleteResearch)
		{
			GUIController.I.HideModal();
		}
	}

	private void OnBuildingFactoryEvent(BuildingFactoryEvent msg)
	{
		if (msg.EventType == BuildingFactoryEvent.EventTypeE.CompleteProduce)
		{
			GUIController.I.HideModal();
		}
	}

	private void OnBuildingSupplyEvent(BuildingSupplyEvent msg)
	{
		if (msg.EventType == BuildingSupplyEvent.EventTypeE.CompleteProduce)
		{
			GUIController.I.HideModal();
		}
	}
	private void OnLocationZrkEvent(LocationZrkEvent msg)
	{
		if (msg.EventType == LocationZrkEvent.EventTypeE.BombCreated)
		{
			GUIController.I.HideModal();
		}
	}

	private void OnLocationBuildingEvent(LocationBuildingEvent msg)
	{
		// Only repair events for the building this popup shows close it. Events for other
		// buildings are ignored.
		if (msg.Building == Building && msg.EventType == LocationBuildingEvent.EventE.Repair)
		{
			GUIController.I.HideModal();
		}
	}

}
