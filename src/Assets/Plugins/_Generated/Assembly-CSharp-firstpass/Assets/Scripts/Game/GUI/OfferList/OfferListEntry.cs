/*
 * One row of the offer list. Init binds it to its controller and offer and draws the icon and
 * title, pressing highlights it, and clicking opens OfferWindow for the offer. Update refreshes
 * the countdown each frame.
 */
using UnityEngine;
using System;
using static Assets.Plugins.GameModel.Constants;
using Evolution.GameModel.Offers;

public class OfferListEntry : MonoBehaviour
{
	#region auto
	private Vector3 _iconSize;
	
	public OfferListController Owner { get; private set; }
	internal Offer Offer { get; private set; }
	public UISprite Icon;
	public UISprite IconFrame;
	public UISprite SelSprite;
	public UILabel TitleLabel;
	public UILabel StateLabel;
#endregion

	private void Awake()
	{
		// The icon box is the starting scale shrunk by 10 in x and y, so 80x80 gives 70x70; every
		// later icon is stretched into it.
		_iconSize = Icon.transform.localScale - new Vector3(1f, 1f, 0f) * 10f;

	}

	internal void Init(OfferListController owner, Offer tech)
	{
		Owner = owner;
		Offer = tech;

		Invalidate();
	}

	private void Select(bool select)
	{
		SelSprite.enabled = select;
		IconFrame.enabled = select;
		// The frame sprite switches between the selected and plain look together with the title
		// colour.
		Utils.SetSprite(IconFrame, select ? "cross_hair_frame_boss" : "GrayClass", true);
		TitleLabel.SetNamedColor(select ? ColorsNames.HeaderGold : ColorsNames.Silver);
	}

	private void OnItemDown(GameObject sender)
	{
		Select(true);
	}

	private void OnItemUp(GameObject sender)
	{
		Select(false);
	}

	private void OnItemClick(GameObject sender)
	{
		OfferWindow.Show(this.Offer);
	}
	
	private void Update()
	{
		// Offer must be set by Init before the first Update; hours come from TotalHours, so 30
		// hours shows as 30:00:00.
		TimeSpan timeLeft = Offer.LifeTime.TimeLeft;
		StateLabel.text = Utils.F("{0:D2}:{1:D2}:{2:D2}", (int)timeLeft.TotalHours, timeLeft.Minutes, timeLeft.Seconds);
	}

	public void Invalidate()
	{
		OfferWindow.SetOfferPicture(Icon, Offer);
		Icon.StretchSprite(_iconSize, false, true, false);

		TitleLabel.text = Offer.Data.Title;

		Select(false);
	}
}
