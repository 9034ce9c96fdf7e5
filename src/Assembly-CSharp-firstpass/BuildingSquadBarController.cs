/*
 * Drives one on-screen bar for a builder squad slot: it counts down the remaining time while the
 * slot's process runs and swaps sprites and label colours to match the slot's state. Update polls
 * every frame. For a Busy slot it reads the timer that fits the slot's process type, shows the
 * time left as hours:minutes:seconds, and calls BuilderSquadController.I.FinishProcess when that
 * time reaches zero. The public Make* methods repaint the bar for the free, busy, waiting, broken
 * or buy look, and several do nothing unless Slot.Status matches. Slot must be set before any
 * Make* call, because those methods read it without a null check.
 */
using System;
using Assets.Plugins.TimeEvents;
using Evolution.GameModel;
using UnityEngine;

public class BuildingSquadBarController : MonoBehaviour
{
	public GameObject BuildButton;

	public UILabel BuildProgressLabel;

	public UISprite BuildSpriteNormal;

	public UISprite BuildSpriteBuy;

	public UISprite BuildBackNormal;

	public UILabel BuildBuyLabel;

	/// <summary>
	/// Set from outside this class. Update skips all work while it is null, but the Make* methods
	/// use it directly.
	/// </summary>
	internal BuilderSquadController.SquadSlot Slot;

	private void Update()
	{
		if (Slot != null && Slot.Building != null && Slot.Status == BuilderSquadController.SlotStatus.Busy)
		{
			// The value stays zero when no branch below matches, or when the building is neither
			// building nor repairing. The check at the end then reaches FinishProcess on the same
			// frame.
			TimeSpan timeSpan = TimeSpan.Zero;
			if (Slot.Type == BuilderSquadController.ProcessType.ConstructBuilding || Slot.Type == BuilderSquadController.ProcessType.RepeairBuilding)
			{
				if (Slot.Building.IsBuildProcess || Slot.Building.IsRepairState)
				{
					// The build timer wins when both flags are set. TimeSpan normalises the
					// seconds, so 3725 becomes 1 h 2 min 5 s.
					timeSpan = new TimeSpan(0, 0, (!Slot.Building.IsBuildProcess) ? Main.TimeToEndInSec(Slot.Building.RepairTimer) : Main.TimeToEndInSec(Slot.Building.BuildTimer));
				}
			}
			else if (Slot.Type == BuilderSquadController.ProcessType.WorkshopProduce)
			{
				// A direct cast, so for this process type the slot's building is assumed to be a
				// workshop. The other single-type branches below follow the same pattern.
				ModelBuildingWorkshop modelBuildingWorkshop = (ModelBuildingWorkshop)Slot.Building;
				timeSpan = new TimeSpan(0, 0, Main.TimeToEndInSec(modelBuildingWorkshop.Timer));
			}
			else if (Slot.Type == BuilderSquadController.ProcessType.AllyTraining)
			{
				ModelBuildingPolygon modelBuildingPolygon = (ModelBuildingPolygon)Slot.Building;
				timeSpan = new TimeSpan(0, 0, Main.TimeToEndInSec(modelBuildingPolygon.Timer));
			}
			else if (Slot.Type == BuilderSquadController.ProcessType.WeaponUpgrade)
			{
				ModelBuildingFactory modelBuildingFactory = (ModelBuildingFactory)Slot.Building;
				timeSpan = new TimeSpan(0, 0, Main.TimeToEndInSec(modelBuildingFactory.Timer));
			}
			else if (Slot.Type == BuilderSquadController.ProcessType.Supply)
			{
				ModelBuildingSupply modelBuildingSupply = (ModelBuildingSupply)Slot.Building;
				timeSpan = new TimeSpan(0, 0, Main.TimeToEndInSec(modelBuildingSupply.Timer));
			}
			else if (Slot.Type == BuilderSquadController.ProcessType.TechLearn)
			{
				// TechLearn can run in either a laboratory or an analytical center, so both types
				// are tried with as. If neither matches, the time stays zero.
				ModelBuildingLaboratory modelBuildingLaboratory = Slot.Building as ModelBuildingLaboratory;
				if (modelBuildingLaboratory != null)
				{
					timeSpan = new TimeSpan(0, 0, Main.TimeToEndInSec(modelBuildingLaboratory.Timer));
				}
				ModelBuildingAnalyticalCenter modelBuildingAnalyticalCenter = Slot.Building as ModelBuildingAnalyticalCenter;
				if (modelBuildingAnalyticalCenter != null)
				{
					timeSpan = new TimeSpan(0, 0, Main.TimeToEndInSec(modelBuildingAnalyticalCenter.Timer));
				}
			}
			else if (Slot.Type == BuilderSquadController.ProcessType.RocketMake)
			{
				ModelBuildingZrk modelBuildingZrk = (ModelBuildingZrk)Slot.Building;
				timeSpan = new TimeSpan(0, 0, Main.TimeToEndInSec(modelBuildingZrk.ProduceTimer));
			}
			// The text turns red only when the building is broken and the running process is not
			// the repair itself.
			BuildProgressLabel.SetNamedColor((!Slot.Building.IsBroken || Slot.Type == BuilderSquadController.ProcessType.RepeairBuilding) ? Assets.Plugins.GameModel.Constants.ColorsNames.ButtonBlueOuterLabel : Assets.Plugins.GameModel.Constants.ColorsNames.TextRed);
			// TotalHours is truncated to int so that times over a day keep counting, for example
			// 27:00:00 instead of wrapping. With D2 padding, 3725 seconds prints as 01:02:05.
			BuildProgressLabel.text = ((int)timeSpan.TotalHours).ToString("D2") + ":" + timeSpan.Minutes.ToString("D2") + ":" + timeSpan.Seconds.ToString("D2");
			if (timeSpan == TimeSpan.Zero)
			{
				// When no time is left, the slot goes back to the controller to complete.
				BuilderSquadController.I.FinishProcess(Slot, false);
			}
		}
		else if (Slot != null && Slot.Building != null && Slot.Status == BuilderSquadController.SlotStatus.Wait)
		{
			// In the Wait state only the colour is refreshed here. The text itself comes from
			// MakeWait or MakeBroken.
			BuildProgressLabel.SetNamedColor((!Slot.Building.IsBroken || Slot.Type == BuilderSquadController.ProcessType.RepeairBuilding) ? Assets.Plugins.GameModel.Constants.ColorsNames.ButtonBlue : Assets.Plugins.GameModel.Constants.ColorsNames.TextRed);
		}
	}

	/// <summary>
	/// Acts only on a Free slot: it shows gray art and the localized ready phrase in snow colour,
	/// and hides the buy elements.
	/// </summary>
	public void MakeFree()
	{
		if (Slot.Status == BuilderSquadController.SlotStatus.Free)
		{
			BuildBuyLabel.enabled = false;
			BuildSpriteBuy.enabled = false;
			Utils.SetSprite(BuildSpriteNormal, "ProcessBuildGray");
			Utils.SetSprite(BuildBackNormal, "ProcessBackGray");
			BuildSpriteNormal.enabled = true;
			BuildBackNormal.enabled = true;
			BuildProgressLabel.enabled = true;
			BuildProgressLabel.SetNamedColor(Assets.Plugins.GameModel.Constants.ColorsNames.Snow);
			BuildProgressLabel.text = ModelGame.I.ServerData.GetPhrase("ProcessReady");
		}
	}

	/// <summary>
	/// Has no status guard. It picks a red icon by process type, and any type not listed falls back
	/// to the build icon. The label text is replaced only in Wait, so otherwise it keeps the
	/// countdown that Update writes.
	/// </summary>
	public void MakeBroken()
	{
		string spriteName = "ProcessBuildRed";
		switch (Slot.Type)
		{
		case BuilderSquadController.ProcessType.AllyTraining:
			spriteName = "ProcessAllyRed";
			break;
		case BuilderSquadController.ProcessType.RocketMake:
			spriteName = "ProcessZrkRed";
			break;
		case BuilderSquadController.ProcessType.TechLearn:
			spriteName = "ProcessLabRed";
			break;
		case BuilderSquadController.ProcessType.WeaponUpgrade:
			spriteName = "ProcessFactoryRed";
			break;
		case BuilderSquadController.ProcessType.Supply:
			spriteName = "ProcessBuildRed";
			break;
		case BuilderSquadController.ProcessType.WorkshopProduce:
			spriteName = "ProcessWorkshopRed";
			break;
		}
		Utils.SetSprite(BuildBackNormal, "ProcessBackRed");
		Utils.SetSprite(BuildSpriteNormal, spriteName);
		BuildBuyLabel.enabled = false;
		BuildSpriteBuy.enabled = false;
		BuildSpriteNormal.enabled = true;
		BuildBackNormal.enabled = true;
		BuildProgressLabel.SetNamedColor(Assets.Plugins.GameModel.Constants.ColorsNames.ButtonRedText);
		if (Slot.Status == BuilderSquadController.SlotStatus.Wait)
		{
			BuildProgressLabel.text = ModelGame.I.ServerData.GetPhrase("ProcessWaitCollect");
		}
		BuildProgressLabel.enabled = true;
	}

	/// <summary>
	/// Has no status guard. It shows green art by process type and always sets the wait-to-collect
	/// phrase.
	/// </summary>
	public void MakeWait()
	{
		string spriteName = "ProcessBuildGreen";
		switch (Slot.Type)
		{
		case BuilderSquadController.ProcessType.AllyTraining:
			spriteName = "ProcessAllyGreen";
			break;
		case BuilderSquadController.ProcessType.RocketMake:
			spriteName = "ProcessZrkGreen";
			break;
		case BuilderSquadController.ProcessType.TechLearn:
			spriteName = "ProcessLabGreen";
			break;
		case BuilderSquadController.ProcessType.WeaponUpgrade:
			spriteName = "ProcessFactoryGreen";
			break;
		case BuilderSquadController.ProcessType.Supply:
			spriteName = "ProcessBuildGreen";
			break;
		case BuilderSquadController.ProcessType.WorkshopProduce:
			spriteName = "ProcessWorkshopGreen";
			break;
		}
		Utils.SetSprite(BuildBackNormal, "ProcessBackGreen");
		Utils.SetSprite(BuildSpriteNormal, spriteName);
		BuildBuyLabel.enabled = false;
		BuildSpriteBuy.enabled = false;
		BuildSpriteNormal.enabled = true;
		BuildBackNormal.enabled = true;
		BuildProgressLabel.SetNamedColor(Assets.Plugins.GameModel.Constants.ColorsNames.ButtonGreenText);
		BuildProgressLabel.enabled = true;
		BuildProgressLabel.text = ModelGame.I.ServerData.GetPhrase("ProcessWaitCollect");
	}

	/// <summary>
	/// Acts only on a Free slot. It shows the buy sprite and label on an orange back and hides the
	/// normal icon and the progress label. BuildBackNormal keeps whatever enabled state it already
	/// had.
	/// </summary>
	public void MakeBuy()
	{
		if (Slot.Status == BuilderSquadController.SlotStatus.Free)
		{
			BuildBuyLabel.enabled = true;
			BuildSpriteBuy.enabled = true;
			Utils.SetSprite(BuildBackNormal, "ProcessBackOrange");
			BuildSpriteNormal.enabled = false;
			BuildProgressLabel.enabled = false;
		}
	}

	/// <summary>
	/// Acts only on a Busy slot. It sets gray art by process type and snow text, and leaves the
	/// label's text to the countdown in Update.
	/// </summary>
	public void MakeBusy()
	{
		if (Slot.Status == BuilderSquadController.SlotStatus.Busy)
		{
			string spriteName = "ProcessBuildGray";
			switch (Slot.Type)
			{
			case BuilderSquadController.ProcessType.AllyTraining:
				spriteName = "ProcessAllyGray";
				break;
			case BuilderSquadController.ProcessType.RocketMake:
				spriteName = "ProcessZrkGray";
				break;
			case BuilderSquadController.ProcessType.TechLearn:
				spriteName = "ProcessLabGray";
				break;
			case BuilderSquadController.ProcessType.WeaponUpgrade:
				spriteName = "ProcessFactoryGray";
				break;
			case BuilderSquadController.ProcessType.Supply:
				spriteName = "ProcessBuildGray";
				break;
			case BuilderSquadController.ProcessType.WorkshopProduce:
				spriteName = "ProcessWorkshopGray";
				break;
			}
			Utils.SetSprite(BuildSpriteNormal, spriteName);
			Utils.SetSprite(BuildBackNormal, "ProcessBackGray");
			BuildBuyLabel.enabled = false;
			BuildSpriteBuy.enabled = false;
			BuildProgressLabel.SetNamedColor(Assets.Plugins.GameModel.Constants.ColorsNames.Snow);
			BuildSpriteNormal.enabled = true;
			BuildBackNormal.enabled = true;
			BuildProgressLabel.enabled = true;
		}
	}
}
