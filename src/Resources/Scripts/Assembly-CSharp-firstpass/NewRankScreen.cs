/*
 * Shows the new-rank screen from a static queue of rank changes that other code fills. When a
 * switch to NewRank starts, OnGUISwitch destroys the previous loot counters. After the switch,
 * OnGUIAfterSwitch dequeues one rank, fills the labels and icon, and builds one counter per bonus
 * item. Each showing uses up one queued rank; with an empty queue the texts from the last showing
 * remain.
 */
using System.Collections.Generic;

public class NewRankScreen : UnityEngine.MonoBehaviour {
    private Yarx.CompositeDisposable _subscriptions;
    public UITexture BackTexture;
    public UILabel SubTitle;
    public float ScrollSpeed = -1f;
    public UnityEngine.Transform LootRoot;
    public UnityEngine.GameObject LootCounterPrefab;
    public float LootAnimationPeriod = 0.7f;
    public UILabel EnergyRestoredLabel;
    public UISprite RankIcon;
    public UILabel RankTitle;
    internal static readonly Queue<ServerData.PlayerRank> PlayerRankChangedQueue = new Queue<ServerData.PlayerRank>();

    private readonly List<ResourceCounterController> _counters = new List<ResourceCounterController>();
    
    private void OnEnable() { _subscriptions = new Yarx.CompositeDisposable {
            CommandsStreams.Main.Subscribe<GUISwitch>(OnGUISwitch),
            CommandsStreams.Main.Subscribe<GUIAfterSwitch>(OnGUIAfterSwitch)
        }; }
    
    private void OnGUISwitch(GUISwitch obj) {
        if (obj.Next == GUIType.NewRank) {
            // Unparented before Destroy so the old counters leave LootRoot at once, since Destroy
            // is deferred to the end of the frame.
            while (_counters.Count > 0) {
                var counter = _counters[0];
                _counters.RemoveAt(0);
                counter.transform.parent = null;
                Destroy(counter.gameObject);
            }
        }
    }
    
    private void OnDisable() { _subscriptions.Dispose(); }

    private void Update() {
        var deltaTime = UnityEngine.Time.deltaTime;
        var rect = BackTexture.uvRect;
        rect.x += ScrollSpeed * deltaTime;
        BackTexture.uvRect = rect;
    }

    private void OnGUIAfterSwitch(GUIAfterSwitch obj) {
        if (obj.Next == GUIType.NewRank) {
            if (PlayerRankChangedQueue.Count > 0) {
                var playerRank = PlayerRankChangedQueue.Dequeue();
                SubTitle.text = Utils.F(ModelGame.I.ServerData.GetPhrase("NewRankScreenSubTitle"), playerRank.Valour);
                EnergyRestoredLabel.text = Utils.F("{0} {1}", Assets.Plugins.GameModel.Constants.IconEnergy, ModelGame.I.ServerData.GetPhrase("NewLevelEnergyRestored"));
                float time = 0, totalWidth = 0;
                if (playerRank.Bonus != null) {
                    foreach (var item in playerRank.Bonus.Items) {
                        var obj2 = Utils.MakeGameObj(LootCounterPrefab);
                        obj2.transform.parent = LootRoot;
                        // Counters are laid out left to right by running width and staggered by
                        // LootAnimationPeriod. Example: widths 100, 120 and 80 with period 0.7
                        // give x positions 0, 100 and 220 and delays 0, 0.7 and 1.4.
                        obj2.transform.localPosition = new UnityEngine.Vector3(totalWidth, 0, 0);
                        obj2.transform.localScale = new UnityEngine.Vector3(1, 0, 1);
                        var counter = obj2.GetComponent<ResourceCounterController>();
                        counter.SetItemCount(item.Item, item.Count);
                        totalWidth += counter.Width;
                        counter.Delay = time;
                        time += LootAnimationPeriod;
                        counter.AnimationDuration = LootAnimationPeriod;
                        _counters.Add(counter);
                    }
                }
                RankIcon.spriteName = playerRank.Icon;
                RankTitle.text = playerRank.Title;
            }
            // The sort and the sound run even when the queue was empty.
            _counters.Sort(ResourceCounterController.SortLootX);
            SoundController.I.PlayGUISound("LevelUp");
        }
    }
}
