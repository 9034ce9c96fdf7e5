/*
 * Lose-row variant that, after the base Init, shows the rating and a revenge button whose label
 * carries the first revenge price. The button is greyed when the record is marked as revenged and
 * hidden outside the common log. A click asks for confirmation before sending the revenge request.
 */
using static Assets.Plugins.GameModel.Constants;
using Evolution.Util;
using UnityEngine;

public class PVPLoseLogEntry : PVPLogEntry
{
	public Transform AttackButton;
	public UILabel AttackLabel;
	private static ActionD atn;

	protected override void OnInit()
	{
		ServerData.Storage serverData = ModelGame.I.ServerData;
		Income.text = Record.Raiting.ToString();
		// Only the first price entry is shown; an empty price list leaves the literal "<Price>"
		// placeholder in the label.
		ServerData.ItemCount itemCount = ((serverData.SettingsPvP.RevengePrice.Length <= 0) ? null : serverData.SettingsPvP.RevengePrice[0]);
		string text = ((itemCount == null) ? "<Price>" : (ResourceCounterController.GetItemIcon(itemCount.Item) + itemCount.Count));
		AttackLabel.text = Utils.F((string)serverData.GetPhrase("RevengeLabel"), text);
		NguiUtil.SetButtonEnabled(AttackButton, ColorsNames.ButtonRedText, !Record.Revenge);
		AttackButton.gameObject.SetActiveRecursively(_isCommonLog);
	}

	private void OnAttackClick(GameObject sender)
	{
		// Checks the same common-log flag that hides the button, plus the model's battle check.
		if (!_isCommonLog || !ModelGame.I.IsAllowBattleIfNotCheater())
		{
			return;
		}
		string phrase = ModelGame.I.ServerData.GetPhrase("RevengeConfirmation");
		string phrase2 = ModelGame.I.ServerData.GetPhrase("Cancel");
		string phrase3 = ModelGame.I.ServerData.GetPhrase("Yes");
		GUIController.I.ShowMessageBoxText(phrase, phrase2, phrase3, delegate
		{
		}, delegate
		{
			// Runs only on the confirm choice; the cancel choice does nothing.
			ModelGame.I.Client.PVP.RevengeOpponent(Record.UId, Record.Id, sender.transform);
		}, false, false);
	}
}
