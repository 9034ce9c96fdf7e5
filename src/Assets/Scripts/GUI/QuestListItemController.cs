/*
 * One row of the quest list, showing either a quest (with or without an assault quest) or an
 * instance. SetQuestData and SetInstanceData store the target, clear the other kind, and call
 * Init. Init picks one of three layouts: a normal or assault quest with a face and a counter or
 * finish button, an instance with its picture, or an endless quest with an icon chosen by Order. A
 * click opens the quest info panel, starts an endless quest directly, or travels to the instance.
 * Pressing the start button asks the parent list to highlight this row.
 */
using Assets.Plugins.GameModel;
using Evolution.GameModel.Instances;
using Evolution.GameModel.Quests;
using Yarx;
using UnityEngine;

public class QuestListItemController : MonoBehaviour
{
    /// <summary>
    /// The quest's PersistId, or 0 for instance rows; QuestListController.SelectItem matches rows
    /// against it.
    /// </summary>
    public int QuestId;

    public UISprite SelectedBack;
    public UISprite NormalNpcBack;
    public UISprite SelectedNpcBack;

    public UISprite EndlessSprite;
    public UILabel QuestLabel;
    public UISprite NpcFace;

    public GameObject FinishButton;
    public GameObject StartNormalButton;
    public UISprite StartNormalButtonBack;

    public QuestListController ParentController;

    public UILabel NormalLabel;
    public UISprite NormalCheckSprite;
    public UILabel QuestTimerLabel;

    public UIAtlas AtlasIconsQuest;
    public UIAtlas AtlasIconsInstances;
    public UISprite InstanceHand;
    public UILabel InstanceCaption;

    private ModelQuest _quest;
    private AssaultQuest _questAssault;
    private Instance _instance;

    private void OnClick()
    {
        if (_quest != null)
        {
            _quest.IsNew = false;
            // An endless quest without an assault starts at once instead of opening the info
            // panel.
            if (!_quest.IsEndless || _questAssault != null)
                QuestInfoController.Show(_quest, _questAssault);
            else
                _quest.Start();
        }
        else if (_instance != null)
        {
            GlobeUIController.GotoInstance(_instance);
        }
    }

    private void OnStartButtonPress()
    {
        OnPress(true);
    }

    private void OnStartButtonRelease()
    {
        OnPress(false);
    }

    private void OnPress(bool isDown)
    {
        // Press highlights this row's quest and release clears all highlights; for instance rows
        // _quest is null, so press highlights nothing.
        if (isDown)
            ParentController.SelectItem(_quest);
        else
            ParentController.SelectItem(null);
    }

    private void OnEnable()
    {
        QuestLabel.RefreshColor();
    }

    public void SetActive()
    {
        SelectedBack.enabled = true;
        SelectedNpcBack.enabled = true;
        QuestLabel.color = (Color)Constants.ColorsValues[Constants.ColorsNames.ButtonOrangeText];
        NormalNpcBack.enabled = false;
    }

    public void SetInactive()
    {
        NormalNpcBack.enabled = true;
        // Instance rows keep the gold colour set in Init; quest rows return to a fixed default
        // colour.
        if (_instance == null)
            QuestLabel.color = new Color32(169, 164, 86, 255);
        SelectedBack.enabled = false;
        SelectedNpcBack.enabled = false;
    }
    
    public void SetQuestData(ModelQuest quest, AssaultQuest questAssault)
    {
        _quest = quest;
        _questAssault = questAssault;
        _instance = null;

        QuestId = _quest.PersistId;
        QuestLabel.text = _quest.Title;
        Init();
    }

    internal void SetInstanceData(Instance instance)
    {
        _quest = null;
        _questAssault = null;
        _instance = instance;

        QuestId = 0;
        QuestLabel.text = instance.Data.Title;
        Init();
    }

    /// <summary>
    /// Prefers the quest's own Image, falls back to the preview of UnitForPreview, and returns an
    /// empty string when neither exists.
    /// </summary>
    public static string GetQuestMobImage(ModelQuest quest)
    {
        if (quest.Image != string.Empty)
            return quest.Image.GetIconNameFromGarbage();
        var unit = quest.UnitForPreview;
        if (unit != null)
            return unit.Preview.GetIconNameFromGarbage();
        return string.Empty;
    }

    void Update()
    {
        if (_questAssault != null)
        {
            QuestTimerLabel.enabled = false;
        }
        else
        {
            QuestTimerLabel.enabled = false;
        }
    }

    public void Init()
    {
        InstanceHand.enabled = false;
        QuestLabel.enabled = false;

        // The first layout covers non-endless quests and any quest that has an assault quest.
        if (_quest != null && (!_quest.IsEndless || _questAssault != null))
        {
            QuestLabel.enabled = true;
            NpcFace.enabled = true;
            EndlessSprite.enabled = false;
            InstanceHand.enabled = false;

            Utils.SetSprite(NpcFace, GetQuestMobImage(_quest));
            Utils.StretchSprite(NpcFace, new Vector2(100, 80));
            // When the drop can be taken, the finish button replaces the counter button.
            if (_quest.IsCanTakeDrop)
            {
                FinishButton.SetActive(true);
                StartNormalButton.SetActive(false);
            }
            else
            {
                FinishButton.SetActive(false);
                StartNormalButton.SetActive(true);

                // New plain quests show a "NEW" badge; assault rows never do.
                if (_quest.IsNew && _questAssault == null)
                {
                    Utils.SetSprite(StartNormalButtonBack, "QuestButton");
                    NormalLabel.enabled = true;
                    NormalCheckSprite.enabled = false;
                    NormalLabel.text = "NEW";
                }
                else
                {
                    Utils.SetSprite(StartNormalButtonBack, "questCountBack");
                    int count = _quest.CurrentCount,
                        max = _quest.MaxCount;
                    if (_questAssault != null)
                    {
                        if (_questAssault.IsVideoAd)
                        {
                            count = 0;
                            max = 1;
                        }
                        else
                        {
                            // Same killed-units count as the info panel: total minus remaining,
                            // with video-ad assaults fixed at 0/1.
                            count = _questAssault.UnitsCount - _questAssault.Units.Count;
                            max = _questAssault.UnitsCount;
                        }
                    }
                    // A max of zero or less shows a check mark instead of a counter.
                    if (max > 0)
                    {
                        NormalLabel.enabled = true;
                        NormalCheckSprite.enabled = false;
                        NormalLabel.text = count + "/" + max;
                    }
                    else
                    {
                        NormalLabel.enabled = false;
                        NormalCheckSprite.enabled = true;
                    }
                }
            }
        }
        else if(_instance != null)
        {
            // The instance layout uses a gold title and the instance's picture from the instance
            // atlas, and hides both buttons.
            QuestLabel.SetNamedColor(Constants.ColorsNames.Gold1);
            QuestLabel.enabled = true;
            InstanceHand.enabled = true;
            NpcFace.enabled = false;
            EndlessSprite.enabled = true;
            InstanceHand.enabled = true;
            EndlessSprite.spriteName = _instance.Data.QuestListPicture;
            EndlessSprite.atlas = AtlasIconsInstances;
            Utils.StretchSprite(EndlessSprite, new Vector2(100, 80));

            FinishButton.SetActive(false);
            StartNormalButton.SetActive(false);

        }
        else
        {
            // The endless layout gives Order 0 a star and Order 1 a medal, each with a fixed
            // scale; for other orders the sprite is left unchanged.
            QuestLabel.enabled = true;
            NpcFace.enabled = false;
            EndlessSprite.enabled = true;
            if (_quest != null)
            {
                if (_quest.Order == 0)
                {
                    EndlessSprite.spriteName = "ico_star";
                    EndlessSprite.atlas = AtlasIconsQuest;
                    EndlessSprite.transform.localScale = new Vector3(66, 64, 1);
                }
                if (_quest.Order == 1)
                {
                    EndlessSprite.spriteName = "BigMedal";
                    EndlessSprite.atlas = AtlasIconsQuest;
                    EndlessSprite.transform.localScale = new Vector3(41, 65, 1);
                }
            }
            FinishButton.SetActive(false);
            StartNormalButton.SetActive(false);

        }

        // Runs last so every freshly filled row starts unselected, with quest rows' label colour
        // reset.
        SetInactive();
    }
}
