/*
 * Shows a scrolling rating table for one of four sources and pins the current user's row in a
 * separate entry under the list. Init stores the rating kind, the outer panel and a fallback
 * bottom space, sizes the panels and calls Invalidate, which runs UpdateItems. UpdateItems pulls
 * records from GetRecordsList, reuses or clones PVPRaitingEntry rows under the grid, and destroys
 * surplus rows. It then fills UserEntry, from the player's own ForceOutPVP place for that kind and
 * otherwise from the user's row found in the list. Finally the grid lays the rows out and the clip
 * area returns to the top.
 */
using System.Collections.Generic;
using static Assets.Plugins.GameModel.Constants;
using Assets.Plugins.GameModel.PVP;
using Evolution.GameModel;
using UnityEngine;
using System;

public class PVPRaitingController : MonoBehaviour
{
	public enum RaitingType
	{
		World,
		Local,
		LocalUser,
		ForceOutPVP
	}

	private bool _visible;
	/// <summary>
	/// Pooled rows; after each refresh its length equals the record count.
	/// </summary>
	private List<PVPRaitingEntry> _items = new List<PVPRaitingEntry>();
	private RaitingType _raitingType;
	/// <summary>
	/// The first list row whose user id is the current user's; cleared at the start of each refresh
	/// and never set for ForceOutPVP.
	/// </summary>
	internal PVPRaitingEntry _itemUser;
	private Yarx.CompositeDisposable _subscriptions;
	private UIDraggablePanel _ownerPanel;
	/// <summary>
	/// Used as the pinned row's height when UserEntry or its collider is missing.
	/// </summary>
	private float _defaulBottomSpace;
	public UIDraggablePanel VerticalPanel;
	public PhraseLabel ListEmptyLabel;
	public UISprite EntryPanelScrollBg;
	public UIGrid EntryList;
	public PVPRaitingEntry UserEntry;
	public PVPRaitingEntry Entry;

	public Evolution.Client.ModelPVP PVP
	{
		get
		{
			return ModelGame.I.Client.PVP;
		}
	}

	public void Init(RaitingType raitingType, UIDraggablePanel ownerPanel, float defaulBottomSpace = 0f)
	{
		_defaulBottomSpace = defaulBottomSpace;
		_ownerPanel = ownerPanel;
		_visible = true;
		_raitingType = raitingType;
		AdjustSize();
		Invalidate();
	}

	public void Release()
	{
		_visible = false;
	}

	private void ResetPosition()
	{
		UIPanel uIPanel = VerticalPanel.GetComponent<UIPanel>();
		Vector4 clipRange = uIPanel.clipRange;
		// Centres the clip on the top edge shifted by half a grid cell: with clip height 500 and
		// cell height 60, the centre y is -250 + 30 = -220.
		uIPanel.clipRange = new Vector4(0f, (0f - clipRange.w) / 2f + EntryList.cellHeight / 2f, clipRange.z, clipRange.w);
		VerticalPanel.transform.localPosition = new Vector3(0f, -80f, 0f);
	}

	private Vector3 GetSize()
	{
		Vector2 screenSize2D = UICamera.ScreenSize2D;
		// Space reserved for the pinned user row: its collider height, or the fallback given to
		// Init.
		float num = ((!(UserEntry != null) || !(UserEntry.Box != null)) ? _defaulBottomSpace : UserEntry.Box.size.y);
		float num2 = 210f;
		float num3 = (float)screenSize2D.y - num2;
		// x is the screen width, y the list height and z that height minus the pinned row; a
		// screen 800 high with a row 70 high gives y 590 and z 520.
		return new Vector3((float)screenSize2D.x, num3, num3 - num);
	}

	private void AdjustSize()
	{
		Vector3 size = GetSize();
		// The clip uses the shorter z height so rows never scroll under the pinned entry, while
		// the background spans the full y height.
		VerticalPanel.GetComponent<UIPanel>().clipRange = new Vector4(0f, 0f, (float)size.x, (float)size.z);
		Vector3 localScale = EntryPanelScrollBg.transform.localScale;
		localScale.y = size.y;
		EntryPanelScrollBg.transform.localScale = localScale;
		if ((bool)UserEntry)
		{
			Vector3 localPosition = UserEntry.transform.localPosition;
			// Puts the pinned row 8 units below the background's bottom: for y 590 it sits at
			// -598.
			localPosition.y = (0f - size.y) - 8f;
			UserEntry.transform.localPosition = localPosition;
		}
	}
	
	private void UpdateItems()
	{
		int i = 0;
		_itemUser = null;
		bool flag = false;
		List<PVPRaitingRecord> recordsList = GetRecordsList();
		for (int j = 0; j < recordsList.Count; j++)
		{
			PVPRaitingRecord raiting = recordsList[j];
			PVPRaitingEntry pVPRaitingEntry = ((i < _items.Count) ? _items[i] : null);
			if (pVPRaitingEntry == null)
			{
				pVPRaitingEntry = Utils.MakeGameObj(Entry.gameObject, EntryList.transform).GetComponent<PVPRaitingEntry>();
				_items.Add(pVPRaitingEntry);
			}
			pVPRaitingEntry.name = "entry" + j;
			// Reactivated because an earlier refresh may have hidden this row as the user's
			// duplicate.
			pVPRaitingEntry.gameObject.SetActive(true);
			i++;
			pVPRaitingEntry.Init(raiting);
			ProfileDraggableContents component = pVPRaitingEntry.GetComponent<ProfileDraggableContents>();
			component.SetPanels(_ownerPanel, VerticalPanel);
			// Only the first match counts; flag records whether it is the list's last row.
			if (_itemUser == null && raiting.UId == ModelGame.I.Client.UserId && _raitingType != RaitingType.ForceOutPVP)
			{
				_itemUser = pVPRaitingEntry;
				flag = j == recordsList.Count - 1;
			}
		}
		if (_items.Count > i)
		{
			for (int k = i; k < _items.Count; k++)
			{
				_items[k].gameObject.SetActive(false);
				UnityEngine.Object.Destroy(_items[k].gameObject);
			}
			_items.RemoveRange(i, _items.Count - i);
		}
		// In ForceOutPVP mode the pinned row is built from the player's own place, not from the
		// list.
		if (_raitingType == RaitingType.ForceOutPVP && UserEntry != null)
		{
			ModelForceOutPVP forceOutPVP = ModelGame.I.Client.ForceOutPVP;
			ModelUnit player = ModelGame.I.Player;
			Evolution.Client.GameClient client = ModelGame.I.Client;
			PVPRaitingRecord pVPRaitingRecord = new PVPRaitingRecord(null, forceOutPVP, client.UserId, player.Name, (int)player.Level.CurrentValue, forceOutPVP.Place, null, 0, 0, client.UserCountry, client.UserFlagId, forceOutPVP.GetPVPBonusForPlace(forceOutPVP.Place), true)
			{
				ForceUserName = true
			};
			// The record has no place range, and the true flag makes a place of 0 show the
			// ForceOut not-available text instead of "N/A".
			UserEntry.Init(pVPRaitingRecord, true);
			UserEntry.gameObject.SetActive(true);
			if (_itemUser != null && _itemUser.gameObject != null)
			{
				_itemUser.gameObject.SetActive(false);
			}
		}
		else if (_itemUser != null && UserEntry != null)
		{
			// The pinned row copies the user's list record and shows only when the list has rows;
			// the copy in the list stays visible only when it is the last row.
			UserEntry.Init(_itemUser.Raiting);
			UserEntry.gameObject.SetActive(_items.Count > 0);
			_itemUser.gameObject.SetActive(!flag);
		}
		else if (UserEntry != null)
		{
			// With no user row in the list, the pinned row is hidden.
			UserEntry.gameObject.SetActive(false);
		}
		// Grid layout runs after every row has been activated or hidden.
		EntryList.Reposition();
		ListEmptyLabel.enabled = _items.Count == 0;
		ResetPosition();
	}

	public void Update()
	{
	}

	private List<PVPRaitingRecord> GetRecordsList()
	{
		// Starts from the world list; each of the other kinds replaces it.
		List<PVPRaitingRecord> list = PVP.WorldRaiting;
		if (_raitingType == RaitingType.World)
		{
			list = PVP.WorldRaiting;
		}
		else if (_raitingType == RaitingType.Local)
		{
			list = PVP.LocalRaiting;
		}
		else if (_raitingType == RaitingType.LocalUser)
		{
			list = PVP.LocalUserRaiting;
		}
		else if (_raitingType == RaitingType.ForceOutPVP)
		{
			// ForceOutPVP builds a fresh list from the place entries instead of reading a stored
			// one.
			list = new List<PVPRaitingRecord>();
			ModelForceOutPVP forceOutPVP = ModelGame.I.Client.ForceOutPVP;
			foreach (ModelForceOutPVP.PlaceRatingEntry placeRatingEntry in ModelGame.I.Client.ForceOutPVP.PlaceRatingEntries)
			{
				// Entries with a player become named records with their place range; ForceUserName
				// follows whether the player is real.
				if (placeRatingEntry.Player != null)
				{
					PVPRaitingRecord pVPRaitingRecord = new PVPRaitingRecord(null, forceOutPVP, placeRatingEntry.Player.Uid, placeRatingEntry.Player.Name, placeRatingEntry.Player.Level, placeRatingEntry.MinPlace, Tuple.Create(placeRatingEntry.MinPlace, placeRatingEntry.MaxPlace), 0, 0, placeRatingEntry.Player.Country, placeRatingEntry.Player.Flag, placeRatingEntry.Bonus, true)
					{
						ForceUserName = placeRatingEntry.Player.IsRealPlayer
					};
					list.Add(pVPRaitingRecord);
				}
				else if (placeRatingEntry.MinPlace > 0 && placeRatingEntry.MaxPlace == 0)
				{
					// Entries with no player are kept only for open ranges (min place above 0, max
					// 0), which the row shows as "min+"; other empty entries are dropped.
					PVPRaitingRecord pVPRaitingRecord2 = new PVPRaitingRecord(null, forceOutPVP, 0, null, 0, placeRatingEntry.MinPlace, Tuple.Create(placeRatingEntry.MinPlace, placeRatingEntry.MaxPlace), 0, 0, string.Empty, 0, placeRatingEntry.Bonus, false);
					list.Add(pVPRaitingRecord2);
				}
			}
		}
		return list;
	}

	public void Invalidate()
	{
		UpdateItems();
	}
}
