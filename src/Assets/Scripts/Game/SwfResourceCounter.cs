/*
 * Shows a resource icon with a count and animates it into view. SetItemCount sets the icon on the
 * SWF clip and the optional sprite, then formats the count from the item type and the flags. It
 * also lays out the label and background from the measured text width and stores Width so callers
 * can place counters in a row. Update waits Delay seconds, starts the SWF, and grows the y scale
 * along ScaleAnimation. It plays a sound once at the halfway point and, after the full duration,
 * replaces the SWF with the static sprite. SortLootX orders counters by x.
 */
using System;
using pumpkin.swf;
using UnityEngine;
using Assets.Plugins.GameModel;

public class SwfResourceCounter : MonoBehaviour {
    /// <summary>
    /// Advances only while Delay is positive.
    /// </summary>
    private float _delayTimer;

    private float _timer;
    /// <summary>
    /// Makes gotoAndPlay run only once after the delay.
    /// </summary>
    private bool _isSwfPlaing;
    private bool _isPlayedSound;
    public float Delay;
    public float AnimationDuration;

    public UILabel Count;

    public UISlicedSprite Bg;

    public AnimationCurve ScaleAnimation;

    public ServerData.Item ResItem;
    public int ResCount;

    public float Width { get; private set; }
    public MovieClipBehaviour IconSwf;
    public UISprite IconSprite;

    /// <summary>
    /// Optional sound gate; when it is null the sound always plays.
    /// </summary>
    public Func<bool> IsPlaySound;

    public void SetItemCount(ServerData.Item item, int count, int bonusCount = 0,
                             bool checkAvaliable = false, bool positiveValue = false, bool negativeValue = false) {
        ResItem = item;
        ResCount = count;
        Bg.color = Color.white;
        if (item != null) {
            string icon = item.IconName();
            IconSwf.movieClip.setSymbolName(icon);
            if (IconSprite != null) {
                Utils.SetSprite(IconSprite, icon, true);
                // The sprite stays hidden while the SWF plays and is shown in Update after the
                // animation ends.
                IconSprite.enabled = false;
            }
        }
        if (item != null && item.Type == ServerData.Item.TypeE.Time) {
            // Count is read as seconds, so 3725 becomes 01:02:05. TimeSpan.Hours drops whole days,
            // so 90000 seconds shows as 01:00:00.
            TimeSpan diff = new TimeSpan(0, 0, count);
            Count.text = Utils.F("{0:00}:{1:00}:{2:00}", diff.Hours, diff.Minutes, diff.Seconds);
        } else if (checkAvaliable && item != null && ModelGame.I.Warehouse.GetCountableById(item).Count.CurrentValue < count) {
            Count.text = Constants.RedTextColorString + count + "[-]";
        } else if (positiveValue) {
            Count.text = Constants.GreenTextColorString + "+" + count + "[-]";
            Bg.spriteName = "cell_green";
        } else if (negativeValue) {
            Count.text = Constants.RedTextColorString + count + "[-]";
            Bg.spriteName = "cell_red";
        } else {
            Count.text = count.ToString();
        }
        if (bonusCount > 0) {
            // The bonus is appended in green after whichever format was chosen above.
            Count.text += Constants.GreenTextColorString + "+" + bonusCount + "[-]";
        }

        const int iconOffsetX = 5;
        // An item gets 60 units of icon space; without an item only 10 are reserved.
        int iconWidth = (ResItem != null) ? 60 : 10;
        float countWidth = Count.relativeSize.x * Count.transform.localScale.x;
        var countPos = Count.transform.localPosition;
        countPos.x = iconWidth + iconOffsetX;
        Count.transform.localPosition = countPos;
        // For a text width of 40 the total is 60 + 40 + 10 = 110. The background then gets x scale
        // 110 - 30 = 80 and starts at x = 30, the icon's centre. iconWidth / 2 is integer
        // division.
        Width = iconWidth + countWidth + iconOffsetX * 2;
        var bgLocalScale = Bg.transform.localScale;
        bgLocalScale.x = Width - iconWidth / 2;
        Bg.transform.localScale = bgLocalScale;
        var bgPos = Bg.transform.localPosition;
        bgPos.x = iconWidth / 2;
        Bg.transform.localPosition = bgPos;
        // Holds the first frame until Update starts playback.
        IconSwf.movieClip.gotoAndStop(0);
    }

    private void Update() {
        if (Delay > 0) {
            _delayTimer += Time.deltaTime;

            if (_delayTimer < Delay) {
                return;
            }
        }
        if (!_isSwfPlaing) {
            _isSwfPlaing = true;
            IconSwf.movieClip.gotoAndPlay(0);
        }
        _timer += Time.deltaTime;

        float t = _timer / AnimationDuration;
        float maxTime = ScaleAnimation[ScaleAnimation.length - 1].time;
        // The whole curve plays in the first half of the duration and its end value is then held.
        // With a duration of 0.7 and 0.35 s elapsed, t = 0.5 and the curve is evaluated at its
        // last key.
        float y = ScaleAnimation.Evaluate(Mathf.Clamp(t * maxTime * 2, 0, maxTime));

        transform.localScale = new Vector3(1, y, 1);

        // Fires once, just after the scale curve has reached its end.
        if(!_isPlayedSound && _timer > AnimationDuration/2) {
            if (IsPlaySound == null || IsPlaySound.Invoke()) {
                SoundController.I.PlayGUISound("win_menu_star", false);
            }
            _isPlayedSound = true;
        }

        // Runs only when a sprite exists; after the full duration the sprite replaces the SWF,
        // whose object is destroyed.
        if (IconSprite != null && !IconSprite.enabled && _timer > AnimationDuration) {
            IconSprite.enabled = true;
            Destroy(IconSwf.gameObject);
        }
    }

    /// <summary>
    /// Comparison for List.Sort that orders counters by ascending local x.
    /// </summary>
    public static int SortLootX(SwfResourceCounter x, SwfResourceCounter y) {
        float lx = x.transform.localPosition.x;
        float ly = y.transform.localPosition.x;
        if (lx > ly) {
            return 1;
        }
        return lx < ly ? -1 : 0;
    }
}
