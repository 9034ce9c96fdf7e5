/*
 * Fills one fight-log row from a PVPLogRecord: nickname with level, date and time, rating, country
 * flag, role and damage captions, and a defenders block. Init sets every label, hides parts case
 * by case, and finally calls OnInit so the win and lose subclasses can overwrite the income text
 * or set up their own controls. The collider is taken in Awake, so the list controller can read
 * the row height right after cloning. Clicks request a player's data through the PVP client.
 */
using static Assets.Plugins.GameModel.Constants;
using UnityEngine;

public class PVPLogEntry : MonoBehaviour
{
	/// <summary>
	/// Set from Init's flag; when false the defenders block is hidden, and subclasses read it to
	/// hide or block their own controls.
	/// </summary>
	protected bool _isCommonLog;
	public UILabel Nickname;
	public UILabel Attacked;
	public UILabel TimeLog;
	public UILabel Income;
	public UISprite Country;
	public Transform Browse;
	public UILabel ReceivedDamageText;
	public UILabel ReceivedDamage;
	public UILabel LabelDefenders;
	public Transform Defenders;
	public UISprite DefendersTurret;
	public UISprite DefendersPlus;
	public UISprite DefendersHumans;
	public Transform RankRoot;

	public PVPLogRecord Record { get; private set; }

	public BoxCollider Box { get; private set; }

	private void Awake()
	{
		Box = GetComponent<BoxCollider>();
	}

	public void Init(PVPLogRecord record, bool isCommonLog)
	{
		_isCommonLog = isCommonLog;
		Record = record;
		Nickname.text = Utils.F((string)ModelGame.I.ServerData.GetPhrase("NicknamePVP"), record.Nickname, record.Level);
		TimeLog.text = record.Time.ToShortDateString() + " " + record.Time.ToShortTimeString();
		Income.text = record.Raiting.ToString();
		PVPRaitingEntry.SetCountry(Country, record.Country, record.UId, record.FlagId);
		// Moves Browse 10 units right of the nickname's rendered text, keeping its own depth; this
		// relies on the nickname text being set just above.
		Vector3 localPosition = Nickname.transform.localPosition;
		localPosition.x += Nickname.TextWidth + 10f;
		localPosition.z = Browse.transform.localPosition.z;
		Browse.transform.localPosition = localPosition;
		Attacked.text = ModelGame.I.ServerData.GetPhrase((!record.Attacker) ? "PVPLogDefender" : "PVPLogAttacker");
		ReceivedDamageText.text = ModelGame.I.ServerData.GetPhrase((!record.Attacker) ? "PVPLogDamageForEnemy" : "PVPLogReceivedDamage");
		ReceivedDamage.text = record.AttackerReceivedDamage.ToString();
		LabelDefenders.text = ModelGame.I.ServerData.GetPhrase("PVPLogDefenders");
		// Everything is enabled first, so the checks below only need to switch parts off.
		EnableAllDefenders(true);
		// When the lookup returns null for the record's turret id, the turret icon and plus sign
		// stay hidden.
		ServerData.Unit unit = Utils.GetValueAlways(ModelGame.I.ServerData.Units, record.TurretId);
		if (unit == null)
		{
			DefendersTurret.enabled = false;
			DefendersPlus.enabled = false;
		}
		else
		{
			DefendersTurret.enabled = true;
			DefendersPlus.enabled = true;
			Utils.SetSprite(DefendersTurret, unit.Preview.GetIconNameFromGarbage());
			// Fits the turret icon into an 80 by 60 box.
			Utils.StretchSprite(DefendersTurret, new Vector2(80f, 60f), false, false, false);
		}
		// When the record's Attacker flag is set, the defender line is hidden even if a turret was
		// found.
		if (record.Attacker)
		{
			LabelDefenders.enabled = false;
			DefendersHumans.enabled = false;
			DefendersPlus.enabled = false;
			DefendersTurret.enabled = false;
		}
		if (!isCommonLog)
		{
			// Applied last, so a non-common log hides the whole defenders block, container
			// included, whatever the record holds.
			EnableAllDefenders(false);
		}
		// Rank is hidden only for records from the ForceOutFightLog tab.
		RankRoot.gameObject.SetActive(record.Tab != WindowPVP.Tab.ForceOutFightLog);
		// Runs after the base labels are set, so overrides can replace them.
		OnInit();
	}

	private void EnableAllDefenders(bool enable)
	{
		LabelDefenders.enabled = enable;
		DefendersHumans.enabled = enable;
		DefendersPlus.enabled = enable;
		DefendersTurret.enabled = enable;
		Defenders.gameObject.active = enable;
	}
	
	private void OnFrameClick(GameObject sender)
	{
		// Requests the opponent's data by the record's user id, with no extra option.
		ModelGame.I.Client.PVP.GetUserData(Record.UId, null);
	}

	private void OnShowSelfClick(GameObject sender)
	{
		ModelGame.I.InfoViewerData = null;
		// Viewer data is cleared first, then the current user's own data is requested with the
		// DontShowProxyName option.
		ModelGame.I.Client.PVP.GetUserData(ModelGame.I.Client.UserId, new Evolution.Client.ModelPVP.DontShowProxyName());
	}

	protected virtual void OnInit()
	{
	}
}
