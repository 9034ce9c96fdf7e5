/*
 * Shows the progress window for one location. Show stores the location in a static field and
 * pushes the window. Each OnEnable redraws the NPC, reward slots and reward list and subscribes to
 * progress events, so matching changes redraw the window. OnDisable ends the subscription.
 */
using Evolution.GameModel;
using UnityEngine;
using Yarx;
using Object = UnityEngine.Object;

public class LocationProgress : MonoBehaviour
{
    CompositeDisposable _subscriptions;

    public LocationProgressReward[] Rewards;
    public UIGrid RewardList;
    public GameObject RewardPref;

    public ModelLocationProgress Progress
    {
        get { return _location.Progress; }
    }

    /// <summary>
    /// Static, so Show can set it before the window is enabled. All instances read the same
    /// location.
    /// </summary>
    static ModelLocation _location;

    internal static void Show(ModelLocation location)
    {
        _location = location;
        GUIController.I.Push(GUIType.LocationProgress);
    }

    internal void Init()
    {
        Invalidate();
        _subscriptions = new CompositeDisposable();
        _subscriptions.Add(CommandsStreams.Main.Subscribe<ModelLocationProgressEvent>(OnModelLocationProgressEvent));
    }

    void OnEnable()
    {
        Init();
    }

    void OnDisable()
    {
        Utils.DisposeAndSetNull(ref _subscriptions);
    }

    void OnModelLocationProgressEvent(ModelLocationProgressEvent msg)
    {
        if(msg.Model != Progress) 
            return;
        Invalidate();
    }

    public void Invalidate()
    {
        NpcController.Left.Init(Progress.Npc);

        // Slots beyond Progress.Rewards.Count, or with a null reward, are hidden. For example, 3
        // slots and 2 rewards hide the third slot.
        for (var i = 0; i < Rewards.Length; i++)
        {
            var reward = i >= Progress.Rewards.Count ? null : Progress.Rewards[i];
            if (reward != null)
            {
                Rewards[i].gameObject.SetActive(true);
                Rewards[i].Init(reward);
            }
            else
            {
                Rewards[i].gameObject.SetActive(false);
            }
        }

        OrdealWindow.UpdateRewardList(
            RewardList,
            RewardPref,
            Progress.PricesReward,
            Progress.BuildingItems,
            Progress.NpcList
            );
    }
}
