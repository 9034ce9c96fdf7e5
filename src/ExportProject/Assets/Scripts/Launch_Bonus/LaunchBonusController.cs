/*
 * Drives the launch bonus screen: each time the GUI finishes switching, it lays out the day items,
 * fills the VIP labels with the next VIP levels that have a full week of day rewards, and
 * refreshes the marker reward. Subscriptions live from OnEnable to OnDisable. A click on the
 * marker reward spends marker items on one reward from a server list and advances a saved index
 * that cycles through that list.
 */
using UnityEngine;
using Yarx;
using Evolution.GameModel;
using Assets.Plugins.Common;

public class LaunchBonusController : MonoBehaviour 
{
    public const int MAX_DAYS = 7;
    /// <summary>
    /// Key in the saved values for the position in the settings' super reward list that the next
    /// marker purchase takes.
    /// </summary>
    private const string LAUNCH_BONUS_MARKER_REWARD_INDEX = "LaunchBonusMarkerRewardIndex";

	private CompositeDisposable _subscriptions;
	public LaunchBonusItem[] Items;
    public UILabel[] VipLvlLabels;
    public UILabel MarkerRewardDesc;
    public OrdealReward MarkerReward;
    public UILabel MarkerCount;
    public UISprite ButtonTakeMarkerReward;
    public UILabel ButtonTakeMarkerLabel;

	private void OnEnable()
	{
		_subscriptions = new CompositeDisposable();
		_subscriptions.Add(CommandsStreams.Main.Subscribe<GUIAfterSwitch>(OnGUIAfterSwitch));

        // Any change to the marker item count, including the one written back after a purchase,
        // refreshes the marker reward.
        _subscriptions.Add(ModelGame.I.Warehouse.GetCountableByType(ServerData.Item.TypeE.MarkerForDaysPrize).Count.Subscribe(OnMarkerForDaysPrize));
	}

	private void OnDisable()
	{
		_subscriptions.Dispose();
	}

    private void OnMarkerForDaysPrize(int obj)
    {
        SetMarkerReward();
    }

	private void OnGUIAfterSwitch(GUIAfterSwitch obj)
	{
        Init();
	}

	private void Init()
	{
        NpcController.Left.Init("Trader", false);
		int max = Items.Length;
		for (int i = 0; i < max; i++)
		{
			Items[i].Init(i);
		}	

        // Each label shows a VIP level above the previous label's level, starting above the
        // player's current level; once no higher qualifying level exists, that label and every
        // later one are hidden. E.g. at level 2 with only levels 3 and 5 qualifying, three labels
        // show 3, 5 and hidden.
        int nextLvl = ModelGame.I.VipLevel.CurrentValue;
        for (int i = 0; i < VipLvlLabels.Length; i++)
        {
            var vip = GetNextVip(nextLvl);
            if (vip != null)
            {
                nextLvl = vip.Level;
                VipLvlLabels[i].gameObject.SetActive(true);
                VipLvlLabels[i].text = Utils.F(ModelGame.I.ServerData.GetPhrase("LaunchBonusVipLabel"), vip.Level);
            }
            else
            {
                VipLvlLabels[i].gameObject.SetActive(false);
            }
        }

        SetMarkerReward();
	}

	/// <summary>
	/// Returns the lowest VIP level above currentLvl that has at least 7 day rewards, or null when
	/// none does.
	/// </summary>
	public static ServerData.VipLevel GetNextVip(int currentLvl)
	{
        int resultLvlNum = int.MaxValue;
        ServerData.VipLevel vip = null;
        foreach (var item in ModelGame.I.ServerData.VipLevels)
		{
            if (item.Value.Level > currentLvl
                && item.Value.DayRewards != null && item.Value.DayRewards.Length >= 7
                && item.Value.Level < resultLvlNum)
            {
                resultLvlNum = item.Value.Level;
                vip = item.Value;
            }
		}

        return vip;
	}

    private void SetMarkerReward()
    {
    }

    /// <summary>
    /// Returns null when the settings hold no super reward list; otherwise the index must lie
    /// within the list.
    /// </summary>
    private ServerData.DaysSuperRewardInfo GetMarkerRewardItem(int index)
    {
        if (ModelGame.I.ServerData.Settings.DaysSuperRewardItems != null
            && ModelGame.I.ServerData.Settings.DaysSuperRewardItems.Length > 0)
        {
            return ModelGame.I.ServerData.Settings.DaysSuperRewardItems[index];
        }
        return null;
    }

    private ServerData.Item _savedRevard = null;
    private void ClickHandler(GameObject button)
    {
        if (_savedRevard != null && button != null)
            GUIController.I.ShowGrenadesItemPopup(_savedRevard, button.transform.localPosition);
    }

    private void OnMarkerRewardClick()
    {
        // The index defaults to 0 when none has been saved yet.
        var index = ModelGame.I.Values.Get(LAUNCH_BONUS_MARKER_REWARD_INDEX, 0);
        var revard_item = GetMarkerRewardItem(index);
        var coins = ModelGame.I.Warehouse.GetCountableByType(ServerData.Item.TypeE.MarkerForDaysPrize).Count.CurrentValue;
        var cost = revard_item.Price;
        // When the player holds fewer markers than the price, nothing happens.
        if (cost <= coins)
        {
            ModelGame.I.Warehouse.AddItem(revard_item.Item, revard_item.ItemsCount);
            coins -= cost;
            // Pushing the new count through the observable also fires OnMarkerForDaysPrize.
            ModelGame.I.Warehouse.GetCountableByType(ServerData.Item.TypeE.MarkerForDaysPrize).Count.OnNext(coins);
            
            // The index wraps around: with 3 rewards, index 2 advances to 3 and is reset to 0.
            index++;
            if (index >= ModelGame.I.ServerData.Settings.DaysSuperRewardItems.Length)
            {
                index = 0;
            }

            ModelGame.I.Values.Set(LAUNCH_BONUS_MARKER_REWARD_INDEX, index);

            SetMarkerReward();
           
            // Saved after the items, the count and the index have all changed, so the whole
            // purchase is persisted together.
            ModelGame.I.DoSaveGameImpl(Assets.Plugins.GameModel.GameSaveContextE.LaunchBonusController);

            // The total held after the purchase, shown in the popup beside the amount received.
            int n = ModelGame.I.Warehouse.GetTotalCount(revard_item.Item);
            GUIController.I.ShowItemPopup(revard_item.Item, revard_item.ItemsCount, n, false, GUIController.CalculateScreenPoint(MarkerReward.Sprite.gameObject));
        }
    }
}
