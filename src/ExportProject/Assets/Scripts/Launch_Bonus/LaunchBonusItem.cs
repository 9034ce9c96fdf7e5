/*
 * One day cell of the launch bonus chain. Init uses saved values to decide whether the day is
 * reachable and already claimed, then styles the button as taken, takeable or locked. It picks the
 * reward from the highest qualifying VIP level or from the default day rewards, and previews the
 * next VIP tier's reward for the same day. OnRewardClick grants a reachable, unclaimed reward,
 * records and saves the claim, sends a metric and shows an item popup.
 */
using UnityEngine;
using Evolution.GameModel;
using Assets.Plugins.Common;
using Assets.Plugins.GameModel;

public class LaunchBonusItem : MonoBehaviour 
{
	public PVPCellItem DaysItem;
    public PVPCellItem Vip1Item;

    public UILabel Info;
    public UISprite ButtonBg;
    public UISprite Marker;

    private bool _isTaken;
    private bool _enabled;

    private ServerData.ItemCount _reward;
	private int _index;

    public void Init(int index)
    {
		_index = index;
        Vip1Item.gameObject.SetActive(false);
		// Indexes beyond the default DaysReward array leave everything unchanged except the hidden
		// VIP preview.
		if (index < ModelGame.I.ServerData.Settings.DaysReward.Length)
		{
            var count = ModelGame.I.Values.Get("LaunchBonusDaysChainCount", 1);
            // A missing or non-positive chain count is treated as 1, so day 0 is reachable.
            if (count <= 0) count = 1;
			// A day counts as taken if its own flag is saved or it lies before the current chain
			// day. With a count of 3, days 0 and 1 are taken, day 2 can be taken and days 3 onward
			// are locked.
			_isTaken = ModelGame.I.Values.Get("LauncBonusEntry_" + index, false) || (index < (Mathf.Max(0, count - 1)));
            _enabled = index < count;

            if (_enabled)
            {
                if (_isTaken)
                {
                    Info.effectStyle = UILabel.Effect.Shadow;
                    Info.text = ModelGame.I.ServerData.GetPhrase("LaunchBonusItemTaken");
                    Utils.SetSprite(ButtonBg, "frame_gray1", true);
                    Marker.enabled = false;
                }
                else
                {
                    Info.effectStyle = UILabel.Effect.None;
                    Info.text = ModelGame.I.ServerData.GetPhrase("LaunchBonusItemTake");
					Utils.SetSprite(ButtonBg, "QuestButton", true);
                    Marker.enabled = false;
                }
            }
            else
            {
                Info.effectStyle = UILabel.Effect.None;
                Info.text = GetInfoPhrase(index); 
                Utils.SetSprite(ButtonBg, "questCountBack", true);
                Marker.enabled = false;
            }

            // A qualifying VIP level's DayRewards replace the defaults; with none, the default
            // reward for this day is used.
            var vipLvl = GetMaxVipLevelWithReward(ModelGame.I.VipLevel.CurrentValue);
            _reward = null;
            if (vipLvl == null)
            {
                _reward = ModelGame.I.ServerData.Settings.DaysReward[index];
            }
            else
            {
                if (vipLvl.DayRewards != null && vipLvl.DayRewards.Length > index)
                {
                    _reward = vipLvl.DayRewards[index];
                }
            }

            if (_reward != null)
            {
                this.DaysItem.gameObject.SetActive(true);
                DaysItem.SetResItem(_reward.Item, _reward.Count, Constants.ColorsNames.Snow, null);
            }
            else
            {
                this.DaysItem.gameObject.SetActive(false);
            }

            // GetNextVip receives the qualifying level, or 0 when none qualifies; the VIP item
            // stays hidden if the tier it returns has no reward for this day.
            int lvl = vipLvl != null ? vipLvl.Level : 0;
            var nextVip = LaunchBonusController.GetNextVip(lvl);
            if (nextVip != null)
            {
                lvl = nextVip.Level;
                if (nextVip.DayRewards != null && nextVip.DayRewards.Length > index)
                {
                    var addReward = nextVip.DayRewards[index];
                    Vip1Item.gameObject.SetActive(true);
                    Vip1Item.SetResItem(addReward.Item, addReward.Count, Constants.ColorsNames.ButtonOrangeText, null);
                }
            }
        }
    }

    /// <summary>
    /// Returns the VIP level with the highest Level not above the given one that has exactly seven
    /// day rewards, or null when none matches; because the comparison is strict, the first match
    /// wins a tie.
    /// </summary>
    private static ServerData.VipLevel GetMaxVipLevelWithReward(int vipLevel)
    {
        int resultLevel = int.MinValue;
        ServerData.VipLevel vip = null;
        foreach (var item in ModelGame.I.ServerData.VipLevels)
        {
            if (item.Value.Level > resultLevel
                && item.Value.Level <= vipLevel
                && item.Value.DayRewards != null && item.Value.DayRewards.Length == 7)
            {
                resultLevel = item.Value.Level;
                vip = item.Value;
            }
        }

        return vip;
    }

    /// <summary>
    /// Locked cells show a waiting phrase per day: index 1 uses the 2-days phrase, up to index 6
    /// with the 7-days one, and any other index falls back to the take phrase.
    /// </summary>
    private string GetInfoPhrase(int index)
    {
        var phrase = ModelGame.I.ServerData.GetPhrase("LaunchBonusItemTake");

        switch (index)
        {
            case 1: phrase = ModelGame.I.ServerData.GetPhrase("LaunchBonusItem2Days"); break;
            case 2: phrase = ModelGame.I.ServerData.GetPhrase("LaunchBonusItem3Days"); break;
            case 3: phrase = ModelGame.I.ServerData.GetPhrase("LaunchBonusItem4Days"); break;
            case 4: phrase = ModelGame.I.ServerData.GetPhrase("LaunchBonusItem5Days"); break;
            case 5: phrase = ModelGame.I.ServerData.GetPhrase("LaunchBonusItem6Days"); break;
            case 6: phrase = ModelGame.I.ServerData.GetPhrase("LaunchBonusItem7Days"); break;
            default: phrase = ModelGame.I.ServerData.GetPhrase("LaunchBonusItemTake"); break;
        }

        return  phrase;
    }

    private void OnRewardClick(GameObject sender)
    {
        // These checks stop a reward from being granted twice or before its day is reached.
        if(_reward != null && !_isTaken && _enabled)
        {
            ModelGame.I.Warehouse.AddItem(_reward.Item, _reward.Count);

            _isTaken = true;
            // The saved flag makes this day count as taken in later Init calls.
            ModelGame.I.Values.Set("LauncBonusEntry_" + _index, true);

            Info.effectStyle = UILabel.Effect.Shadow;
            Info.text = ModelGame.I.ServerData.GetPhrase("LaunchBonusItemTaken");
            Utils.SetSprite(ButtonBg, "frame_gray1", true);
            Marker.enabled = false;

            ModelGame.I.DoSaveGameImpl(Assets.Plugins.GameModel.GameSaveContextE.LaunchBonusRewardClick);

            // The last metric value is the one-based day number.
            UnityApi.AddMetricWithId(367, 1, (int)ModelGame.I.Player.Level.CurrentValue, this._index + 1);

            int n = ModelGame.I.Warehouse.GetTotalCount(_reward.Item);
            // The popup shows the gained count and the new warehouse total, starting at the
            // label's screen point.
            GUIController.I.ShowItemPopup(_reward.Item, _reward.Count, n, false, GUIController.CalculateScreenPoint(Info.gameObject));
        }
    }
}
