/*
 * Shows and drives the terraforming start button for the current location. On enable it subscribes
 * to location changes, bot-death scenario ends and GUI switches, and each of these re-runs Init or
 * UpdateText. Init chooses between the terraform block and the weapon grid. When the block is
 * shown, Init resubscribes to the warehouse count of each price item so the label refreshes as
 * counts change. UpdateText builds the price label and colors each cost by whether the warehouse
 * holds enough.
 */
using System.Collections.Generic;
using Assets.Plugins.GameModel;
using Evolution.GameModel.LocationExplorer;
using Evolution.Protocols.Battle;
using Evolution.Protocols.Locations;
using Evolution.Util;
using ServerData;
using UnityEngine;
using System;
using Evolution.GameModel;

public class LocationTerraformingController : MonoBehaviour
{
	public UISprite StartButtonBack;
	public UILabel StartButtonLabel;
	public Transform LabelTransform;
	public UIButton StartButton;
	public UISprite BackSprite;
	public Transform Root;
	public GameObject TerraBlock;
	public Transform WeaponGrid;
	public Transform HealthIco;

	
	private ModelLocation _currentLocation
	{
		get { return ModelGame.I.CurrentLocation; }
	}

	private Yarx.CompositeDisposable _subscriptions;

	public static LocationTerraformingController I { get; private set; }

	
	/// <summary>
	/// Holds the item-count subscriptions from the last visible Init. They are also added to
	/// _subscriptions so OnDisable disposes them, and Init removes and disposes them before
	/// subscribing again, so each price item keeps one live subscription.
	/// </summary>
	List<IDisposable> _subs = new List<IDisposable>();

	private void OnEnable()
	{
		_subscriptions = new Yarx.CompositeDisposable();
		_subscriptions.Add(CommandsStreams.Main.Subscribe<LocationModelChanged>(OnLocationModelChanged));
		_subscriptions.Add(CommandsStreams.Main.Subscribe<BotDeadScenarioEnd>(OnBotDeadScenarioEnd));
		_subscriptions.Add(CommandsStreams.Main.Subscribe<GUIAfterSwitch>(OnGUIAfterSwitch));
		Init();
	}

	private void OnDisable()
	{
		Utils.DisposeAndSetNull(ref _subscriptions);
	}

	private void Awake()
	{
		I = this;
	}

	private void OnDestroy()
	{
		I = null;
		Utils.DisposeAndSetNull(ref _subscriptions);
	}

	/// <summary>
	/// If the explorer still has an incomplete game point with a puzzle, a confirmation box is
	/// shown and Terraform runs only from its callback; otherwise Terraform runs at once.
	/// </summary>
	private void StartButtonOnClick()
	{
		if (ModelGame.I.CurrentLocation.Explorer != null)
		{
			
			if (ModelGame.I.CurrentLocation.Explorer.GamePoints.Find(x => !x.IsCompleted && x.Puzzle != null) !=
			    null)
			{
				GUIController.I.ShowMessageBox("TerraformConfirm", "No", "Yes", null,
					() => _currentLocation.Terraform(), false, true);
			}
			else
			{
				_currentLocation.Terraform();
			}
		}
		else
		{
			_currentLocation.Terraform();
		}
	}

	private void OnLocationModelChanged(LocationModelChanged obj)
	{
		if (_currentLocation == obj.Location)
			Init();
	}

	void OnItemCountCountChanged(int count)
	{
		UpdateText();
	}

	void OnGUIAfterSwitch(GUIAfterSwitch msg)
	{
		if(msg.Next == GUIType.Location || msg.Next == GUIType.Globe)
			Init();
	}

	void ShowTerraformingControls(bool value)
	{
		WeaponGrid.gameObject.SetActive(!value);
		TerraBlock.SetActive(value);
		
		// The back sprite sits at y 172 while the terraform block is shown and at y 72 otherwise,
		// with x and z kept.
		BackSprite.transform.localPosition = !value 
			? new Vector3(BackSprite.transform.localPosition.x, 72, BackSprite.transform.localPosition.z) 
			: new Vector3(BackSprite.transform.localPosition.x, 172, BackSprite.transform.localPosition.z);
	}
	
	public void Init()
	{
		var currLoc = _currentLocation;
		// Controls stay hidden unless a location exists, all its enemies are dead, it is not yet
		// terraformed, terraforming is allowed and the player is on the location.
		if (currLoc == null || !currLoc.IsAllDead || currLoc.IsTerraformed || !currLoc.IsTerraformingAllowed || !GameController.I.IsOnLocation)
		{
			ShowTerraformingControls(false);
			return;
		}

		// Controls also stay hidden until the terraform tutorial has either started or finished.
		if (!TutorialsController.I.IsTutorialStarted("TutorialTeraform") &&
		    !TutorialsController.I.IsTutorialFinished("TutorialTeraform"))
		{
			ShowTerraformingControls(false);
				return;
		}
		ShowTerraformingControls(true);
		foreach (IDisposable dispoble in _subs)
		{
			_subscriptions.Remove(dispoble);
			dispoble.Dispose();
		}
		_subs.Clear();

		foreach (BagElement bagElement in _currentLocation.CleanPrice)
		{
			var item = ModelGame.I.Warehouse.GetCountableById(bagElement.Item);
			if (item != null)
				_subs.Add(item.Count.Subscribe(OnItemCountCountChanged));
		}
		
		foreach (var x in _subs)
		{
			_subscriptions.Add(x);
		}

		UpdateText();
	}

	private void UpdateText()
	{
		if (!TutorialsController.I.IsTutorialStarted("TutorialTeraform") &&
		    !TutorialsController.I.IsTutorialFinished("TutorialTeraform"))
			return;
		var priceText = string.Empty;
		if (!_currentLocation.IsTerraformed)
		{
			foreach (BagElement price in _currentLocation.CleanPrice)
			{
				var countableItem = ModelGame.I.Warehouse.GetCountableById(price.Item);
				// For example, a price of 5 with 3 in the warehouse shows a red "5". An item
				// missing from the warehouse also counts as too few.
				bool flag = countableItem != null && countableItem.Count.CurrentValue >= price.Count;
				priceText = priceText + ResourceCounterController.GetItemIcon(price.Item) +
				            (!flag ? "[FF0000]" : Constants.GreenTextColorString)+ price.Count + "[-] ";
			}
		}
		// The "Start" phrase is always prefixed, so a terraformed location shows it with an empty
		// price.
		priceText = ModelGame.I.ServerData.GetPhrase("Start") + priceText;
		
		StartButtonLabel.text = priceText;

		// The button is disabled while the dead animation is playing.
		StartButton.transform.SetButtonEnabled(Constants.ColorsNames.ButtonGreenText, !LocationMapController.IsDeadAnimPlaying());
	}
	
	void OnBotDeadScenarioEnd(BotDeadScenarioEnd msg)
	{
		UpdateText();
	}
}
