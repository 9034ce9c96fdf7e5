/*
 * Handles a close click by checking which GUI is current and closing it the way that window needs.
 * Most windows close through their own static Hide. A lost battle clears the exit destination and
 * broadcasts the BattleExit event to the PlayMaker state machines. Any GUI not listed simply steps
 * the GUI controller back.
 */
using System;

using Assets.Plugins.Evolution.Protocols.GUICommands;
using HutongGames.PlayMaker;
using UnityEngine;

using Random = UnityEngine.Random;
using Assets.Scripts.GUI;

public class PairGameWindowExit : MonoBehaviour
{
	private void OnCloseClick()
	{
		if (GUIController.I.CurrentGUI == GUIType.OptionsMenu)
		{
			OptionsMenuController.Hide();
		}
		else if (GUIController.I.CurrentGUI == GUIType.StoryWindow)
		{
			StoryWindow.Hide();
		}
		else if (GUIController.I.CurrentGUI == GUIType.OrdealWindow)
		{
			OrdealWindow.Hide();
		}
        else if (GUIController.I.CurrentGUI == GUIType.BattleLose)
        {
            // Resets the exit destination to no profile tab and no target before BattleExit is
            // broadcast.
            ControllerActionExit.GoProfileTab = ProfileTab.None;
            ControllerActionExit.Target = null;
            PlayMakerFSM.BroadcastEvent("BattleExit");
        }
        else if (GUIController.I.CurrentGUI == GUIType.TechWindow)
        {
            LaboratoryTechWindow.Hide();
        }
        else if (GUIController.I.CurrentGUI == GUIType.AnalyticalCenterTechWindow)
        {
            AnalyticalCenterTechWindow.Hide();
        }
        else if (GUIController.I.CurrentGUI == GUIType.Globe)
        {
            GlobeUIController.Hide();
        }
		else if (GUIController.I.CurrentGUI == GUIType.Shop)
		{
			ShopController.Hide();
		}
		else if (GUIController.I.CurrentGUI == GUIType.QuestsInfo)
		{
			QuestInfoController.Hide();
		}
		else if (GUIController.I.CurrentGUI == GUIType.WindowPVP)
		{
			WindowPVP.Hide();
		}
		else if (GUIController.I.CurrentGUI == GUIType.PVPUserInfo)
		{
			// recreate profile
			GUIController.I.ShowWaitScreen(ModelGame.I.ServerData.GetPhrase("ProfileWaitingMessage"));

			// After the wait screen is requested, Utils.DoFramesLater delays publishing
			// GUIExitFromBattle and calling Back by this many frames.
			const int slippedItems = 3;
			StartCoroutine(Utils.DoFramesLater(this, slippedItems, delegate
			{
				CommandsStreams.Main.OnNext(new GUIExitFromBattle());
				GUIController.I.Back();
			}));
		}
        else
		{
			GUIController.I.Back();
		}
	}
}
