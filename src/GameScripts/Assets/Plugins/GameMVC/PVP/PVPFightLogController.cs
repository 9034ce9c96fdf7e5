/*
 * Builds a scrolling fight-log list from records supplied by a callback, reusing win and lose row
 * objects across refreshes. Init stores the callback and the revenge flag, sizes the clip panel to
 * the screen, then calls Invalidate, which runs UpdateItems. UpdateItems walks the records in
 * order and takes the next pooled row of the matching result type, or clones the WinEntry or
 * LoseEntry template under EntryList. It stacks the rows downward by each row's collider height
 * and destroys rows left over from a longer earlier list. It then shows the empty label when no
 * rows remain and moves the clip area back to the top.
 */
using System.Collections.Generic;
using UnityEngine;

public class PVPFightLogController : MonoBehaviour
{
	private bool _visible;
	/// <summary>
	/// Pooled rows kept between refreshes; the first N of each pool are reused in record order,
	/// where N is the number of records with that result.
	/// </summary>
	private List<PVPWinLogEntry> _winItems = new List<PVPWinLogEntry>();
	private List<PVPLoseLogEntry> _loseItems = new List<PVPLoseLogEntry>();
	public UIDraggablePanel Owner;
	public UIDraggablePanel VerticalPanel;
	public PhraseLabel ListEmptyLabel;
	public UISprite EntryPanelScrollBg;
	public Transform EntryList;
	public PVPWinLogEntry WinEntry;
	public PVPLoseLogEntry LoseEntry;

	/// <summary>
	/// Called on each refresh to get the records; while it is null, UpdateItems builds no rows and
	/// empties both pools.
	/// </summary>
	private FuncD<List<PVPLogRecord>> _getFightLogAction;
	/// <summary>
	/// Passed to every row's Init as its second argument, which PVPLogEntry stores as its
	/// common-log flag.
	/// </summary>
	private bool _allowRevenge;

	public void Init(FuncD<List<PVPLogRecord>> getFightLogAction, bool allowRevenge = true)
	{
		_allowRevenge = allowRevenge;
		_getFightLogAction = getFightLogAction;
		_visible = true;
		// Sizing runs before Invalidate so the clip height is already set when ResetPosition reads
		// it.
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
		// Centres the clip region on the list's top edge: with a clip height of 590 the centre y
		// becomes -295, so rows placed below y 0 start at the top of the view.
		uIPanel.clipRange = new Vector4(0f, (0f - clipRange.w) / 2f, clipRange.z, clipRange.w);
		VerticalPanel.transform.localPosition = new Vector3(0f, -40f, 0f);
	}

	private void AdjustSize()
	{
		Vector2 screenSize2D = UICamera.ScreenSize2D;
		float num = 0f;
		// Subtracted from the screen height to get the visible list height, e.g. a screen 800 high
		// gives 800 - 0 - 210 = 590.
		float num2 = 210f;
		float num3 = (float)screenSize2D.y - num - num2;
		VerticalPanel.GetComponent<UIPanel>().clipRange = new Vector4(0f, 0f, (float)screenSize2D.x, num3);
		Vector3 localScale = EntryPanelScrollBg.transform.localScale;
		// The scroll background is stretched through its local y scale to the same visible height.
		localScale.y = num3;
		EntryPanelScrollBg.transform.localScale = localScale;
	}

	private void UpdateItems()
	{
		int winEntriesUsed = 0;
		int loseEntriesUsed = 0;
		// Running y of the next row's top edge; it only decreases, so rows stack downward from 0.
		float num = 0f;
		if (_getFightLogAction != null)
		{
			List<PVPLogRecord> list = _getFightLogAction();
			for (int i = 0; i < list.Count; i++)
			{
				PVPLogRecord entry = list[i];
				PVPLogEntry item = null;
				switch (entry.Result)
				{
				case PVPLogRecord.ResultE.Lose:
				{
					// Reuse the pooled lose row at this lose index, or clone a new one when the
					// pool is shorter.
					PVPLoseLogEntry pVPLoseLogEntry = ((loseEntriesUsed < _loseItems.Count) ? _loseItems[loseEntriesUsed] : null);
					loseEntriesUsed++;
					if (pVPLoseLogEntry == null)
					{
						pVPLoseLogEntry = Utils.MakeGameObj(LoseEntry.gameObject, EntryList).GetComponent<PVPLoseLogEntry>();
						_loseItems.Add(pVPLoseLogEntry);
					}
					item = pVPLoseLogEntry;
					break;
				}
				case PVPLogRecord.ResultE.Win:
				{
					PVPWinLogEntry pVPWinLogEntry = ((winEntriesUsed < _winItems.Count) ? _winItems[winEntriesUsed] : null);
					winEntriesUsed++;
					if (pVPWinLogEntry == null)
					{
						pVPWinLogEntry = Utils.MakeGameObj(WinEntry.gameObject, EntryList).GetComponent<PVPWinLogEntry>();
						_winItems.Add(pVPWinLogEntry);
					}
					item = pVPWinLogEntry;
					break;
				}
				}
				item.name = "entry" + i;
				// Centres the row half its collider height below the running offset: two rows 100
				// high land at y -50 and -150.
				item.transform.localPosition = new Vector3(0f, num - item.Box.size.y / 2f, 0f);
				num -= item.Box.size.y;
				item.Init(entry, _allowRevenge);
				// Each row's drag component gets both the outer Owner panel and the inner
				// VerticalPanel.
				ProfileDraggableContents component = item.GetComponent<ProfileDraggableContents>();
				component.SetPanels(Owner, VerticalPanel);
			}
		}
		// Rows beyond those used in this refresh are hidden, destroyed and removed, so the pool
		// length equals the number of lose records.
		if (_loseItems.Count > loseEntriesUsed)
		{
			for (int num2 = loseEntriesUsed; num2 < _loseItems.Count; num2++)
			{
				// Deactivated first because Destroy only takes effect later in the frame, so the
				// stale row does not show until then.
				_loseItems[num2].gameObject.SetActive(false);
				UnityEngine.Object.Destroy(_loseItems[num2].gameObject);
			}
			_loseItems.RemoveRange(loseEntriesUsed, _loseItems.Count - loseEntriesUsed);
		}
		if (_winItems.Count > winEntriesUsed)
		{
			for (int num3 = winEntriesUsed; num3 < _winItems.Count; num3++)
			{
				_winItems[num3].gameObject.SetActive(false);
				UnityEngine.Object.Destroy(_winItems[num3].gameObject);
			}
			_winItems.RemoveRange(winEntriesUsed, _winItems.Count - winEntriesUsed);
		}
		// Read after trimming, so it reflects only the current records.
		ListEmptyLabel.enabled = _winItems.Count == 0 && _loseItems.Count == 0;
		ResetPosition();
	}

	public void Invalidate()
	{
		UpdateItems();
	}
}
