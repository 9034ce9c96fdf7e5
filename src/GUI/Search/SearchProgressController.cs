/*
 * Shows the countdown and progress bar for a mine search. Init caches child widgets by name and
 * must run first, because Update does nothing while no mine is set. Update then refreshes at most
 * once per second from the mine's TimeLeft, Progress01 and BuyTimePrice. _dt starts at 1, so the
 * first Update after Init draws at once. The message subscription lives from Start to OnDestroy.
 */
using System;
using Assets.Plugins.GameModel;
using Evolution.Protocols.Locations;
using ServerData;
using UnityEngine;
using Yarx;

namespace Assets {
	class SearchProgressController : MonoBehaviour {

		private UITiledSprite _doneProgress;
		private UITiledSprite _undoneProgress;
		private Transform _bg;
		private Mine _point;

		private UILabel _text;
		private UILabel _buttonText;
		private UILabel _buttonTextNumber;
		private UILabel _buttonSymbol;

		private CompositeDisposable _subscriptions;
		private float _offset = 52;
		private float _dt = 1;

		void Start() {
			_subscriptions = new CompositeDisposable();

			_subscriptions.Add(CommandsStreams.Main.Subscribe<GUIAfterSwitch>(OnGUIAfterSwitch));
		}

		void OnDestroy() {
			Utils.DisposeAndSetNull(ref _subscriptions);
		}

		void OnGUIAfterSwitch(GUIAfterSwitch msg) {
			
		}

		internal void Init(Mine point) {
			// A null mine leaves any previously set mine and widgets in place.
			if (point == null) return;
			_point = point;
			_bg = transform.FindChildByName("bg");
			_undoneProgress = transform.FindChildByName("background_progress").GetComponent<UITiledSprite>();
			_doneProgress = transform.FindChildByName("foreground_progress").GetComponent<UITiledSprite>();
			_text = transform.FindChildByName("text").GetComponent<UILabel>();
			_buttonText = transform.FindChildByName("buy_search_time_text").GetComponent<UILabel>();
			_buttonTextNumber = transform.FindChildByName("buy_search_time_number_text").GetComponent<UILabel>();
			_buttonSymbol = transform.FindChildByName("buy_search_time_symbol").GetComponent<UILabel>();
			_buttonText.text = _point.Point.Storage.GetPhrase("SearchDontWait");
        }

		void Update() {
			if (_point == null) return;

			// Frame times accumulate until a full second has passed, then the counter restarts
			// from zero.
			_dt += Time.deltaTime;
			if (_dt < 1) return;
			_dt = 0;

			var timeLeft = _point.TimeLeft;
			// Leftover milliseconds round the display up, e.g. 4.3 s left adds a second and shows
			// 00:00:05 instead of 00:00:04.
			if (timeLeft.Milliseconds > 0) {
				timeLeft = timeLeft.Add(new TimeSpan(0, 0, 1));
			}

			_text.text = "{0:00}:{1:00}:{2:00}".F(timeLeft.Hours, timeLeft.Minutes, timeLeft.Seconds);
			
			var undone = _undoneProgress.transform;
			var done = _doneProgress.transform;
			// The filled bar is the progress fraction of the background width minus _offset, e.g.
			// width 352 and Progress01 0.5 give (352 − 52) × 0.5 = 150.
			var width = _point.Progress01 * (_bg.transform.localScale.x - _offset);

			done.localScale = new Vector3(width, done.localScale.y, done.localScale.z);
			undone.localScale = new Vector3(_bg.transform.localScale.x - _offset, done.localScale.y, done.localScale.z);

			_buttonTextNumber.text = _point.BuyTimePrice.ToString();
			_buttonSymbol.text = string.Empty +  (char) 128 + (char) 32 + (char) 32;
        }

		private void ClickHandler(GameObject go) {
			if (go.name == "buy_search_time_button" && _point != null) {
				var point = _point;
				// A successful purchase clears _point, which stops Update from refreshing this
				// widget.
				if (point.BuySearchTime()) _point = null;
			}
		}
	}
}
