/*
 * Shows one instance window. Show stores the instance and its reachability in static properties
 * and then pushes the window through GUIController. OnEnable reads them to fill the info text,
 * NPC, cooldown state and reward list, and subscribes to instance events so that the view
 * refreshes when this instance's cooldown ends. Update rewrites the countdown every frame while
 * the cooldown runs. SetRewards fills the grid with one row per available mission, reusing
 * existing children in order and destroying the surplus.
 */
using UnityEngine;
using Evolution.GameModel.Instances;

public class InstanceWindow : MonoBehaviour
{
    /// <summary>
    /// Static so that Show can set it before the window is enabled; Invalidate reads it without a
    /// null check.
    /// </summary>
    public static Instance Instance { get; private set; }
    public static bool Reachable { get; private set; }

    public UILabel InfoLabel;
    public UILabel TimeLabel;
    public Transform BuyButton;
    public UIGrid RewardGrid;
    public GameObject RewardPrefab;

    private Yarx.CompositeDisposable _subscriptions;

    void OnEnable()
    {
        Invalidate();

        // The subscription is created after the first Invalidate and disposed in OnDisable, so a
        // hidden window gets no events.
        _subscriptions = new Yarx.CompositeDisposable();
        _subscriptions.Add(CommandsStreams.Main.Subscribe<ModelInstancesEvent>(OnModelInstancesEvent));
    }

    void OnDisable()
    {
        Utils.DisposeAndSetNull(ref _subscriptions);
    }

    public static void Show(Instance instance, bool reachable)
    {
        Instance = instance;
        Reachable = reachable;
        GUIController.I.Push(GUIType.InstanceWindow, false);
    }

    /// <summary>
    /// Reuses the grid child at index when it has an InstanceReward; otherwise it makes a new one
    /// from prefab under the grid.
    /// </summary>
    public static InstanceReward AddReward(int index, Mission mission, UIGrid grid, GameObject prefab)
    {
        var child = (index >= grid.transform.childCount) ? null : grid.transform.GetChild(index).GetComponent<InstanceReward>();
        if (child == null)
        {
            child = Utils.MakeGameObj(prefab, grid.transform, string.Empty).GetComponent<InstanceReward>();
        }

        child.Init(mission);
        return child;
    }

    public static void SetRewards(UIGrid grid, GameObject prefab, Instance instance)
    {
        // Counts the rows filled so far. Unavailable missions are skipped, but each row is named
        // after its mission index, so if only missions 0 and 2 are available, grid positions 0 and
        // 1 are named "reward0" and "reward2".
        var existingChildsCount = 0;
        for (var i = 0; i < instance.Missions.Count; i++)
        {
            var m = instance.Missions[i];
            if(!m.IsCurrentMissionAvailable)
            {
                continue;
            }
            AddReward(existingChildsCount++, m, grid, prefab).name = Utils.F("reward{0}", i);
        }
        var childCount = grid.transform.childCount;
        if (existingChildsCount < childCount)
        {
            // Children from existingChildsCount onward are surplus. They are deactivated first so
            // they vanish at once, because Destroy removes them only after the current frame.
            for (var i = existingChildsCount; i < childCount; i++)
            {
                var child = grid.transform.GetChild(i).gameObject;
                child.SetActive(false);
                Destroy(child);
            }
        }

        grid.Reposition();
    }

    private void Update()
    {
        if(Instance == null)
        {
            return;
        }

        if(!Instance.Cooldown.Done)
        {
            var tl = Instance.Cooldown.TimeLeft;
            // Example: 27 h 5 min 9 s left shows " 27:05:09" after the phrase; the hours come from
            // TotalHours, so they are not capped at 24.
            TimeLabel.text = ModelGame.I.ServerData.GetPhrase("InstanceTimeLeft") + Utils.F(" {0:D2}:{1:D2}:{2:D2}",
                (int)tl.TotalHours, tl.Minutes, tl.Seconds);
        }
    }

    private void Invalidate()
    {
        InfoLabel.text = Instance.Data.Info;
        if(Instance.Data.Npc != null)
        {
            NpcController.Left.Init(Instance.Data.Npc, false);
        }
        // While the cooldown runs only the timer is shown; the buy button appears only once it is
        // done.
        if(!Instance.Cooldown.Done)
        {
            TimeLabel.enabled = true;
            BuyButton.gameObject.SetActive(false);
        }
        else
        {
            TimeLabel.enabled = false;
            BuyButton.gameObject.SetActive(true);
        }

        SetRewards(RewardGrid, RewardPrefab, Instance);
    }

    private void OnModelInstancesEvent(ModelInstancesEvent msg)
    {
        // Only the end of the cooldown of the instance this window shows triggers a refresh.
        if (msg.Instance == Instance && msg.EventType == ModelInstancesEvent.EventTypeE.InstCooldownEnd)
        {
            Invalidate();
        }
    }

    /// <summary>
    /// An attack is sent only when the instance is reachable, and the window goes back only if
    /// Attack returns true; otherwise a message box opens at the sender's screen point.
    /// </summary>
    private void OnInstanceAttack(GameObject sender)
    {
        if (Reachable)
        {
            if(Instance.Attack())
            {
                GUIController.I.Back(false);
            }
        }
        else
        {
            GUIController.I.ShowMessageBox("InstanceNotReachable", "OK", () => { },
                false, GUIController.CalculateScreenPoint(sender));
        }
    }
}
