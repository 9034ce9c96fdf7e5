/*
 * Shows the detail panel for one quest, optionally paired with an assault quest, and drives its
 * start or collect button. The static Show stores the pair in static fields and then switches the
 * GUI to the quest-info screen. OnEnable subscribes to quest manager events and calls UpdateData,
 * which reads only those statics to fill the reward grids, description, progress counter and
 * button. While the quest's count equals its maximum, Update scrolls a texture. An EndAssaultQuest
 * event for the shown assault quest returns to the quest list through Hide.
 */
using System;
using Assets.Plugins.Evolution.Logging;
using Assets.Plugins.GameModel;
using Evolution.GameModel.Quests;
using Evolution.Protocols.Locations;
using Evolution.Util;
using ServerData;
using Yarx;
using Yarx.Collections;
using UnityEngine;

public class QuestInfoController : MonoBehaviour
{
    /// <summary>
    /// Static so that Show can set it without an instance; every instance of this component shares
    /// it.
    /// </summary>
    private static ModelQuest Quest;
    /// <summary>
    /// Null for plain quests; when set, the button, progress and description follow the assault's
    /// units and location instead of the quest's own counters.
    /// </summary>
    private static AssaultQuest QuestAssault;

    public UILabel QuestDescriptionLabel;
    public UILabel QuestTimeLabel;

    public UILabel PriceLabel;
    public UILabel BonusLabel;
    public UILabel BonusLabelVip;
    public UILabel ProgressLabel;
    public PhraseLabel ProgressPhraseLabel;
    public Transform StartButton;
    public PhraseLabel StartButtonLabel;
    public UISprite StartButtonBack;
    public UISprite SpriteCheck;
    public UISprite MobIcon;
    public UISprite MobWinIcon;
    public Transform RewardTotal;
    public UIGrid Grid;
    public Transform RewardBonus;
    public Transform RewardBonusRank;
    public UIGrid Grid2;
    public UILabel ValourLabel;
    public float ScrollSpeed = -0.5f;
    public GameObject ResourceCounter;
    public GameObject ProgressBlock;
    public GameObject WinBlock;

    public UITexture ScrollTexture;

    private bool _isQuestComplete;
    private Vector3 _rewardTotalPos;

    CompositeDisposable _subscription;

    public GameObject CellPrefab;

    void Awake()
    {
        // Position of the base reward block when a bonus block is shown beside it; UpdateData
        // resets it to zero when there is no bonus.
        _rewardTotalPos = new Vector3(-180, 0, 0);
    }

    private void OnEnable()
    {
        // A new container on every enable, because OnDisable disposes and nulls the previous one;
        // events are only received while the panel is active.
        _subscription = new CompositeDisposable();
        _subscription.Add(CommandsStreams.Main.Subscribe<QuestManagerEvent>(OnQuestManagerEvent));
        UpdateData();
    }

    private void OnDisable()
    {
        Utils.DisposeAndSetNull(ref _subscription);
    }

    private void OnDestroy()
    {
        // Only the assault quest is cleared; Quest keeps its last value until the next Show.
        QuestAssault = null;
    }


    public void OnStartButtonClick()
    {
        // The travel path needs at least one remaining unit and a location, and the target zone is
        // taken from the first unit. With no units left it falls through to the plain-quest
        // branch.
        if (QuestAssault != null && QuestAssault.Units.Count > 0 && QuestAssault.Location != null)
        {
            var zoneName = QuestAssault.Units[0].ZoneName;
            var loc = QuestAssault.Location.GeoPoint.Location;
            // Already at the quest's location means going straight to the zone; otherwise the
            // globe is opened on that location and zone.
            if (ModelGame.I.CurrentLocation != loc)
            {
                GUIController.I.Back(true);
                GlobeUIController.Show(loc, zoneName);
            }
            else
            {
                GUIController.I.Back(false);
                ModelGame.I.GoTo(loc, zoneName);
            }
        }
        else if (Quest != null)
        {
            // A quest whose drop is not ready is started. If Start succeeds and the assault is a
            // video-ad one, it is recorded on ModelGame.
            if (!Quest.IsCanTakeDrop)
            {
                if (Quest.Start())
                {
                    if (QuestAssault != null && QuestAssault.IsVideoAd)
                        ModelGame.I.AdVideoQuest = QuestAssault;
                }
            }
            else
            {
                // Each cell of the base reward grid is handed to the top panel as a bonus item,
                // flying from the cell's world position; Grid2 is not collected. The panel then
                // closes.
                foreach (Transform child in Grid.transform)
                {
                    var res = child.GetComponent<ResourceCounterController>();
                    var done = new TopPanelController.ResData();
                    done.Item = res.ResItem;
                    done.Amount = res.ResCount;
                    done.IsBonus = true;
                    TopPanelController.I.CollectItem(done, child.transform.position);
                }
                GUIController.I.Back(false);
            }
        }
    }

    public void UpdateData()
    {
        // Resets the widgets the premium-only branch switches off, so a previous quest's layout
        // does not carry over.
        RewardBonusRank.gameObject.SetActive(true);

        PriceLabel.text = ModelGame.I.ServerData.GetPhrase("QuestRewardLabel");
        BonusLabel.enabled = true;
        BonusLabel.text = ModelGame.I.ServerData.GetPhrase("QuestBonusLabel");
        BonusLabelVip.enabled = false;
        if (Quest != null)
        {
            ProgressPhraseLabel.SetPhrase(Quest is ModelQuestVideoAd ? "VADestroyed" : "Destroyed");

            NpcController.Left.Init(ModelGame.I.ServerData.Npcs.FirstOrDefaultValue(v => v.Image == "Scout"));


            var drops = Quest.DropList;
            var nextDrops = Quest.NextDropList;

            // Base rewards go into Grid; the next drops, when present, go into Grid2 in orange.
            BuildingPolygonController.SetPrice(drops, Grid, this.CellPrefab, null, false, Constants.ColorsNames.Snow);
            if (nextDrops != null && nextDrops.Count > 0)
            {
                // With a bonus block the base block moves to (-180, 0, 0) to make room; without
                // one it sits at zero.
                RewardTotal.transform.localPosition = _rewardTotalPos;
                RewardBonus.gameObject.SetActive(true);
                if (Quest.BonusDepends == ModelQuest.BonusDependsE.Valour)
                {
                    // A valour-dependent bonus shows the valour threshold that unlocks it.
                    ValourLabel.text = Quest.BonusDependsNextValue.ToString();
                }
                else // если бонус только при премиуме, то показываем только премиу бонус
                {
                    RewardBonusRank.gameObject.SetActive(false);
                    BonusLabel.enabled = false;
                    BonusLabelVip.enabled = true;
                    BonusLabelVip.text = Utils.F(ModelGame.I.ServerData.GetPhrase("LaunchBonusVipLabel"), Quest.BonusDependsNextValue);
                }
                BuildingPolygonController.SetPrice(nextDrops, Grid2, this.CellPrefab, null, false, Constants.ColorsNames.ButtonOrangeText);
            }
            else
            {
                RewardTotal.transform.localPosition = Vector3.zero;
                RewardBonus.gameObject.SetActive(false);
            }
            // Quest.Info is used as a format string, with the location title as its argument when
            // the assault has a location.
            if (QuestAssault != null && QuestAssault.Location != null)
                QuestDescriptionLabel.text = Utils.F(Quest.Info, QuestAssault.Location.GeoPoint.Location.Title);
            else
                QuestDescriptionLabel.text = Quest.Info;

            // Complete only when CurrentCount equals MaxCount exactly; Update uses the same test
            // to scroll the texture.
            _isQuestComplete = Quest.CurrentCount == Quest.MaxCount;
            if (!_isQuestComplete)
            {
                NguiUtil.ShowWidgetsRecursively(WinBlock, false);
                NguiUtil.ShowWidgetsRecursively(ProgressBlock);
                Utils.SetSprite(MobIcon, QuestListItemController.GetQuestMobImage(Quest));

                var count = Quest.CurrentCount;
                var maxCount = Quest.MaxCount;
                // For plain quests, a MaxCount of 1 or less shows a check mark instead of a
                // counter; assault quests always show the counter.
                var showCount = maxCount > 1;

                if (QuestAssault != null)
                {
                    if (QuestAssault.IsVideoAd)
                    {
                        count = 0;
                        maxCount = 1;
                    }
                    else
                    {
                        // Progress is counted as units killed: for example, UnitsCount 5 with 2
                        // units left gives 3/5. Video-ad assaults always read 0/1.
                        count = QuestAssault.UnitsCount - QuestAssault.Units.Count;
                        maxCount = QuestAssault.UnitsCount;
                    }
                    showCount = true;
                }

                if (!showCount)
                {
                    SpriteCheck.enabled = true;
                    ProgressLabel.enabled = false;
                }
                else
                {
                    SpriteCheck.enabled = false;
                    ProgressLabel.enabled = true;
                    ProgressLabel.text = count + "/" + maxCount;
                }

                // Assault quests get a green travel button; plain quests get an orange attack
                // button.
                if(QuestAssault != null)
                {
                    StartButton.SetButtonEnabled(Constants.ColorsNames.ButtonGreenText);
                    StartButtonLabel.SetPhrase(Quest is ModelQuestVideoAd? "VAGoTo" : "GoTo");
                }
                else
                {
                    StartButton.SetButtonEnabled(Constants.ColorsNames.ButtonOrangeText);
                    StartButtonLabel.SetPhrase("Attack2");
                }
            }
            else
            {
                // The complete state hides progress, shows the win block and turns the start
                // button into a green pass-quest button with a splash animation.
                NguiUtil.ShowWidgetsRecursively(ProgressBlock, false);
                NguiUtil.ShowWidgetsRecursively(WinBlock);

                MobWinIcon.spriteName = QuestListItemController.GetQuestMobImage(Quest);

                Utils.SetSprite(StartButtonBack, "button_green");
                StartButtonLabel.SetPhrase("PassQuest");
                StartButtonLabel.color = (Color)Constants.ColorsValues[Constants.ColorsNames.ButtonGreenText];
                ButtonSplashAnimator.Make(StartButton, StartButtonBack.transform, true, true);
            }
        }
    }

    void Update()
    {
        if (Quest != null && Quest.CurrentCount == Quest.MaxCount)
        {
            var newRect = ScrollTexture.uvRect;
            // Divides the scaled deltaTime by timeScale so the scroll keeps real-time speed. For
            // example, timeScale 0.5 and deltaTime 0.01 give a 0.02 step. A zero timeScale is
            // replaced by 1 to avoid dividing by zero.
            newRect.x += ScrollSpeed * (Time.deltaTime / (Time.timeScale > 0 ? Time.timeScale : 1));
            ScrollTexture.uvRect = newRect;
        }

        if (QuestAssault != null)
        {
            QuestTimeLabel.enabled = false;
        }
        else
        {
            QuestTimeLabel.enabled = false;
        }
    }
    private void OnQuestManagerEvent(QuestManagerEvent msg)
    {
        // The comparison is by reference, so only the end of the shown assault quest closes the
        // panel. For a plain quest both sides are null, so any EndAssaultQuest without an assault
        // quest also closes it.
        if (msg.AssaultQuest == QuestAssault && msg.EventType == QuestManagerEvent.EventTypeE.EndAssaultQuest)
            Hide();
    }

    public static void Show(ModelQuest quest, AssaultQuest questAssault)
    {
        // The statics are set before the switch so that UpdateData, run from OnEnable, sees the
        // new quest.
        Quest = quest;
        QuestAssault = questAssault;
        GUIController.I.Switch(GUIType.QuestsInfo, false);
    }

    public static void Hide()
    {
        GUIController.I.Switch(GUIType.QuestsList, false);
    }
}
