/*
 * Shows one rank entry in a rank list. Init stores the rank, fills in the title and icon, adds a
 * valour counter for ranks with positive Valour, then calls UpdateCurrent. UpdateCurrent hides
 * entries ordered below the start rank. Other ranks get a left-aligned title without a progress
 * bar, with loot shown only for ranks above the player's. The player's own rank gets a centred
 * title and the static UpdateRankProgress, which sizes the foreground bar by valour.
 */
using Yarx;

using UnityEngine;

public class RankItemController : MonoBehaviour
{
    private CompositeDisposable _subscriptions;

    public GameObject ResourceCounterPrefab;

    public Transform CountersRoot;

    public UISprite RankIcon;

    public UILabel RankTitle;

    public UITiledSprite ProgressBg;

    public UITiledSprite ProgressFg;

    public UISprite ProgressFrameBg;

    public GameObject LootRoot;

    public ServerData.PlayerRank Rank
    {
        get;
        private set;
    }

    public void Init(ServerData.PlayerRank rank)
    {
        this.Rank = rank;

        this.RankTitle.text = rank.Title;
        this.RankIcon.spriteName = rank.Icon;

        this.RankIcon.MakePixelPerfect();

        // A counter is created only when Valour is positive, so zero-valour ranks show none.
        if (rank.Valour > 0)
        {
            var resourceCounter = Utils.MakeGameObj(this.ResourceCounterPrefab, this.CountersRoot, string.Empty, true).GetComponent<PVPCellItem>();
            resourceCounter.SetText(rank.Valour.ToString(), Assets.Plugins.GameModel.Constants.ColorsNames.Snow);
        }

        this.UpdateCurrent();
    }

    /// <summary>
    /// The foreground bar's width comes from its x scale, measured against the background bar's x
    /// scale.
    /// </summary>
    public static void UpdateRankProgress(Evolution.GameModel.ModelUnit unit, ServerData.PlayerRank nextRank, UIWidget ProgressBg, UIWidget ProgressFg, UIWidget ProgressFrameBg, UILabel RankTitle, bool showRankName = true)
    {
        ProgressBg.enabled = true;
        ProgressFg.enabled = true;
        ProgressFrameBg.enabled = true;

        var oldRank = unit.Rank;
        var progressScale = ProgressFg.transform.localScale;

        // This is a reference comparison. A null or unchanged target is drawn as a full bar.
        if((object)nextRank == (object)oldRank || nextRank == null)
        {
            // Both arguments equal oldRank.Valour, so a valour of 500 prints "500/500".
            RankTitle.text = showRankName == false ? Utils.F("{0}/{0}", oldRank.Valour, oldRank.Valour) : Utils.F("{0}", oldRank.Title);
            progressScale.x = ProgressBg.transform.localScale.x;
        }
        else
        {
            RankTitle.text = Utils.F("{0} {1}/{2}", showRankName == false ? string.Empty : nextRank.Title, unit.Valour.CurrentValue, nextRank.Valour);

            // With a background scale of 200, current valour 30 and a target of 120, the result is
            // 200 * 30 / 120 = 50.
            progressScale.x = ProgressBg.transform.localScale.x * unit.Valour.CurrentValue / nextRank.Valour;
        }
        
        ProgressFg.transform.localScale = progressScale;
    }

    public void UpdateCurrent()
    {
        if(this.Rank.Order < ModelGame.I.ServerData.Settings.StartRank.Order)
        {
            this.gameObject.SetActive(false);
            return;
        }

        // The test is by reference, so only the player's own rank object takes the progress
        // branch.
        if ((object)this.Rank != (object)ModelGame.I.Player.Rank)
        {
            Evolution.Util.NguiUtil.ShowWidgetsRecursively(this.LootRoot, this.Rank.Order > ModelGame.I.Player.Rank.Order);

            this.ProgressBg.enabled = false;
            this.ProgressFg.enabled = false;

            this.ProgressFrameBg.enabled = false;

            this.RankTitle.pivot = UIWidget.Pivot.Left;
            var pos = this.RankTitle.transform.localPosition;
            pos.x = this.ProgressBg.transform.localPosition.x + 10;
            this.RankTitle.transform.localPosition = pos;
        }
        else
        {
            Evolution.Util.NguiUtil.ShowWidgetsRecursively(this.LootRoot, false);
            this.RankTitle.pivot = UIWidget.Pivot.Center;

            var pos = this.RankTitle.transform.localPosition;
            // The title sits half the bar's x scale past the bar's x position.
            pos.x = this.ProgressBg.transform.localPosition.x + this.ProgressBg.transform.localScale.x / 2;
            this.RankTitle.transform.localPosition = pos;

            RankItemController.UpdateRankProgress(ModelGame.I.Player, this.Rank, this.ProgressBg, this.ProgressFg, this.ProgressFrameBg, this.RankTitle);

        }
    }
}
