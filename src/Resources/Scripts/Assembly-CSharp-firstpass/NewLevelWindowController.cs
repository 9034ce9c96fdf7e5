/*
 * Runs the level-up window. While enabled it listens for GUI switches, and when the next screen is
 * NewLevel it destroys the old counters if the window was already showing, sorts the counter list
 * and plays the level-up sound. Every frame it scrolls the background texture horizontally.
 */
using System.Collections.Generic;

public class NewLevelWindowController : UnityEngine.MonoBehaviour {
    private Yarx.CompositeDisposable _subscriptions;
    public UITexture BackTexture;
    public UILabel Title, SubTitle;
    public float ScrollSpeed = -1f;
    public UnityEngine.Transform LootRoot;
    public UnityEngine.GameObject LootCounterPrefab;
    public float LootAnimationPeriod = 0.7f;
    public UILabel EnergyRestoredLabel;

    private readonly List<SwfResourceCounter> _counters = new List<SwfResourceCounter>();
    
    private void OnEnable() { _subscriptions = new Yarx.CompositeDisposable { CommandsStreams.Main.Subscribe<GUISwitch>(OnGUISwitch) }; }

    private void OnGUISwitch(GUISwitch obj) {
        if (obj.Next == GUIType.NewLevel) {
            if (obj.Current == GUIType.NewLevel) {
                while (_counters.Count > 0) {
                    var counter = _counters[0];
                    _counters.RemoveAt(0);
                    // Unparenting first takes the counter out of the hierarchy at once, since
                    // Destroy only takes effect at the end of the frame.
                    counter.transform.parent = null;
                    Destroy(counter.gameObject);
                }
            }
            _counters.Sort(SwfResourceCounter.SortLootX);
            SoundController.I.PlayGUISound("LevelUp");
        }
    }

    private void OnDisable() { _subscriptions.Dispose(); }
    
    private void OnButtonOkClick(UnityEngine.GameObject sender) { GUIController.I.Back(); }

    private void Update() {
        var deltaTime = UnityEngine.Time.deltaTime;
        var rect = BackTexture.uvRect;
        // At the default -1 the UV offset moves one full texture width per second.
        rect.x += ScrollSpeed * deltaTime;
        BackTexture.uvRect = rect;
    }
}
