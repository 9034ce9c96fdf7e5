/*
 * Renders one rating row from a PVPRaitingRecord: place or place range, valour, place change with
 * arrow and colour, a highlight for the current user, the country flag, an optional bonus and a
 * rank. Init sets all the widgets. OnEnable recomputes bonus visibility and hides the flag until a
 * coroutine turns it on at the end of the frame, and OnDisable stops that coroutine. A frame click
 * opens the player's info through whichever rating model the record holds.
 */
using System;
using System.Collections;
using static Assets.Plugins.GameModel.Constants;
using Evolution.GameModel;
using UnityEngine;
using Yarx.Collections;
using Assets.Plugins.GameModel.PVP;

public class PVPRaitingEntry : MonoBehaviour
{
	public UILabel Nickname;
	public UISprite Rank;
	public UILabel Place;
	public UILabel PlaceDiff;
	public UISprite PlaceDiffIcon;
	public UILabel Valour;
	public UISprite Bg;
	public UISprite PlaceBg;
	public UISprite Country;
	public Transform Browse;
	public PVPCellItem Bonus;
	public Transform RankTransform;

	/// <summary>
	/// Copied from the record in Init; sets whether name, flag and browse marker show, and is read
	/// by ShowFlag.
	/// </summary>
	private bool _showOpponent;

	public PVPRaitingRecord Raiting { get; private set; }

	public BoxCollider Box { get; private set; }

	private void Awake()
	{
		Box = GetComponent<BoxCollider>();
	}

	private void OnEnable()
	{
		if (Bonus != null)
		{
			// Rows can be reactivated by the controller, so bonus visibility is recomputed from
			// the current record.
			Bonus.gameObject.SetActive(Raiting != null && Raiting.Bonus != null);
		}
		Country.enabled = false;
		StartCoroutine(ShowFlag());
	}

	private void OnDisable()
	{
		StopAllCoroutines();
	}

	public void Init(PVPRaitingRecord raiting, bool isForceOutUserEntry = false)
	{
		bool isForceOutUserEntry2 = isForceOutUserEntry;
		_showOpponent = raiting.ShowOpponent;
		Raiting = raiting;
		Nickname.text = Utils.F((string)ModelGame.I.ServerData.GetPhrase("NicknamePVP"), raiting.Nickname, raiting.Level);
		UIWidget component = Place.GetComponent<UIWidget>();
		// Default scale of the place label; only a two-number range uses the smaller 33.
		component.transform.localScale = new Vector3(39f, 39f, 0f);
		// Place text: with no range, the Place number, or a not-available text when it is 0;
		// otherwise (5,5) gives "5", (20,0) gives "20+" and (4,10) gives "4-10".
		if (raiting.PlaceRange == null)
		{
			Place.text = ((raiting.Place == 0) ? ((!isForceOutUserEntry2) ? "N/A" : ModelForceOutPVP.NAPlaceString()) : raiting.Place.ToString());
		}
		else if (raiting.PlaceRange.Item1 == raiting.PlaceRange.Item2)
		{
			Place.text = raiting.PlaceRange.Item1.ToString();
		}
		else if (raiting.PlaceRange.Item1 > 0 && raiting.PlaceRange.Item2 == 0)
		{
			Place.text = raiting.PlaceRange.Item1 + "+";
		}
		else
		{
			component.transform.localScale = new Vector3(33f, 33f, 0f);
			Place.text = raiting.PlaceRange.Item1 + "-" + raiting.PlaceRange.Item2;
		}
		Valour.text = raiting.Valour.ToString();
		PlaceDiff.enabled = raiting.PlaceDiff != 0;
		// A plus is added only for gains: 3 shows "+3" and -2 shows "-2"; zero hides label and
		// icon, though it still picks the up arrow and green.
		PlaceDiff.text = ((raiting.PlaceDiff <= 0) ? string.Empty : "+") + raiting.PlaceDiff;
		PlaceDiffIcon.enabled = raiting.PlaceDiff != 0;
		PlaceDiffIcon.spriteName = ((raiting.PlaceDiff >= 0) ? "placeUp" : "placeDown");
		PlaceDiff.NamedColor = (int)((raiting.PlaceDiff >= 0) ? ColorsNames.Green : ColorsNames.Red);
		// Highlight always for the ForceOut pinned row, never for other ForceOut records, and
		// otherwise only when the uid is the current user's.
		bool flag = false;
		if (isForceOutUserEntry2)
		{
			flag = true;
		}
		else if (raiting.ForceOutRating != null)
		{
			flag = false;
		}
		else
		{
			flag = raiting.UId == ModelGame.I.Client.UserId;
		}
		if (flag)
		{
			Utils.SetSprite(Bg, "cell_orange");
			Utils.SetSprite(PlaceBg, "value_frame_orange");
			Nickname.SetNamedColor(ColorsNames.ButtonOrangeText);
			Place.SetNamedColor(ColorsNames.ButtonOrangeText);
		}
		else
		{
			Utils.SetSprite(Bg, "entry_back");
			Utils.SetSprite(PlaceBg, "value_frame");
			Nickname.SetNamedColor(ColorsNames.Snow);
			Place.SetNamedColor(ColorsNames.Snow);
		}
		SetCountry(Country, raiting.Country, raiting.UId, raiting.FlagId);
		Vector3 localPosition = Nickname.transform.localPosition;
		// Browse follows the end of the nickname, as in the log rows, so the text must be set
		// first.
		localPosition.x += Nickname.TextWidth + 10f;
		localPosition.z = Browse.transform.localPosition.z;
		Browse.transform.localPosition = localPosition;
		if (RankTransform != null)
		{
			// Rank shows only for records from the common rating model.
			RankTransform.gameObject.SetActive(!(Raiting.CommonRating == null));
		}
		// The bonus is only switched on here; for a record without one it is hidden in OnEnable.
		if (raiting.Bonus != null && Bonus != null)
		{
			Bonus.gameObject.SetActive(true);
			Bonus.SetResItem(raiting.Bonus.Item1, raiting.Bonus.Item2, ColorsNames.White);
		}
		Nickname.gameObject.SetActive(_showOpponent);
		Country.gameObject.SetActive(_showOpponent);
		Browse.gameObject.SetActive(_showOpponent);
	}

	private IEnumerator ShowFlag()
	{
		// The flag stays hidden until the end of the frame in which the row was enabled; a row
		// with its opponent hidden keeps the flag off.
		yield return new WaitForEndOfFrame();
		Country.enabled = _showOpponent;
	}

	private void OnFrameClick(GameObject sender)
	{
		// The common rating takes precedence when both models are set; with neither, the click
		// does nothing.
		if (Raiting.CommonRating != null)
		{
			Raiting.CommonRating.GetUserData(Raiting.UId, null);
		}
		else if (Raiting.ForceOutRating != null)
		{
			Raiting.ForceOutRating.ShowPVPInfoViewer(Raiting.UId, Raiting);
		}
	}

	public static void SetCountry(UISprite sprite, string country, int id, int flagId)
	{
		// The country is lowercased, with null becoming empty, and the flag item is matched by
		// flagId among the server items.
		country = ((country != null) ? country.ToLower() : string.Empty);
		ServerData.Item item = Utils.FirstOrDefaultValue(ModelGame.I.ServerData.Items, (ServerData.Item x) => x.Id == flagId);
		string spriteName = UnitInfoRenderer.SetupFlagIcon(country, item, sprite.atlas);
		Utils.SetSprite(sprite, spriteName);
	}
}
