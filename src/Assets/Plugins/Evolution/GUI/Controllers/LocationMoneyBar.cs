/*
 * Money bar that shows two warehouse counts and animates their changes. When a count changes, the
 * label rolls along CounterAnimation from the value shown at that moment to the new one. On an
 * increase the icon's parent pulses along IconAnimation; otherwise a ResourceIconAnimator object
 * is spawned. The subscriptions only set targets and reset timers, and Update advances the timers
 * by ModelGame's GameDT each frame until each curve's last key time has passed. Clicking opens the
 * Bank screen.
 */
using Assets.Plugins.Evolution.Util;
using Evolution.Protocols;
using System;
using Yarx;
using UnityEngine;
using Assets.Plugins.Evolution.GUI.Location;

/// <summary>
/// Locatin money bar.
/// </summary>
public class LocationMoneyBar : MonoBehaviour
{
    #region Inspector
    public UILabel MoneyCount;
    public UISprite MoneyIco;
    public UILabel DiamondCount;
	public UISprite DiamondIco;	
	public ServerData.Item.TypeE MoneyEntryType;
	/// <summary>
	/// Only picks the money icon; the money count itself comes from MoneyEntryType.
	/// </summary>
	public ServerData.Item.TypeE MoneyIconType;
	public ServerData.Item.TypeE DiamondEntryType;

	public AnimationCurve CounterAnimation;
	public AnimationCurve IconAnimation;
    #endregion
	
	CompositeDisposable _subscriptions;
	
	/// <summary>
	/// True until the first value arrives after a subscribe; that value seeds all counts instead of
	/// animating.
	/// </summary>
	bool _moneyFirstChange = true;
	bool _diamondFirstChange = true;
	int _moneyCount; //the last updated count
	int _diamondCount;
	int _currentMoneyCount; //the animation count
	int _currentDiamondCount;
	/// <summary>
	/// Start value of the running roll. It is set to the count on screen when a change arrives, so
	/// a change mid-roll continues from where the label is.
	/// </summary>
	int _prevMoneyCount;
	int _prevDiamondCount;
	
	/// <summary>
	/// Seconds since the last change; once past the curve's last key time, Update stops writing the
	/// label.
	/// </summary>
	float _moneyCounterTimer = 0f;
	float _diamondCounterTimer = 0f;
	
	float _moneyIconAnimationTimer = 0f;
	float _diamondIconAnimationTimer = 0f;
	
	#region EntryPoints
	void ClickHandler(GameObject button)
	{
		// Does nothing while the Bank screen is already current or a dialog is open, so Bank is
		// not pushed on top of itself.
		if ( GUIController.I.CurrentGUI != GUIType.Bank && !GUIController.I.IsDialogVisible)
		{
			GUIController.I.Push(GUIType.Bank, false);
		}
	}
    #endregion

    #region Functions

	void Awake()
	{
	}
	
	void OnEnable()
	{
		UpdateMoneyBarSubscriptions();
	}
	
	public void UpdateMoneyBarSubscriptions()
	{
		_moneyFirstChange = true;
		_diamondFirstChange = true;
		
		if (_subscriptions != null)
		{
			_subscriptions.Dispose();
		}
		
		// Both counts share this one group, so calling this again rebinds both at once.
		_subscriptions = new CompositeDisposable();
		
		var rec = ModelGame.I.Warehouse.GetCountableByType(MoneyEntryType);
		UnityAssert.AssertNotNull(rec, "Fackup");
		
		_subscriptions.Add(rec.Count.Subscribe(OnMoneyCountChanged));
		
		string icoName = ItemTypeToIcons.TypeToIcoName_64x68(MoneyIconType);
		UnityAssert.AssertNotNull(icoName, "Fackup");
		
		MoneyIco.spriteName = icoName;
		
		rec = ModelGame.I.Warehouse.GetCountableByType(DiamondEntryType);
		UnityAssert.AssertNotNull(rec, "Fackup");
		
		_subscriptions.Add(rec.Count.Subscribe(OnDiamondCountChanged));
		
		icoName = ItemTypeToIcons.TypeToIcoName_64x68(DiamondEntryType);
		UnityAssert.AssertNotNull(icoName, "Fackup");
		
		DiamondIco.spriteName = icoName;
	}

    void OnMoneyCountChanged(int count)
    {
		if (_moneyFirstChange)
		{
			_currentMoneyCount = count;
			_moneyCount = count;
			_prevMoneyCount = count;
			_moneyFirstChange = false;
			// MaxValue keeps the icon pulse from playing for the seed value, because Update only
			// runs it while the timer is at most the curve length.
			_moneyIconAnimationTimer = float.MaxValue;
			MoneyCount.text = string.Format("{0}", _currentMoneyCount);
		} 
		else
		{
			// Example: the label shows 40 mid-roll toward 50 when 30 arrives. The roll restarts
			// from 40 toward 30, and since 30 is not above 50, the decrease effect spawns. An
			// equal count also takes the decrease branch.
			_prevMoneyCount = _currentMoneyCount;
			
			if (count > _moneyCount)
			{
				_moneyIconAnimationTimer = 0f;
			} else
			{
				ShowDecreaseIcon(MoneyIco.transform.parent.gameObject);
			}
			
			_moneyCount = count;
			_moneyCounterTimer = 0f;
        }
    }

	void OnDiamondCountChanged(int count)
    {
		if (_diamondFirstChange)
		{
			_currentDiamondCount = count;
			_diamondCount = count;
			_prevDiamondCount = count;
			_diamondFirstChange = false;
			_diamondIconAnimationTimer = float.MaxValue;
			DiamondCount.text = string.Format("{0}", _currentDiamondCount);
		} 
		else
		{
			_prevDiamondCount = _currentDiamondCount;
			
			if (count > _diamondCount)
			{
				_diamondIconAnimationTimer = 0f;
			} else
			{
				ShowDecreaseIcon(DiamondIco.transform.parent.gameObject);
			}

			_diamondCount = count;
			_diamondCounterTimer = 0f;
        }
    }

	/// <summary>
	/// Builds an object from the given one through Utils.MakeGameObj, adds a ResourceIconAnimator
	/// and places it beside the original with the same local position and scale.
	/// </summary>
	private void ShowDecreaseIcon(GameObject gameObject)
	{
		var tmpSpriteObj = Utils.MakeGameObj(gameObject, null, string.Empty);
		tmpSpriteObj.AddComponent<ResourceIconAnimator>();
		
		tmpSpriteObj.transform.parent = gameObject.transform.parent;
		tmpSpriteObj.transform.localPosition = gameObject.transform.localPosition;
		tmpSpriteObj.transform.localScale = gameObject.transform.localScale;
	}
	
    void OnDisable()
    {
		_subscriptions.Dispose();
    }

    void Start()
    {
    }
	
	void Update()
	{
		float longTime, eval;
		
		// The last key time of each curve is taken as that animation's length.
		longTime = CounterAnimation[CounterAnimation.length - 1].time;
		
		if (_moneyCounterTimer <= longTime)
		{
			_moneyCounterTimer += ModelGame.I.GameDT;
			
			if (_moneyCounterTimer > longTime)
			{
				_currentMoneyCount = _moneyCount;
			} else
			{
				// Example: prev 100, target 200 and a curve value of 0.5 give 150 after rounding.
				_currentMoneyCount = Mathf.RoundToInt(Mathf.Lerp(_prevMoneyCount, _moneyCount, CounterAnimation.Evaluate(_moneyCounterTimer)));
			}
			
			MoneyCount.text = string.Format("{0}", _currentMoneyCount);
		}

		if (_diamondCounterTimer <= longTime)
		{
			_diamondCounterTimer += ModelGame.I.GameDT;
			
			if (_diamondCounterTimer > longTime)
			{
				_currentDiamondCount = _diamondCount;
			} else
			{
				_currentDiamondCount = Mathf.RoundToInt(Mathf.Lerp(_prevDiamondCount, _diamondCount, CounterAnimation.Evaluate(_diamondCounterTimer)));
			}
			
			DiamondCount.text = string.Format("{0}", _currentDiamondCount);
		}
		
		longTime = IconAnimation[IconAnimation.length - 1].time;
		
		if (_moneyIconAnimationTimer <= longTime)
		{
			_moneyIconAnimationTimer += ModelGame.I.GameDT;
			
			if (_moneyIconAnimationTimer > longTime)
			{
				// Scale is snapped back to one at the end, so the icon does not stay at a
				// mid-curve size.
				MoneyIco.transform.parent.localScale = Vector3.one;
			} else
			{
				eval = IconAnimation.Evaluate(_moneyIconAnimationTimer);
				MoneyIco.transform.parent.localScale = new Vector3(eval, eval, eval);
			}
		}

		if (_diamondIconAnimationTimer <= longTime)
		{
			_diamondIconAnimationTimer += ModelGame.I.GameDT;
			
			if (_diamondIconAnimationTimer > longTime)
			{
				DiamondIco.transform.parent.localScale = Vector3.one;
			} else
			{
				eval = IconAnimation.Evaluate(_diamondIconAnimationTimer);
				DiamondIco.transform.parent.localScale = new Vector3(eval, eval, eval);
			}
		}
	}

    #endregion
}
