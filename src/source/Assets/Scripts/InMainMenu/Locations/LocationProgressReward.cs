/*
 * Draws one location progress reward as a button in one of three states: taken, completed, or in
 * progress with a kill count. Clicking takes the reward unless it is already taken.
 */
using static Assets.Plugins.GameModel.Constants;
using Evolution.GameModel;
using UnityEngine;

public class LocationProgressReward : MonoBehaviour
{
    public UILabel Info;
    public UISprite ButtonBg;
    public UISprite Marker;
    public PVPCellItem RewardCell;

    public ModelLocationProgress.Reward Reward { get; private set; }


    public void Init(ModelLocationProgress.Reward reward)
    {
        Reward = reward;

        // Taken is checked before IsCompleted, so a reward that is both shows as taken.
        if (reward.Taken)
        {
            Info.effectStyle = UILabel.Effect.Shadow;
            Info.text = ModelGame.I.ServerData.GetPhrase("LocationProgressTaken");
            Marker.enabled = false;
            Utils.SetSprite(ButtonBg, "frame_gray1");
        }
        else if (reward.IsCompleted)
        {
            Info.effectStyle = UILabel.Effect.None;
            Info.text = ModelGame.I.ServerData.GetPhrase("LocationProgressCompleted");
            Marker.enabled = false;
            Utils.SetSprite(ButtonBg, "QuestButton");
        }
        else
        {
            Info.effectStyle = UILabel.Effect.None;
            // The server phrase is filled with the units killed first and the total second.
            Info.text = Utils.F(ModelGame.I.ServerData.GetPhrase("LocationProgressWins"), reward.UnitsKilled, reward.UnitsTotal);
            Marker.enabled = false;
            Utils.SetSprite(ButtonBg, "questCountBack");
        }

        // The reward item and count are shown the same way in all three states.
        RewardCell.SetResItem(reward.Data.Item, reward.Data.Count, ColorsNames.Snow);
    }

    private void OnRewardClick(GameObject sender)
    {
        // Clicks on a taken reward do nothing. Take receives the clicked object's transform.
        if (!Reward.Taken)
        {
            Reward.Take(sender.transform);
        }
    }
}
