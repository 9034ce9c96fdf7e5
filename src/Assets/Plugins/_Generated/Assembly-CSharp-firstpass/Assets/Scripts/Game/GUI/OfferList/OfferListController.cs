/*
 * Lists the current offer of each offer group as a scrollable column of OfferListEntry rows.
 * OnEnable subscribes to offer events and rebuilds the list, and any later Activated or Expired
 * event rebuilds it again. A rebuild reuses existing rows by position and creates rows from the
 * TechEntry template when more are needed. It then destroys any surplus and sorts the rows so the
 * offer with the least time left comes first.
 */
using UnityEngine;
using System;
using System.Collections.Generic;
using Evolution.GameModel;
using Evolution.GameModel.Offers;
using Yarx;

public class OfferListController : MonoBehaviour
{
	#region auto
	private CompositeDisposable _subscriptons;
	
	/// <summary>
	/// Rows in display order; index i holds the i-th row after the latest rebuild.
	/// </summary>
	private List<OfferListEntry> _offers = new List<OfferListEntry>();
	
	public Transform Content;
	public UIGrid EntryGrid;
	public UIDraggablePanel EntryPanel;
	public UIPanel EntryPanelUI;
	public UISprite EntryPanelScrollBg;
	public GameObject TechEntry;

	internal ModelBuildingLaboratory Building { get; private set; }

#endregion

	#region Private 'stuff'

	private void OnEnable()
	{
		// Null when the last building is not a laboratory.
		Building = LocationMapController.LastBuilding as ModelBuildingLaboratory;

		_subscriptons = new CompositeDisposable();

		_subscriptons.Add(CommandsStreams.Main.Subscribe<OfferEvent>(OnModelOffersEvent));

		Invalidate();
	}

	private void Start()
	{
		float cHeight = Mathf.Abs(Content.transform.localPosition.y);
		Vector4 cRange = EntryPanelUI.clipRange;
		// Visible height is the 2D screen height minus the content offset, and the clip centre
		// sits half that height below the top; a 640 screen with offset 75 gives height 565 and
		// centre -282.5.
		cRange.w = UICamera.ScreenHeight2D - cHeight;
		EntryPanelUI.clipRange = new Vector4(cRange.x, - cRange.w / 2f, cRange.z, cRange.w);

		Vector3 scale = EntryPanelScrollBg.transform.localScale;
		scale.y = cRange.w;
		EntryPanelScrollBg.transform.localScale = scale;
	}
	
	private void OnDisable()
	{
		Utils.DisposeAndSetNull(ref _subscriptons);
	}

	private OfferListEntry AddEntry(int index, Offer offer)
	{
		// Indices are filled in order from 0, so an index past the end always means exactly one
		// new row is appended.
		OfferListEntry entry = index >= _offers.Count ? null : _offers[index];
		if (entry == null)
		{
			GameObject obj = TechEntry.MakeGameObj(EntryGrid.transform, string.Empty, true);
			entry = obj.GetComponent<OfferListEntry>();
			_offers.Add(entry);
		}

		entry.Init(this, offer);
		return entry;
	}

	private void UpdateEntryList()
	{
		int cDone = 0;

		foreach (var kvp in ModelGame.I.Offers.Groups)
		{
			if (kvp.Value.CurrentOffer != null)
			{
				AddEntry(cDone++, kvp.Value.CurrentOffer);
			}
		}

		int cOldCount = _offers.Count;
		// Rows beyond the number of current offers are hidden and destroyed, then removed from the
		// list.
		if (cDone < cOldCount)
		{
			for (int i = cDone; i < cOldCount; ++i)
			{
				var go = _offers[i].gameObject;
				go.SetActive(false);
				Destroy(go);
			}
			_offers.RemoveRange(cDone, cOldCount - cDone);
		}
		
		_offers.Sort((OfferListEntry a, OfferListEntry b) => a.Offer.LifeTime.TimeLeft.TotalSeconds.CompareTo(b.Offer.LifeTime.TimeLeft.TotalSeconds));
		
		for (int i = 0; i < _offers.Count; ++i)
		{
			// Zero-padded, increasing names keep alphabetical order equal to list order; with 3
			// rows they run from entry_00999996 to entry_00999998.
			_offers[i].name = Utils.F("entry_{0:D8}", 999999 - _offers.Count + i);
		}
		
		EntryGrid.Reposition();
		EntryPanel.ResetPosition();
	}

	private OfferListEntry GetEntry(Offer offer)
	{
		return _offers.Find(item => item.Offer == offer);
	}

	private void Invalidate()
	{
		UpdateEntryList();
	}

	#endregion

	#region Event Handlers

	private void OnModelOffersEvent(OfferEvent msg)
	{
		if (msg.EventType == OfferEvent.EventTypeE.Activated || msg.EventType == OfferEvent.EventTypeE.Expired)
		{
			Invalidate();
		}
	}

	#endregion
}
