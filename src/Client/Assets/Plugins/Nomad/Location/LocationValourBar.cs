/*
 * Shows the player's Valour count and animates its changes. On enable it subscribes to
 * ModelGame.I.Player.Valour, and it drops the subscription on disable. The first value is written
 * straight to the label. Each later value starts a tween from the number on screen to the new
 * count, played by Update along CounterAnimation. An increase also makes the icon pop along
 * IconAnimation, and a decrease spawns a separate decrease icon.
 */
using Assets.Plugins.GameModel;
using UnityEngine;
using ServerData;
using System;

public class LocationValourBar : MonoBehaviour
{

	public UILabel MoneyCount;
	public UISprite MoneyIco;
	public Item.TypeE MoneyEntryType;
	public AnimationCurve CounterAnimation;
	public AnimationCurve IconAnimation;

    Yarx.CompositeDisposable _subscriptions;


	private bool _moneyFirstChange = true;
	private int _moneyCount;
	private int _currentMoneyCount;
	private int _prevMoneyCount;

	private float _moneyCounterTimer = 0;
	private float _moneyIconAnimationTimer = 0;

	void ClickHandler(GameObject button) {
		// Clicks are ignored while another dialog is open, so message boxes do not stack.
		if ( GUIController.I == null || GUIController.I.IsDialogVisible ) return;

		GUIController.I.ShowMessageBox( "ValourDesc", "OK", () => {}, false,
			GUIController.CalculateScreenPoint( button ) );
	}

	void Awake()
	{
	}

    void OnEnable()
    {
        UpdateMoneyBarSubscriptions();
    }

	public void UpdateMoneyBarSubscriptions() {
        // Re-arming the first-change flag makes the next value after resubscribing appear without
        // a tween. The old subscription is disposed so that values are not handled twice.
        _moneyFirstChange = true;

        if (_subscriptions != null)
            _subscriptions.Dispose();

        _subscriptions = new Yarx.CompositeDisposable();
        _subscriptions.Add(ModelGame.I.Player.Valour.Subscribe(OnMoneyCountChanged));
	}

	void OnMoneyCountChanged(int count)
	{
		if( _moneyFirstChange )
		{
			_currentMoneyCount = count;
			_moneyCount = count;
			_prevMoneyCount = count;
			_moneyFirstChange = false;

			// Timers set to MaxValue are past every curve's last key, so Update leaves the label
			// and icon alone.
			_moneyIconAnimationTimer = float.MaxValue;
			_moneyCounterTimer = float.MaxValue;

			MoneyCount.text = string.Format("{0}", _currentMoneyCount);
		}
		else
		{
			// The tween starts from the number currently shown. For example, if 120 is on screen
			// mid-tween from 100 to 150 and 200 arrives, the tween runs from 120 to 200.
			_prevMoneyCount = _currentMoneyCount;
			if (count > _moneyCount)
			{
				
			    _moneyIconAnimationTimer = 0;
			}
			else
			{
			    ShowDecreaseIcon(MoneyIco.transform.parent.gameObject);
			}

			_moneyCount = count;
			_moneyCounterTimer = 0;
		}
	}

	private void ShowDecreaseIcon(GameObject gameObject)
	{
		// Clones the icon's parent and places the copy as its sibling at the same position and
		// scale. ResourceIconAnimator then drives the copy.
		var icon = Utils.MakeGameObj(gameObject, null, string.Empty, true);
		icon.AddComponent<ResourceIconAnimator>();
		icon.transform.parent = gameObject.transform.parent;
		icon.transform.localPosition = gameObject.transform.localPosition;
		icon.transform.localScale = gameObject.transform.localScale;
	}

    void OnDisable() {
        Utils.DisposeAndSetNull(ref _subscriptions);
	}

	private void Start()
	{
	}

	// Update is called once per frame
	private void Update()
	{
		// The last key's time marks the end of a curve; a timer at or below it means the animation
		// is still running.
		var lastFrame = CounterAnimation[CounterAnimation.length - 1].time;
		if( _moneyCounterTimer <= lastFrame )
		{
			_moneyCounterTimer += Time.deltaTime;			
			// The final step writes the exact target, so rounding the interpolated value cannot
			// leave the label off by one.
			if( _moneyCounterTimer > lastFrame )
				_currentMoneyCount = _moneyCount;				
			else 
				_currentMoneyCount = Mathf.RoundToInt(Mathf.Lerp(_prevMoneyCount, _moneyCount, CounterAnimation.Evaluate(_moneyCounterTimer)));
		
			MoneyCount.text = string.Format("{0}", _currentMoneyCount);
		}

		lastFrame = IconAnimation[IconAnimation.length - 1].time;
		if( _moneyIconAnimationTimer <= lastFrame )
		{
			_moneyIconAnimationTimer += Time.deltaTime;	
			// After the curve ends, the icon is snapped back to unit scale.
			if( _moneyIconAnimationTimer > lastFrame )
				MoneyIco.transform.parent.localScale = Vector3.one;
			else
			{				
				var scale = IconAnimation.Evaluate(_moneyIconAnimationTimer);
				MoneyIco.transform.parent.localScale = new Vector3(scale, scale, scale);
			}				
		}	
	}
}
