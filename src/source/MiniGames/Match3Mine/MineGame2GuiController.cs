/*
 * Drives the energy progress GUI of the second mine game. SetEntryes stores the rewards, fills the
 * labels and icons, and sets the slider's scale. While enabled, the component subscribes to
 * MineBonusChan. Each update reads the Energy count, moves the slider and highlights the rewards
 * that have been reached. OnDisable disposes the subscription and clears the cached state, so
 * SetEntryes is needed again after re-enabling.
 */
using Assets.Plugins.GameModel;
using Evolution.GameModel;
using Evolution.Protocols.Battle;
using System.Collections.Generic;
using UnityEngine;
using Yarx;
using System;

public class MineGame2GuiController : MonoBehaviour
{
    // dict usage
    private static readonly Tuple<ServerData.Item.TypeE> _key =
        Tuple.Create(ServerData.Item.TypeE.Energy);
    /// <summary>
    /// Energy symbol, colour tag and count, with [-] closing the NGUI colour tag.
    /// </summary>
    private const string LBL_FMT = "{0}{1}{2}[-]";

    private Yarx.CompositeDisposable _subscriptions;

    public UISlider Game2ProgressBar;
    public UISprite[] BonusSprites;
    public UILabel[] EnergyLabels;
    public UISprite[] MeasureLines;

    private ServerData.SpecialOffers.Match3Mine2.Reward[] _rewardsCache;
    private int _energySoFar;

    readonly Vector2 MAX_ICON_SIZE = new Vector2(60, 60);
    /// <summary>
    /// Starts at 1 so the slider division has a nonzero divisor before rewards are set.
    /// </summary>
    private float _maxPrice = 1;

    /// <summary>
    /// Returns null before SetEntryes. Otherwise it returns the items whose threshold is at or
    /// below the earned energy: with thresholds 10, 20 and 30 and 25 energy, the first two are
    /// returned, together with the Energy type and 25.
    /// </summary>
    public Tuple<List<ServerData.Item>, ServerData.Item.TypeE, int> GetRewardItems()
    {
        if (_rewardsCache == null)
            return null;

        // thresolded by currenct earned energy
        var result = new List<ServerData.Item>();
        for (int i = 0; i < _rewardsCache.Length; i++)
        {
            var rew = _rewardsCache[i];
            if (rew.Count <= _energySoFar)
            {
                result.Add(rew.Item);
            }
        }

        return Tuple.Create(result, Key.Item1, _energySoFar);
    }

    public Transform IndicatorPosition { get; private set; }

    public static Tuple<ServerData.Item.TypeE> Key { get { return _key; } }

    private string CreateLabel(int count, bool orange = false)
    {
        var orstr = !orange ? Constants.WhiteTextColorString : Constants.OrangeTextColorString;
        return string.Format(LBL_FMT, Constants.EnergySymbol, orstr, count);
    }

    /// <summary>
    /// Indexes EnergyLabels and BonusSprites by reward, so each array needs at least as many
    /// entries as there are rewards.
    /// </summary>
    internal void SetEntryes(ServerData.SpecialOffers.Match3Mine2.Reward[] rewards)
    {
        _rewardsCache = rewards;

        for (int i = 0; i < _rewardsCache.Length; i++)
        {
            var tSpr = _rewardsCache[i];
            // After the loop, this holds the highest reward threshold, or 1 if every threshold is
            // lower.
            _maxPrice = Mathf.Max(_maxPrice, tSpr.Count);

            var lbl = EnergyLabels[i];
            lbl.text = CreateLabel(tSpr.Count);

            var spr = BonusSprites[i];
            spr.spriteName = ServerDataExtensions.GetIconNameFromGarbage(tSpr.Item.Picture, string.Empty);
            var scale = Utils.SqueezeIntoFrame(spr.transform.localScale, MAX_ICON_SIZE);
            spr.transform.localScale = scale;
        }

        // Stretches the scale so the top threshold does not fill the bar: a maximum of 30 becomes
        // about 32.5, so reaching 30 sets the slider to about 0.92.
        _maxPrice /= 0.9231f;
        foreach (var ml in MeasureLines)
        {
            ml.enabled = false;
        }
    }

    private void Awake()
    {
        // Target position that FakeTileController flies the bonus icon to.
        IndicatorPosition = EnergyLabels[0].transform;
    }

    private void OnEnable()
    {
        // subscribe
        _subscriptions = new Yarx.CompositeDisposable();
        _subscriptions.Add(MineGameController.MineBonusChan.Subscribe(OnBonusChanged));
    }

    private void OnDisable()
    {
        // unsubscribe
        _subscriptions.Dispose();
        // reset
        _maxPrice = 0;
        _energySoFar = 0;
        _rewardsCache = null;
    }

    private void OnSliderChange(float value)
    {

    }

    private void OnBonusChanged(Dictionary<Tuple<ServerData.Item.TypeE>, int> dictionary)
    {
        int resVariety;
        // If Energy is absent, resVariety stays 0.
        dictionary.TryGetValue(Key, out resVariety);

        // For example, 15 energy over a scale of 32.5 gives 0.46, and Clamp01 holds the value
        // within 0 to 1.
        Game2ProgressBar.sliderValue = Mathf.Clamp01(resVariety / _maxPrice);
        _energySoFar = resVariety;

        if (_rewardsCache == null)
            return;

        // update tags
        for (int i = 0; i < EnergyLabels.Length; i++)
        {
            var sprLbl = EnergyLabels[i];
            var sprDat = _rewardsCache[i];

            // Still-white text marks a reward that has not been highlighted yet, so each reward
            // turns orange and shows its measure line only once.
            if (sprDat.Count <= resVariety && sprLbl.text.Contains(Constants.WhiteTextColorString)) // artificial
            {
                sprLbl.text = CreateLabel(sprDat.Count, true);
                MeasureLines[i].enabled = true;
            }
        }
    }
}
