/*
 * Shows one queued extra-search result for a mine: a five-step progress bar, a condition text, an
 * open button priced in diamonds, and the mine's loot with part counts. Entries wait in the static
 * ExtraSearchQueue. On a GUISwitch to ExtraSearch or ExtraSearchOpened, one entry is dequeued and
 * passed to Init, which sets the layout and the loot row. Steps below the previous progress jump
 * to their last frame. Newly reached steps play after the switch completes for ExtraSearch, and at
 * once for ExtraSearchOpened.
 */
using Yarx;
using Assets.Plugins.GameModel;
using Evolution.Util;
using System.Collections.Generic;
using UnityEngine;

public class ExtraSearchController : MonoBehaviour
{
    /// <summary>
    /// One pending result: condition text, progress before and after, opening price and the mine.
    /// </summary>
    internal class ExtraSearchQueueItem
    {
        internal ExtraSearchQueueItem(string conditionText, int prevProgress, int progress, int openPrice, Mine mine)
        {
            ConditionText = conditionText;
            PrevProgress = prevProgress;
            Progress = progress;
            OpenPrice = openPrice;
            Mine = mine;
        }

        public string ConditionText { get; private set; }
        public int PrevProgress { get; private set; }
        public int Progress { get; private set; }
        public int OpenPrice { get; private set; }
        public Mine Mine { get; private set; }
    }

    /// <summary>
    /// Shared by all instances, with one entry taken per switch; when it is empty, the window keeps
    /// the data from the previous Init.
    /// </summary>
    internal static readonly Queue<ExtraSearchQueueItem> ExtraSearchQueue = new Queue<ExtraSearchQueueItem>();
    /// <summary>
    /// Name given to spawned loot items, so that ShowLoot can find and destroy them on its next
    /// call.
    /// </summary>
    private const string _pricePrefix = "loot_items_";

    private CompositeDisposable _subscriptions;

    public GameObject[] ProgressItems;
    public UILabel InfoText;
    public UILabel ButtonText;
    public GameObject LootItemPrefab;
    public Transform LootItemRoot;

    /// <summary>
    /// Together with _currentProgress, bounds the range of _progressClips indices that get
    /// animated.
    /// </summary>
    private int _prevProgress;
    private int _currentProgress;
    private Mine _currentMine;
    public GameObject InfoRoot;
    public GameObject OpenedInfoRoot;
    public GameObject ProgressBarRoot;
    /// <summary>
    /// Built once, on the first Init, from ProgressItems.
    /// </summary>
    private MovieClipBehaviour[] _progressClips;
    public GameObject ButtonOpen;
    private bool _isOpened;
    public GameObject ButtonGoTo;
    public UISprite Congrats;

    void Start()
    {
        EvolutionSpecific.SetInternationalAtlas(Congrats);
    }

    void OnEnable()
    {
        // Disposed in OnDisable.
        _subscriptions = new CompositeDisposable();
        _subscriptions.Add(CommandsStreams.Main.Subscribe<GUISwitch>(OnGUISwitch));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<GUIAfterSwitch>(OnGUIAfterSwitch));
    }

    void OnGUIAfterSwitch(GUIAfterSwitch obj)
    {
        if (obj.Next == GUIType.ExtraSearch)
        {
            // Plays the newly reached steps only after the switch finishes; OnGUISwitch held them
            // at frame 0.
            for (int i = _prevProgress; i < _currentProgress; i++)
            {
                _progressClips[i].movieClip.gotoAndPlay(0);
            }
        }
    }

    void ClickHandler(GameObject button)
    {
        // ButtonOpen buys the opening and ButtonGoTo navigates to the mine.
        if (button == ButtonOpen)
        {
            _currentMine.BuyOpen();
        }

        if (button == ButtonGoTo)
        {
            _currentMine.GoTo();
        }
    }

    void OnGUISwitch(GUISwitch obj)
    {
        if (obj.Next == GUIType.ExtraSearch)
        {
            if (ExtraSearchQueue.Count > 0)
            {
                var item = ExtraSearchQueue.Dequeue();
                // Only the ExtraSearch path marks the mine as shown.
                item.Mine.Shown();
                Init(false, item.ConditionText, item.PrevProgress, item.Progress, item.OpenPrice, item.Mine);
            }

            // Finished steps jump to their last frame. With previous progress 2 and progress 4,
            // clips 0 and 1 show as full, and clips 2 and 3 wait at frame 0 for OnGUIAfterSwitch.
            for (int i = 0; i < _prevProgress; i++)
            {
                _progressClips[i].movieClip.gotoAndStop(_progressClips[i].movieClip.getTotalFrames());
            }
            for (int i = _prevProgress; i < _currentProgress; i++)
            {
                _progressClips[i].movieClip.gotoAndStop(0);
            }

            // The TargetUp sound plays only when progress grew.
            if (_prevProgress < _currentProgress)
            {
                SoundController.I.PlayGUISound("TargetUp");
            }
        }

        else
        if (obj.Next == GUIType.ExtraSearchOpened)
        {
            // The opened variant plays the new steps at once and doesn't call Shown.
            if (ExtraSearchQueue.Count > 0)
            {
                var item = ExtraSearchQueue.Dequeue();
                Init(true, item.ConditionText, item.PrevProgress, item.Progress, item.OpenPrice, item.Mine);
            }

            for(int i = 0;i<_prevProgress;i++)
            {
                _progressClips[i].movieClip.gotoAndStop(_progressClips[i].movieClip.getTotalFrames());
            }
            for (int i = _prevProgress; i < _currentProgress; i++)
            {
                _progressClips[i].movieClip.gotoAndPlay(0);
            }

            if (_prevProgress < _currentProgress)
            {
                SoundController.I.PlayGUISound("TargetUp");
            }

        }
    }

    private void OnDisable()
    {
        _subscriptions.Dispose();
    }

    void Init(bool isOpened, string infoText, int prevProgress, int progress, int openPriceInDiamonds, Mine mine)
    {
        _isOpened = isOpened;

        // On the first call, each clip is stopped at frame 0 and its widgets are hidden.
        if (_progressClips == null)
        {
            _progressClips = new MovieClipBehaviour[ProgressItems.Length];
            for (int i=0;i<ProgressItems.Length;i++)
            {
                _progressClips[i] = ProgressItems[i].GetComponentInChildren<MovieClipBehaviour>();
                _progressClips[i].movieClip.gotoAndStop(0);
                NguiUtil.ShowWidgetsRecursively(_progressClips[i].gameObject, false);
            }
        }


        // Opened mode hides the info and the progress bar and shows the opened info instead.
        NguiUtil.ShowWidgetsRecursively(InfoRoot, !isOpened);
        NguiUtil.ShowWidgetsRecursively(ProgressBarRoot, !isOpened);
        NguiUtil.ShowWidgetsRecursively(OpenedInfoRoot, isOpened);

        _prevProgress = prevProgress;
        _currentProgress = progress;
        _currentMine = mine;
        // Resets five clips, full in opened mode and empty otherwise; OnGUISwitch then adjusts
        // them by progress.
        if (isOpened)
        {
            for (int i = 0; i < 5; i++)
            {
                _progressClips[i].movieClip.gotoAndStop(_progressClips[i].movieClip.getTotalFrames());
            }
        }
        else
        {
            for (int i = 0; i < 5; i++)
            {
                _progressClips[i].movieClip.gotoAndStop(0);
            }
        }
        InfoText.text = infoText;

        // At progress 5 the open button is hidden. Otherwise the diamond price is formatted into
        // the ExtraSearchButtonOpen phrase.
        if (_currentProgress == 5)
        {
            NguiUtil.ShowWidgetsRecursively(ButtonOpen, false);
        }
        else
        {
            NguiUtil.ShowWidgetsRecursively(ButtonOpen, true);
            ButtonText.text = ModelGame.I.ServerData.GetPhrase("ExtraSearchButtonOpen")
                                            .F(Constants.IconDiamond + " " + openPriceInDiamonds);
        }

        // A null mine leaves the previous loot row in place.
        if (mine != null)
        {
            ShowLoot(mine.DropItems);
        }
    }

    /// <summary>
    /// Replaces the loot row: it removes earlier spawned items by name, then places one prefab per
    /// bonus element, 200 units apart and centred on LootItemRoot.
    /// </summary>
    private void ShowLoot(List<ServerData.BonusElement> bonus)
    {

        string partsString = ModelGame.I.ServerData.GetPhrase("HasParts");
        foreach (Transform child in LootItemRoot)
        {
            if (child.name == _pricePrefix)
            {
                Destroy(child.gameObject);
            }
        }

        float prefWidth = 200f;
        float width = ((float)bonus.Count * prefWidth) / 2;

        for (int i = 0; i < bonus.Count; i++)
        {
            ServerData.BonusElement bonusPart = bonus[i];
            GameObject item = Utils.MakeGameObj(LootItemPrefab);
            item.name = _pricePrefix;
            item.transform.parent = LootItemRoot;
            item.transform.localScale = Vector3.one;

            // x = i·200 − count·100 + 100, so three items sit at −200, 0 and 200.
            item.transform.localPosition = new Vector3(i * prefWidth - width + prefWidth / 2, 0f, 0f);

            UITexture texOk = Utils.FindChildByName(item.transform, "OkTexture", true).GetComponent<UITexture>();

            Utils.SetSprite(Utils.FindChildByName(item.transform, "image", true).GetComponent<UISprite>(), bonusPart.Item.Picture.GetIconNameFromGarbage());

            UILabel text = Utils.FindChildByName(item.transform, "text", true).GetComponent<UILabel>();


            // Shows the owned/needed parts text while the warehouse count differs from the item's
            // Parts, and shows OkTexture once they are equal.
            if (ModelGame.I.Warehouse.GetItemPartsCount(bonusPart.Item) != bonusPart.Item.Parts)
            {
                text.enabled = true;
                texOk.enabled = false;
                text.text = Utils.F("{2} {0}/{1}", ModelGame.I.Warehouse.GetItemPartsCount(bonusPart.Item), bonusPart.Item.Parts, partsString);
            }
            else
            {
                text.enabled = false;
                texOk.enabled = true;
                
            }
        }
    }
}
