using System;
using System.Collections;
using System.Collections.Generic;
using Evolution;
using Evolution.GameModel;
using Evolution.Protocols.Game;
using Evolution.Protocols.Locations;
using Yarx;
using UnityEngine;

public class MapLeftBottomPanelController : MonoBehaviour
{
	public UIGrid ButtonsGrid;

	public Transform InfoChild;

	public UILabel LocationTitle;

	public UISprite LocationBg;

	public Transform LocationIndicator;

	public UISprite LocationIndicatorIcon;

	public UIFilledSprite LocationIndicatorBar;

	public NewsInProfile ButtonMenu;

	public NewsInMap ButtonMap;

	public NewsInProfile ButtonProfile;

	public NewsInProfile RaitingButton;

	public AnimationCurve IndicatorIconAnimCurve;

	private CompositeDisposable _subscriptions;

	/// <summary>
	/// Animation clock in seconds; -1 marks the animation as stopped.
	/// </summary>
	private float _indicatorIconAnim = -1f;

	private Vector3 _indicatorStartScale = Vector3.one;

	public float IndicatorIconAnimMagnitude = 1.5f;

	public static MapLeftBottomPanelController I { get; private set; }

	private void Awake()
	{
		// Captured once in Awake, before any scaling, so the animation always scales relative to
		// the designed size.
		_indicatorStartScale = LocationIndicator.localScale;
	}

	private void OnEnable()
	{
		I = this;
		// A new container on each enable, because OnDisable disposed the previous one.
		_subscriptions = new CompositeDisposable();
		_subscriptions.Add(CommandsStreams.Main.Subscribe((Action<GUIAfterSwitch>)OnGUIAfterSwitch));
		_subscriptions.Add(CommandsStreams.Main.Subscribe((Action<ModelGlobeEvent>)OnModelGlobeEvent));
		_subscriptions.Add(CommandsStreams.Main.Subscribe((Action<LocationModelChanged>)OnLocationModelChanged));
		_subscriptions.Add(CommandsStreams.Main.Subscribe((Action<ModelLocationProgressEvent>)OnModelLocationProgressEvent));
		_subscriptions.Add(ModelGame.I.NewsInPVP.Subscribe((Action<bool>)OnNewsInPVP));
		_subscriptions.Add(ModelGame.I.NewsInProfile.Subscribe((Action<bool>)OnNewsInProfile));
		_subscriptions.Add(ModelGame.I.ShowProfileButton.Subscribe((Action<bool>)OnShowProfileButton));
		_subscriptions.Add(ModelGame.I.NewsInMenu.Subscribe((Action<bool>)OnNewsInMenu));
		_subscriptions.Add(ModelGame.I.NewsInFAQ.Subscribe((Action<bool>)OnNewsInFAQ));
		_subscriptions.Add(ModelGame.I.NewsInBonus.Subscribe((Action<bool>)OnNewsInBonus));
	}

	private void OnDisable()
	{
		_subscriptions.Dispose();
		I = null;
	}

	private IEnumerator DoGoto(ModelLocation location, float time)
	{
		yield return new WaitForSeconds(time);
		ModelGame.I.GoTo(location);
	}

	private void StartGoto(ModelLocation location, float time)
	{
		Invs.Inv(location != null, "location != null");
		GlobeController globe = WorldController.I.Globe;
		Invs.Inv(globe != null, "globe != null");
		GeoPointController geoPointController = (!(globe.SelectedGeoPoint != null)) ? null : globe.SelectedGeoPoint.GetGeoPoint();
		// If the globe's selected geo point already belongs to the target location, that location
		// is entered at once with no camera move.
		if (geoPointController != null && geoPointController.GeoPoint != null && Invs.NotNull(geoPointController.GeoPoint, "geoPoint.GeoPoint", geoPointController.GeoPoint).Location == location)
		{
			StartCoroutine(DoGoto(geoPointController.GeoPoint.Location, 0f));
		}
		else
		{
			// Otherwise the camera moves over 0.2 s and the location is entered after the given
			// delay.
			GlobeUIController.I.GotoGeoPoint(location, 0.2f, null);
			StartCoroutine(DoGoto(location, time));
		}
	}

	private void OnGUIAfterSwitch(GUIAfterSwitch obj)
	{
		Invalidate();
	}

	private void OnRaitingButtonClick(GameObject sender)
	{
		if (ModelGame.I.NewsInPVP.CurrentValue)
		{
			ModelGame.I.NewsInPVP.OnNext(false);
			WindowPVP.Show(WindowPVP.Tab.FightLog);
		}
		else
		{
			WindowPVP.Show();
		}
	}

	private void OnNewsInBonus(bool obj)
	{
		// NewsInMenu acts as the OR of bonus and FAQ news. Clearing one flag only clears the menu
		// flag when the other is also false; for example, bonus false while FAQ is true leaves
		// NewsInMenu set.
		if (obj)
		{
			ModelGame.I.NewsInMenu.OnNext(true);
		}
		else if (!ModelGame.I.NewsInFAQ.CurrentValue)
		{
			ModelGame.I.NewsInMenu.OnNext(false);
		}
		Invalidate();
	}

	private void OnNewsInFAQ(bool obj)
	{
		// Same OR rule as OnNewsInBonus, with the roles of FAQ and bonus swapped.
		if (obj)
		{
			ModelGame.I.NewsInMenu.OnNext(true);
		}
		else if (!ModelGame.I.NewsInBonus.CurrentValue)
		{
			ModelGame.I.NewsInMenu.OnNext(false);
		}
		Invalidate();
	}

	private void OnNewsInMenu(bool obj)
	{
		Invalidate();
	}

	private void OnModelGlobeEvent(ModelGlobeEvent msg)
	{
		Invalidate();
	}

	private void OnLocationModelChanged(LocationModelChanged msg)
	{
		// Only terraform changes affect what the panel shows.
		if (msg.Change == LocationModelChanged.ChangeE.Terraform)
		{
			Invalidate();
		}
	}

	private void OnModelLocationProgressEvent(ModelLocationProgressEvent msg)
	{
		if (msg.EventType == ModelLocationProgressEvent.EventTypeE.RewardProgressRefresh)
		{
			Invalidate();
		}
	}

	private void OnNewsInPVP(bool value)
	{
		RaitingButton.StartAnim(value);
	}

	private void OnNewsInProfile(bool value)
	{
		Invalidate();
	}

	private void OnShowProfileButton(bool value)
	{
		Invalidate();
	}

	private void OnMapClick()
	{
		// On a location this leaves for the globe. On the globe it returns to the previous
		// location if the current one holds the main base and differs from it; otherwise it
		// re-enters the current location.
		if (GameController.I.IsOnLocation)
		{
			ModelGame.I.Globe.NewsAccepted();
			GameController.I.SwitchToGlobe();
		}
		else
		{
			ModelLocation previousLocation = ModelGame.I.PreviousLocation;
			ModelBuilding mainBase = MainBase;
			if (previousLocation != null && mainBase != null && mainBase.Location == ModelGame.I.CurrentLocation && ModelGame.I.CurrentLocation != previousLocation)
			{
				StartGoto(previousLocation, 0.2f);
			}
			else
			{
				StartGoto(ModelGame.I.CurrentLocation, 0.2f);
			}
		}
	}

	private void OnProfileClick()
	{
		// On a location this opens the profile and clears its news flag. On the globe it flies to
		// the main base, if there is one.
		if (GameController.I.IsOnLocation)
		{
			ModelGame.I.NewsInProfile.OnNext(false);
			ProfileController2.Show();
			return;
		}
		ModelBuilding mainBase = MainBase;
		if (mainBase != null)
		{
			StartGoto(mainBase.Location, 0.2f);
		}
	}

	private void OnInfoPanelClick(GameObject sender)
	{
		// Opens only under the same condition that shows the info panel in Invalidate.
		if (ModelGame.I.CurrentLocation.Progress.WinsReward.Length > 0)
		{
			LocationProgress.Show(ModelGame.I.CurrentLocation);
		}
	}

	private ModelBuilding MainBase => ModelGame.I.GetBuilding(BuildingType.Main, true);

	private void AnimateIndicatorIcon(float alpha)
	{
		LocationIndicator.localScale = Vector3.Lerp(_indicatorStartScale, _indicatorStartScale * IndicatorIconAnimMagnitude, alpha);
	}

	private void StartIndicatorIconAnim(bool start)
	{
		// True when the animation clock is running.
		bool num = _indicatorIconAnim != -1f;
		// Calls that don't change the state leave a running clock alone, so repeated Invalidate
		// calls don't restart the pulse.
		if (start != num)
		{
			_indicatorIconAnim = (start ? 0 : (-1));
			if (!start)
			{
				// Stopping resets the indicator to its start scale.
				AnimateIndicatorIcon(0f);
			}
		}
	}

	private void Update()
	{
		if (_indicatorIconAnim >= 0f)
		{
			// Advances the clock and feeds the curve value into Lerp, which clamps it to 0..1.
			// With a magnitude of 1.5, a curve value of 0.5 gives 1.25 times the start scale.
			AnimateIndicatorIcon(IndicatorIconAnimCurve.Evaluate(_indicatorIconAnim += Time.deltaTime));
		}
	}

	public void Invalidate()
	{
		// Set when the active reward is completed; it starts the indicator pulse.
		bool flag = false;
		if (GameController.I.IsOnLocation)
		{
			((Component)ButtonProfile).gameObject.SetActive(ModelGame.I.ShowProfileButton.CurrentValue);
			Utils.SetSprite(ButtonProfile.Target, "ico_forces", true);
			ButtonProfile.Label.text = ModelGame.I.ServerData.GetPhrase("LabelProfile");
			ButtonProfile.StartAnim(ModelGame.I.NewsInProfile.CurrentValue);
			// The menu button pulses for menu news or a pending our-games notification.
			ButtonMenu.StartAnim(ModelGame.I.NewsInMenu.CurrentValue || ModelGame.I.OurGamesNotificationAvailable());
			ModelLocationProgress progress = ModelGame.I.CurrentLocation.Progress;
			// The info panel appears only when the location has win rewards.
			if (progress.WinsReward.Length > 0)
			{
				((Component)InfoChild).gameObject.SetActive(true);
				LocationTitle.text = ModelGame.I.CurrentLocation.Title;
				ModelLocationProgress.Reward activeReward = progress.GetActiveReward();
				if (activeReward != null)
				{
					((Component)LocationIndicator).gameObject.SetActive(true);
					BuildingIconController.SetRadialIndicator(LocationIndicatorIcon, LocationIndicatorBar, null, null, activeReward.Data.Item, false, activeReward.UnitsKilled, activeReward.UnitsTotal, 24f);
					flag = activeReward.IsCompleted;
				}
				else
				{
					((Component)LocationIndicator).gameObject.SetActive(false);
				}
			}
			else
			{
				((Component)InfoChild).gameObject.SetActive(false);
			}
		}
		else
		{
			((Component)ButtonProfile).gameObject.SetActive(MainBase != null);
			Utils.SetSprite(ButtonProfile.Target, "ico_base", true);
			ButtonProfile.Label.text = ModelGame.I.ServerData.GetPhrase("BaseLabel");
			ButtonProfile.StartAnim(false);
			((Component)InfoChild).gameObject.SetActive(false);
		}
		StartIndicatorIconAnim(flag);
		// The map button appears once its tutorial has started or finished.
		bool flag2 = TutorialsController.I.IsTutorialStarted("TutorialMapButton") || TutorialsController.I.IsTutorialFinished("TutorialMapButton");
		((Component)ButtonMap).gameObject.SetActive(flag2);
		Utils.SetSprite(ButtonMap.Target, GameController.I.IsOnLocation ? "ico_map_ring" : "ico_map_ret", true);
		((Behaviour)ButtonMap.Ring).enabled = ((Behaviour)ButtonMap.Target).enabled && GameController.I.IsOnLocation;
		ButtonMap.Ring.MarkAsChanged();
		ButtonMap.Ring.MakePixelPerfect();
		ButtonMap.Label.text = ModelGame.I.ServerData.GetPhrase(GameController.I.IsOnLocation ? "LabelMap" : "LabelMapReturn");
		ButtonMap.StartAnim(GameController.I.IsOnLocation && ModelGame.I.Globe.HasNews);
		ModelBuildingAirport airoport = ModelGame.I.Airoport;
		((Component)RaitingButton).gameObject.SetActive(airoport != null && airoport.CurrentHelicopter != null);
		// Repositions last so the grid closes the gaps left by buttons hidden above.
		ButtonsGrid.Reposition();
	}
}
