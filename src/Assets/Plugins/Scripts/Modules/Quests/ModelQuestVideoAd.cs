/*
 * Models a quest that shows a video ad. When an ad is available, starting mutes sound, shows a
 * wait screen and schedules the ad through a coroutine run on ModelGame. Otherwise it shows a
 * failure message and returns false.
 */
using System.Collections;
using Assets.Plugins.Common;
using ServerData;
using UnityEngine;

namespace Evolution.GameModel.Quests
{
  internal class ModelQuestVideoAd : ModelQuest
  {
    private readonly Quest.VideoAd _videoAd;

    public ModelQuestVideoAd(Quest data) : base(data)
    {
      _videoAd = (Quest.VideoAd) data.Meta;
      Invs.Inv(_videoAd != null , _videoAd != null,  data.Id);
    }

    public override QuestTypeE Type { get { return QuestTypeE.VideoAd; } }

    protected override void DestroyImpl()
    {
      // nothing
    }

    protected override bool StartImpl()
    {
      if (UnityApi.IsVideoAdAvailable())
      {
        ModelGame.I.MuteSoundAndMusic();

        string one = ModelGame.I.ServerData.GetPhrase("ProfileWaitingMessage");
        GUIController.I.ShowWaitScreen(one, false);
        ModelGame.I.StartCoroutine(ShowVideoAd());

        return true;
      }

      GUIController.I.ShowSimpleMessage("ServerSyncFailed");

      return false;
    }

    private IEnumerator ShowVideoAd()
    {
      // The ad is shown about a tenth of a second later, after the wait screen has been requested.
      yield return new WaitForSeconds(0.1f);

      UnityApi.ShowVideoAd();
    }
  }
}
