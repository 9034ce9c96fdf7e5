/*
 * Runs the congratulation screen for terraforming a sector. While enabled it listens for GUISwitch
 * messages. When the next screen is WholeSectorTerraformed, it clears earlier loot counters and
 * checks whether the current map's terraforming status has reached 1. It then tunes the visuals
 * for that result and builds a row of counters from the map's TerramorfBonus. Each counter starts
 * one LootAnimationPeriod after the previous one. Update scrolls the background texture sideways.
 */
using System.Collections.Generic;
using Assets.Plugins.GameModel;
using UnityEngine;
using Yarx;

public class TerraformingCongrats : MonoBehaviour {
    /// <summary>
    /// Created in OnEnable and disposed in OnDisable, so messages are handled only while the screen
    /// is enabled.
    /// </summary>
    private CompositeDisposable _subscriptions;

    public UITexture BackTexture;
    public UISprite Title;
    public UILabel SubTitle;
    public UILabel XP;

    public Transform LootRoot;
    public GameObject LootCounterPrefab;

    public UILabel EnergyRestoredLabel;

    public UISprite CongratsBg;
    public UISprite Congrats;
    public GameObject SocialRoot;

    public float ScrollSpeed = -1.0f;
    public float LootAnimationPeriod = 0.7f;

    private readonly List<ResourceCounterController> _counters = new List<ResourceCounterController>();

    private void Start()
    {
        // Shows the not-full state until the first message arrives.
        TuneVisual(false);
        Evolution.Util.EvolutionSpecific.SetInternationalAtlas(Congrats);
    }

    private void OnEnable() {
        _subscriptions = new CompositeDisposable();

        _subscriptions.Add(CommandsStreams.Main.Subscribe<GUISwitch>(OnGUISwitch));
    }

    private void OnDisable() {
        _subscriptions.Dispose();
    }

    private void Update() {
        float dt = Time.deltaTime;

        Rect uvRect = BackTexture.uvRect;
        // Moves the texture by ScrollSpeed texture widths per second.
        uvRect.x += ScrollSpeed * dt;
        BackTexture.uvRect = uvRect;
    }

    private void OnGUISwitch(GUISwitch msg) {
        if (msg.Next != GUIType.WholeSectorTerraformed) {
            return;
        }

        while (_counters.Count > 0) {
            var controller = _counters[0];
            _counters.RemoveAt(0);
            // Detaching first takes the counter out of LootRoot immediately, because Destroy only
            // takes effect at the end of the frame.
            controller.transform.parent = null;
            Destroy(controller.gameObject);
        }

        Evolution.GameModel.ModelMap map = ModelGame.I.CurrentMap;
        // The full variant is used only when the terraforming status is at least 1.
        bool isFull = map.GetTerraStatus() >= 1f;
        ServerData.Bonus loot = map.Data.TerramorfBonus;

        TuneVisual(isFull);

        float delay = 0f;

        if (loot != null) {
            float width = 0f;
            foreach (var element in loot.Items) {
                GameObject obj = Utils.MakeGameObj(LootCounterPrefab, null, string.Empty);
                obj.transform.parent = LootRoot;
                // Counters are placed left to right at the running width; widths of 110 and 90 put
                // them at x = 0 and x = 110, with the next one at 200.
                obj.transform.localPosition = new Vector3(width, 0, 0);
                // Zero y scale keeps each counter invisible until its scale animation starts.
                obj.transform.localScale = new Vector3(1, 0, 1);
                var controller = obj.GetComponent<ResourceCounterController>();
                controller.SetItemCount(element.Item, element.Count, checkAvaliable: false);
                width += controller.Width;
                // Delays run 0, 0.7, 1.4 and so on, and each animation lasts one period, so the
                // counters appear one after another.
                controller.Delay = delay;
                delay += LootAnimationPeriod;
                controller.AnimationDuration = LootAnimationPeriod;
                _counters.Add(controller);
            }
        }

        _counters.Sort(ResourceCounterController.SortLootX);

        // The sound is played in looping mode.
        SoundController.I.PlayGUISound("LevelUp", loop: true);
    }

    /// <summary>
    /// The background, congrats sprites and social widgets are shown only in the full state. The
    /// subtitle phrase is chosen by the state, and the energy label is filled only when the sector
    /// is full.
    /// </summary>
    private void TuneVisual(bool isFull)
    {
        XP.text = string.Empty;

        BackTexture.enabled = isFull;

        CongratsBg.enabled = isFull;
        Congrats.enabled = isFull;

        SubTitle.text = ModelGame.I.ServerData.GetPhrase(isFull ? "WholeSectorTerraformed" : "WholeSectorNotTerraformed");
        EnergyRestoredLabel.text = !isFull
                                        ? string.Empty
                                        : Utils.F(
                                                  "{0} {1}", Constants.IconEnergy,
                                                  ModelGame.I.ServerData.GetPhrase("NewLevelEnergyRestored"));

        Evolution.Util.NguiUtil.ShowWidgetsRecursively(SocialRoot, isFull);
    }
}
