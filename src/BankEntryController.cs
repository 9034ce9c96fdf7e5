/*
 * Fills one bank offer row from a server bank good and buys that good when clicked. InitEntry
 * picks between a one-time layout and a normal layout by activating one root and deactivating the
 * other. Both layouts keep the good for ClickHandler and pick a gold or diamond pile icon. The
 * normal layout also shows bonus amounts with a struck-out old amount, a percent badge and a
 * highlighted style for selected goods. ClearEntry returns the normal layout to an empty default
 * look and forgets the good.
 */
using Assets.Plugins.Common;
using Evolution.Util;
using UnityEngine;
using Constants = Assets.Plugins.GameModel.Constants;

public class BankEntryController : MonoBehaviour
{
	/// <summary>
	/// Local label positions: the Y values place the struck old amount below, or the amount in the
	/// middle or raised when a bonus shows. The X values anchor the amount for centered or
	/// right-aligned layouts.
	/// </summary>
	private const float OLD_Y = -17.5f;
	private const float STRIKE_Y = -18.0f;
	private const float NORMAL_Y = 0.5f;
	private const float HIGH_Y = 15.5f;
	
	private const float CENTER_X = -68f;
	private const float RIGHT_X = -94f;
	
	/// <summary>
	/// Pile sprite names take the icon size as the digit, e.g. size 3 gives diamond_pile_03.
	/// </summary>
	private const string DIAMOND_PILE = "diamond_pile_0{0}";
	private const string GOLD_PILE = "gold_pile_0{0}";
	
	public GameObject NormalRoot;
	public UILabel Amount;
	public UILabel OldAmount;
	public UISprite Strikeout;
	public UILabel AmountBonus;
	public UILabel BuyNowLabel;
	public UILabel Price;
	public UILabel CurrencyAbbrev;
	public UISprite ButtonBg;
	public UISprite EntryBg;
	public UISprite PileIco;
	public UISprite SpecialFlag;
	public GameObject OneTimeRoot;
	public UILabel OneTimePrice;
	public UILabel OneTimeAmount;
	public UISprite OneTimePileIco;
	public UILabel OneTimeCurrencyAbbrev;

	private ServerData.BankGood _myGood;
	
	/// <summary>
	/// Index 0 is the normal style and index 1 the style for selected goods; entryBackgrounds uses
	/// the same indexing.
	/// </summary>
	private readonly string[] buttonBgs = new[]
	{
		"button_green",
		"button_orange"
	};

	private readonly string[] entryBackgrounds = new[]
	{
		"button_bg_olive",
		"button_bg_orange"
	};
	
	void ClickHandler(UnityEngine.GameObject button)
	{
		if (button == null)
			UnityEngine.Debug.LogWarning("button");

		// Purchases the good stored by the last InitEntry, passing the current discount percent;
		// the null button only logs a warning.
		ModelGame.I.PurchasesManager.Buy(_myGood,ModelGame.I.BankDiscounts.AddPercents);
	}
	
	private void InitEntryOneTime(ServerData.BankGood entry)
	{
		NormalRoot.SetActiveRecursively(false);
		OneTimeRoot.SetActiveRecursively(true);
		_myGood = entry;

		var pileCount = entry.IconSize;
		
		// Icon sizes below 1 fall back to the smallest pile, so 0 gives gold_pile_01 or
		// diamond_pile_01.
		if (pileCount < 1)
			pileCount = 1;
		
		bool special = entry.Selected;
		
		bool isDiamond = entry.Item.Type == ServerData.Item.TypeE.Diamond;
		
		// Every item type other than diamond gets a gold pile.
		string spriteName = !isDiamond ? D.Fmt(GOLD_PILE,pileCount) : D.Fmt(DIAMOND_PILE,pileCount);
		
		OneTimePileIco.spriteName = spriteName;
		OneTimePileIco.MakePixelPerfect();
		
		int amount = entry.Count;
		
		OneTimeAmount.text = string.Empty + amount;
		
		OneTimePrice.text = D.Fmt("{0}",entry.StorePrice);
		
		OneTimeCurrencyAbbrev.text = entry.StoreCurrency;
	}

	public void InitEntry(ServerData.BankGood entry)
	{
		if (entry.OneTime)
			InitEntryOneTime(entry);
		else
			InitEntryNormal(entry);
	}
	private void InitEntryNormal(ServerData.BankGood entry)
	{
		OneTimeRoot.SetActiveRecursively(false);
		NormalRoot.SetActiveRecursively(true);
		_myGood = entry;

		var pileCount = entry.IconSize;
		
		if (pileCount < 1)
			pileCount = 1;
		
		bool special = entry.Selected;
		
		bool isDiamond = entry.Item.Type == ServerData.Item.TypeE.Diamond;
		
		string spriteName = !isDiamond ? D.Fmt(GOLD_PILE,pileCount) : D.Fmt(DIAMOND_PILE,pileCount);
		
		PileIco.spriteName = spriteName;
		PileIco.MakePixelPerfect();
		
		int discount = entry.BonusPercentForGUI;
		
		// A bonus exists only when the bonus count is set and differs from the base count; for
		// example 100 with bonus 120 shows 120 raised in gold above the struck-out 100.
		bool hasBonus = (entry.CountWithBonus != entry.Count) && (entry.CountWithBonus != 0);

		int amount = hasBonus ? entry.CountWithBonus : entry.Count;
		
		int oldAmount = entry.Count;
		
		float newY = hasBonus ? HIGH_Y : NORMAL_Y;
		
		Constants.ColorsNames newC = hasBonus
		? Constants.ColorsNames.Gold
		: Constants.ColorsNames.Snow;
		
		Amount.text = string.Empty + amount;
		
		OldAmount.text = string.Empty + oldAmount;
		
		// The badge percent only chooses the alignment and badge. Whether the old amount and
		// strikeout show depends on hasBonus, so the two can differ.
		if (discount > 0)
		{
			Amount.effectDistance = new Vector2(2f,2f);
			
			Amount.pivot = UIWidget.Pivot.Right;
			
			OldAmount.pivot = UIWidget.Pivot.Right;
			
			Strikeout.pivot = UIWidget.Pivot.Right;
			
			Amount.transform.localPosition = new Vector3(RIGHT_X,newY,0f);
			
			OldAmount.transform.localPosition = new Vector3(RIGHT_X,OLD_Y,0f);
			
			// The strikeout is shifted 6 inward from the amount anchor, +6 here and -6 for the
			// centered layout, with a z of -1.
			Strikeout.transform.localPosition = new Vector3(RIGHT_X + 6f,STRIKE_Y,-1f);
			
			AmountBonus.enabled = true;
		
			// The badge text starts with the percent, e.g. 20 gives 20% followed by the FREE text.
			AmountBonus.text = Utils.F("{0}%\\nFREE",discount);
		} else
		{
			Amount.pivot = UIWidget.Pivot.Center;
			
			OldAmount.pivot = UIWidget.Pivot.Center;
			
			Strikeout.pivot = UIWidget.Pivot.Center;

			Amount.transform.localPosition = new Vector3(CENTER_X,newY,0f);

			OldAmount.transform.localPosition = new Vector3(CENTER_X,OLD_Y,0f);

			Strikeout.transform.localPosition = new Vector3(CENTER_X - 6f,STRIKE_Y,-1f);
			
			AmountBonus.enabled = false;
		}
		
		Amount.color = Constants.ColorsValues[newC];
		
		OldAmount.enabled = hasBonus;
		
		Strikeout.enabled = hasBonus;
		
		Price.text = D.Fmt("{0}",entry.StorePrice);

		CurrencyAbbrev.text = entry.StoreCurrency;
		
		SpecialFlag.enabled = special;
		
		// A selected good switches the button and row backgrounds to the orange variants, shows
		// the flag, and colours the buy label gold.
		ButtonBg.spriteName = !special ? buttonBgs[0] : buttonBgs[1];
		
		EntryBg.spriteName = !special ? entryBackgrounds[0] : entryBackgrounds[1];
		
		BuyNowLabel.color = Constants.ColorsValues[special
		       ? Constants.ColorsNames.Gold
		       : Constants.ColorsNames.ButtonGreenText
		];
		
		BuyNowLabel.text = ModelGame.I.ServerData.GetPhrase("BuyNow");
	}
	
	public void ClearEntry()
	{
		_myGood = null;
		var stdSpriteName = D.Fmt(GOLD_PILE,1);
		
		PileIco.spriteName = stdSpriteName;
		
		PileIco.MakePixelPerfect();
		
		PileIco.alpha = 1f;
		
		// Keeps the current z and resets only x and y to the centered, no-bonus position.
		Amount.transform.localPosition = new Vector3(CENTER_X,NORMAL_Y,Amount.transform.localPosition.z);
		
		Amount.color = Constants.ColorsValues[Constants.ColorsNames.Snow];

		Amount.text = "0";
		
		Price.text = "0";

		CurrencyAbbrev.text = string.Empty;
		
		SpecialFlag.enabled = false;
		
		ButtonBg.spriteName = buttonBgs[0];
		
		EntryBg.spriteName = entryBackgrounds[0];
		
		BuyNowLabel.color = Constants.ColorsValues[Constants.ColorsNames.ButtonGreenText];
		
		BuyNowLabel.text = ModelGame.I.ServerData.GetPhrase("BuyNow");
		
		OldAmount.enabled = false;
		
		Strikeout.enabled = false;
	}

	private Yarx.CompositeDisposable _subscriptions;
	
	private void OnEnable()
	{
		_subscriptions = new Yarx.CompositeDisposable();
	}

	private void OnDisable()
	{
		_subscriptions.Dispose();
	}
}
