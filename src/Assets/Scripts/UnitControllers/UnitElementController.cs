/*
 * Fills one unit card in the barracks training panel, either to hire a unit the player does not
 * own or to raise the rank of an ally already owned. Init looks the unit up among the player's
 * allies. It fills the name, rank, health bars, bonus and damage text from the owned unit or from
 * the barracks template. It then checks the barracks level to show either the cost list or the
 * unmet requirement, and styles the train button. OnTrainButtonClick reads the fields Init stores,
 * so Init must run before any click. GetNextRank supplies the rank step used for stat previews,
 * upgrade prices, button visibility and the upgrade itself.
 */
using System;
using System.Collections.Generic;
using System.Text;
using Evolution.GameModel;
using static Evolution.GameModel.ModelBuildingBarracks;
using Evolution.Util;
using Assets.Plugins.GameModel;
using ServerData;

public class UnitElementController : UnityEngine.MonoBehaviour
{
    public UnityEngine.GameObject ResGroup;
    public UnityEngine.GameObject ReqGroup;
    public UnityEngine.GameObject LifeGroup;
    public UILabel StatHealth;
    public UILabel StatDamage;
    public UnityEngine.GameObject BonusGroup;
    public UILabel BonusLabel;
    public UnityEngine.Transform MaxLifeProgress;
    public UnityEngine.Transform CurrentLifeProgress;
    public UnityEngine.Transform NextLifeProgress;
    public UIGrid ResourceGrid;
    public UnityEngine.GameObject ResourceItemPrefab;
    public UILabel FailedRequirementLabel;
    public UISprite UnitFaceSprite;
    public UILabel UnitNameLabel;
    public UISprite UnitRankSprite;
    public UnityEngine.GameObject TrainButton;
    public UILabel TrainButtonCaption;
    public UISprite TrainButtonBackSprite;
    public UISprite FaceBackSprite;

    /// <summary>
    /// True when the card shows an owned ally whose rank can be raised, false when it offers a
    /// hire; Init sets it and the click handler branches on it.
    /// </summary>
    private bool _isTrain;
    private Evolution.GameModel.ModelBuildingBarracks.BarracksUnit _barrackUnit;
    /// <summary>
    /// Stays null in hire mode, so every use of its Rank is guarded by _isTrain.
    /// </summary>
    private Evolution.GameModel.ModelUnit _userUnit;
    private int _currentBarraksLevel;

    private BuildingBarraksController _controller;
    private TrainingPanelController _trainingPanel;

    /// <summary>
    /// Resets all per-card state at the start, so the same card can be re-initialised for another
    /// unit without leftovers from the previous call.
    /// </summary>
    internal void Init(Evolution.GameModel.ModelBuildingBarracks.BarracksUnit barrackUnit, int currentBarraksLevel, BuildingBarraksController controller, TrainingPanelController trainingPanel)
    {
        ModelUnit userUnit = null;
        var isRequrementsMet = true;
        // The growth percent of the highest ally rank sets the full length of the health bar in
        // both branches.
        var maxAllyRank = ModelGame.I.ServerData.Settings.MaxAllyRank;
        _controller = controller;
        _trainingPanel = trainingPanel;
        _isTrain = true;
        _userUnit = null;
        _barrackUnit = barrackUnit;
        _currentBarraksLevel = currentBarraksLevel;
        // Matches by unit Id and keeps the first hit; with no match, userUnit stays null and the
        // hire branch runs.
        foreach (var unit in ModelGame.I.Allies.Units)
        {
            if (barrackUnit.Unit.Unit.Id == unit.Id)
            {
                userUnit = unit;
                _userUnit = userUnit;
                break;
            }
        }

        var unitImageName = string.Empty;
        if (userUnit != null)
        {
            TrainButtonCaption.text = ModelGame.I.ServerData.GetPhrase("LoseTrain");
            
            UnitNameLabel.text = userUnit.Title;
            Utils.SetSprite(UnitRankSprite, userUnit.Rank.Icon, true);
            unitImageName = userUnit.Picture;

            var nextRank = GetNextRank(userUnit.Rank);
            var currentEndurance = userUnit.GetSkill<ServerData.SkillInt>("Endurance", true).ValueAsInt;
            // Endurance grown to the highest ally rank, e.g. endurance 200 with GrowStatsPercent
            // 50 gives 200 + 2 * 50 = 300.
            var maxEndurance = UnityEngine.Mathf.RoundToInt(currentEndurance + currentEndurance / 100f * maxAllyRank.GrowStatsPercent);
            var currentCalcEndurance = 0;
            StatHealth.text = Constants.IconLife + " " + userUnit.MaxHealth.CurrentValue;
            
            // Without a next rank, currentCalcEndurance stays 0, so no green gain is shown and the
            // next-life bar below gets zero width.
            if (nextRank != null)
            {
                var enduranceFromNextRankPercent = nextRank.GrowStatsPercent;
                // Endurance after one more rank, e.g. 200 with a next-rank growth of 10 gives 220;
                // the green text then shows 220 minus the current max health.
                currentCalcEndurance = UnityEngine.Mathf.RoundToInt(currentEndurance + currentEndurance / 100f * enduranceFromNextRankPercent);
                StatHealth.text += "[A8CE2A]+" + (currentCalcEndurance - userUnit.MaxHealth.CurrentValue) + "[-]";
            }

            var bonusSkill = userUnit.Bonus;
            if (bonusSkill != null)
            {
                NguiUtil.ShowWidgetsRecursively(BonusGroup, true);
                BonusLabel.text = bonusSkill.GetArtikul().GetSymbol() + " " + bonusSkill.Value;
            }
            else
            {
                NguiUtil.ShowWidgetsRecursively(BonusGroup, false);
            }

            // Bars are sized as a share of the full bar's x scale, e.g. max health 200 of 300 with
            // a full scale of 150 gives 100.
            var pixelKoef = MaxLifeProgress.localScale.x * (userUnit.MaxHealth.CurrentValue / (float)maxEndurance);
            CurrentLifeProgress.localScale = new UnityEngine.Vector3(pixelKoef, CurrentLifeProgress.localScale.y, CurrentLifeProgress.localScale.z);

            var nextLifeKoef = MaxLifeProgress.localScale.x * (currentCalcEndurance / (float)maxEndurance);
            NextLifeProgress.localScale = new UnityEngine.Vector3(nextLifeKoef, NextLifeProgress.localScale.y, NextLifeProgress.localScale.z);

            // Each damage type above zero adds its symbol, a space, the value and a space, in the
            // order bullet, chemical, fire, energy, combustion, so the text ends with a space.
            var stimStringBuilder = new StringBuilder();

            if (userUnit.DamageNormal > 0)
            {
                stimStringBuilder.Append(Constants.BulletSymbol);
                stimStringBuilder.Append(" ");
                stimStringBuilder.Append(userUnit.DamageNormal);
                stimStringBuilder.Append(" ");
            }
            if (userUnit.DamageChemical > 0)
            {
                stimStringBuilder.Append(Constants.CorrosionSymbol);
                stimStringBuilder.Append(" ");
                stimStringBuilder.Append(userUnit.DamageChemical);
                stimStringBuilder.Append(" ");
            }
            if (userUnit.DamageFire > 0)
            {
                stimStringBuilder.Append(Constants.ExplosionFireSymbol);
                stimStringBuilder.Append(" ");
                stimStringBuilder.Append(userUnit.DamageFire);
                stimStringBuilder.Append(" ");
            }
            if (userUnit.DamageEnergy > 0)
            {
                stimStringBuilder.Append(Constants.EnergySymbol);
                stimStringBuilder.Append(" ");
                stimStringBuilder.Append(userUnit.DamageEnergy);
                stimStringBuilder.Append(" ");
            }
            if (userUnit.DamageCombastion > 0)
            {
                stimStringBuilder.Append(Constants.CombustionFireSymbol);
                stimStringBuilder.Append(" ");
                stimStringBuilder.Append(userUnit.DamageCombastion);
                stimStringBuilder.Append(" ");
            }

            StatDamage.text = stimStringBuilder.ToString();
        }
        else
        {
            // Hire mode; the later cost and button logic read this flag instead of userUnit.
            _isTrain = false;

            TrainButtonCaption.text = ModelGame.I.ServerData.GetPhrase("Hire");

            Utils.SetSprite(UnitRankSprite, "Rank0", true);

            var enduranceSkill = Utils.Find(barrackUnit.Unit.Unit.Skills, x => x.SkillCode == "Endurance");
            // Nothing is owned yet, so the current-life bar is collapsed and only the base
            // endurance is drawn on the next-life bar.
            CurrentLifeProgress.localScale = new UnityEngine.Vector3(0, CurrentLifeProgress.localScale.y, CurrentLifeProgress.localScale.z);
            CurrentLifeProgress.GetComponent<UIWidget>().MakePixelPerfect();
            // Shows the raw skill value, or "0" when the template has no Endurance skill.
            StatHealth.text = Constants.IconLife + " " + (enduranceSkill == null ? "0" : enduranceSkill.Value);
            
            var currentEnduranceUnit = enduranceSkill == null ? 0 : enduranceSkill.GetValueInt();
            var maxEndurance = UnityEngine.Mathf.RoundToInt(currentEnduranceUnit + currentEnduranceUnit / 100f * maxAllyRank.GrowStatsPercent);
            // Share of the base endurance in the fully grown value, e.g. 200 against 300 gives two
            // thirds of the full bar width.
            var pixelKoef = MaxLifeProgress.localScale.x * (currentEnduranceUnit / (float)maxEndurance);
            NextLifeProgress.localScale = new UnityEngine.Vector3(pixelKoef, NextLifeProgress.localScale.y, NextLifeProgress.localScale.z);
            NextLifeProgress.GetComponent<UIWidget>().MakePixelPerfect();

            UnitNameLabel.text = barrackUnit.Unit.Unit.Title;
            unitImageName = barrackUnit.Unit.Unit.Picture.GetIconNameFromGarbage(string.Empty);
            // The bonus is taken as the second entry of the template's skill list, if that list
            // has at least two entries.
            var bonusSkill = barrackUnit.Unit.Unit.Skills != null && barrackUnit.Unit.Unit.Skills.Length > 1 ? barrackUnit.Unit.Unit.Skills[1] : null;
            if (bonusSkill != null)
            {
                NguiUtil.ShowWidgetsRecursively(BonusGroup, true);
                BonusLabel.text = bonusSkill.GetArtikul().GetSymbol() + " " + bonusSkill.Value;
            }
            else
            {
                NguiUtil.ShowWidgetsRecursively(BonusGroup, false);
            }

            var stimStringBuilder = new StringBuilder();

            // Each damage type is looked up by skill code among the weapon's skills and counts as
            // 0 when absent.
            var damageSkill = Utils.Find(barrackUnit.Unit.Unit.Weapon.Skills, x => x.SkillCode == "DamTypeChemical");
            var damageTypeChemical = damageSkill == null ? 0 : Convert.ToInt32(damageSkill.Value);
            damageSkill = Utils.Find(barrackUnit.Unit.Unit.Weapon.Skills, x => x.SkillCode == "DamTypeSpecial");
            var damageTypeEnergy = damageSkill == null ? 0 : Convert.ToInt32(damageSkill.Value);
            damageSkill = Utils.Find(barrackUnit.Unit.Unit.Weapon.Skills, x => x.SkillCode == "DamTypeFire");
            var damageTypeFire = damageSkill == null ? 0 : Convert.ToInt32(damageSkill.Value);
            damageSkill = Utils.Find(barrackUnit.Unit.Unit.Weapon.Skills, x => x.SkillCode == "Damage");
            var damageTypeBullet = damageSkill == null ? 0 : Convert.ToInt32(damageSkill.Value);
            damageSkill = Utils.Find(barrackUnit.Unit.Unit.Weapon.Skills, x => x.SkillCode == "DamageTypeCombastion");
            var damageTypeCombustion = damageSkill == null ? 0 : Convert.ToInt32(damageSkill.Value);

            if (damageTypeBullet > 0)
            {
                stimStringBuilder.Append(Constants.BulletSymbol);
                stimStringBuilder.Append(" ");
                stimStringBuilder.Append(damageTypeBullet);
                stimStringBuilder.Append(" ");
            }

            if (damageTypeChemical > 0)
            {
                stimStringBuilder.Append(Constants.CorrosionSymbol);
                stimStringBuilder.Append(" ");
                stimStringBuilder.Append(damageTypeChemical);
                stimStringBuilder.Append(" ");
            }
            if (damageTypeFire > 0)
            {
                stimStringBuilder.Append(Constants.ExplosionFireSymbol);
                stimStringBuilder.Append(" ");
                stimStringBuilder.Append(damageTypeFire);
                stimStringBuilder.Append(" ");
            }
            if (damageTypeEnergy > 0)
            {
                stimStringBuilder.Append(Constants.EnergySymbol);
                stimStringBuilder.Append(" ");
                stimStringBuilder.Append(damageTypeEnergy);
                stimStringBuilder.Append(" ");
            }
            if (damageTypeCombustion > 0)
            {
                stimStringBuilder.Append(Constants.CombustionFireSymbol);
                stimStringBuilder.Append(" ");
                stimStringBuilder.Append(damageTypeCombustion);
                stimStringBuilder.Append(" ");
            }


            StatDamage.text = stimStringBuilder.ToString();
        }

        // A barracks level below the unit's required level hides costs and life and shows the
        // requirement title; this result also drives the button styling at the end.
        if (barrackUnit.BarrackBuildingRequrement.Level > _currentBarraksLevel)
        {
            isRequrementsMet = false;
            NguiUtil.ShowWidgetsRecursively(ResGroup, false);
            NguiUtil.ShowWidgetsRecursively(LifeGroup, false);
            NguiUtil.ShowWidgetsRecursively(ReqGroup, true);
            FailedRequirementLabel.text = barrackUnit.BarrackBuildingRequrement.Title;
        }
        else
        {
            NguiUtil.ShowWidgetsRecursively(ReqGroup, false);
            NguiUtil.ShowWidgetsRecursively(LifeGroup, true);

            // Detaching each child first lowers childCount, which lets this loop move on to the
            // next child.
            while (ResourceGrid.transform.childCount > 0)
            {
                var child = ResourceGrid.transform.GetChild(0);
                child.parent = null;
                child.gameObject.Eliminate();
            }

            List<System.Tuple<Item, int>> trainingCosts;
            if (!_isTrain)
            {
                // A hire costs the unit's own price; the life bars are hidden here, so they stay
                // visible only for owned allies.
                trainingCosts = new List<System.Tuple<Item, int>>(barrackUnit.Unit.Unit.Price);
                NguiUtil.ShowWidgetsRecursively(LifeGroup, false);
            }
            else
            {
                var nextRank = GetNextRank(_userUnit.Rank);
                // Raising the rank costs the next rank's UpgradePrice; with no next rank the list
                // is empty and no resource items are made.
                trainingCosts = nextRank == null ? new List<System.Tuple<Item, int>>() : new List<System.Tuple<Item, int>>(GetNextRank(_userUnit.Rank).UpgradePrice);
            }
            for (int i = 0; i < trainingCosts.Count; i++)
            {
                var resourceGO = Utils.MakeGameObj(ResourceItemPrefab, null, string.Empty, true);
                resourceGO.transform.parent = ResourceGrid.transform;
                resourceGO.transform.localPosition = UnityEngine.Vector3.zero;
                resourceGO.transform.localScale = UnityEngine.Vector3.one;
                // The current time is added to the name, so items made in different refreshes get
                // different names.
                resourceGO.name = resourceGO.name + "[" + UnityEngine.Time.time + "]";
                var resourceControler = resourceGO.GetComponent<ResourceCounterController>();
                resourceControler.SetItemCount(trainingCosts[i].Item1, trainingCosts[i].Item2, 0, true);
            }
            NguiUtil.ShowWidgetsRecursively(ResGroup, true); 
            ResourceGrid.Reposition();
        }
        
        NguiUtil.ShowWidgetsRecursively(TrainButton, true);
        // An owned ally that already has no next rank loses the button and the cost row. _isTrain
        // is checked first, so GetNextRank never reads the null _userUnit of a hire card.
        if (_isTrain && isRequrementsMet && GetNextRank(_userUnit.Rank) == null)
        {
            NguiUtil.ShowWidgetsRecursively(TrainButton, false);
            NguiUtil.ShowWidgetsRecursively(ResGroup, false);
        }
        // Met requirements give a green button and the normal portrait. Unmet ones give a gray
        // button, the portrait sprite with the "_sepia" suffix and a dimmed frame.
        if (isRequrementsMet)
        {
            Utils.SetSprite(TrainButtonBackSprite, "button_green", true);
            TrainButtonCaption.color = new UnityEngine.Color32(170, 208, 42, 255);
            Utils.SetSprite(UnitFaceSprite, unitImageName, true);
            FaceBackSprite.color = new UnityEngine.Color32(255, 255, 255, 255);
            TrainButton.SetActive(true);
        }
        else
        {
            Utils.SetSprite(TrainButtonBackSprite, "button_gray", true);
            TrainButtonCaption.color = new UnityEngine.Color32(106, 104, 63, 255);
            Utils.SetSprite(UnitFaceSprite, unitImageName + "_sepia", true);
            FaceBackSprite.color = new UnityEngine.Color32(127, 127, 127, 255);
        }
    }

    /// <summary>
    /// Repeats the level check from Init before buying or upgrading. Either way, it then points the
    /// game at the training panel's building and refreshes the panel, so every card is rebuilt.
    /// </summary>
    private void OnTrainButtonClick()
    {
        if (!_isTrain)
        {
            if (_barrackUnit.BarrackBuildingRequrement.Level <= _currentBarraksLevel)
            {
                ModelGame.I.BuyUnit(_barrackUnit, TrainButton);
            }
        }
        else
        {
            var nextRank = GetNextRank(_userUnit.Rank);
            if (nextRank != null && _barrackUnit.BarrackBuildingRequrement.Level <= _currentBarraksLevel)
            {
                // An ally cannot be raised above the player's own rank order; that case only shows
                // a message.
                if (nextRank.Order > ModelGame.I.Player.Rank.Order)
                {
                    GUIController.I.ShowMessageBox("YourRankIsSmall", "Close", null, false, GUIController.CalculateScreenPoint(TrainButton));
                }
                else
                {
                    _userUnit.UpgradeRank(nextRank, TrainButton, true);
                    ModelGame.I.IsAllyRankUp = true;
                }
            }
        }

        ModelGame.I.CurrentShownBuilding = _trainingPanel.Model;
        _trainingPanel.Init(false);
    }

    /// <summary>
    /// Scans all player ranks for the highest Order. Because the search starts at 0, only positive
    /// orders can be picked, and null is returned when there is none.
    /// </summary>
    private PlayerRank GetMaxRank()
    {
        var maxRank = 0;
        PlayerRank result = null;
        foreach (var item in ModelGame.I.ServerData.PlayerRanks)
        {
            var rank = item.Value.Order;
            if (rank > maxRank)
            {
                maxRank = rank;
                result = item.Value;
            }
        }

        return result;
    }

    /// <summary>
    /// Finds the smallest rank Order above the current one, capped by the MaxAllyRank order.
    /// </summary>
    private PlayerRank GetNextRank(PlayerRank currentRank)
    {
        var currentRankOrder = currentRank.Order;
        var maxRank = ModelGame.I.ServerData.Settings.MaxAllyRank.Order;
        PlayerRank result = null;
        foreach (var item in ModelGame.I.ServerData.PlayerRanks)
        {
            var rank = item.Value.Order;
            if (rank > currentRankOrder && rank <= maxRank)
            {
                // Lowering the cap to every match keeps the lowest order found, whatever the order
                // of iteration. For example, current 2, cap 5 and orders {6, 4, 3, 1} settle on 3.
                maxRank = rank;
                result = item.Value;
            }
        }

        // Returns null when the current rank sits at the cap or no rank lies between the current
        // rank and the cap.
        return currentRankOrder == maxRank ? null : result;
    }

    /// <summary>
    /// Only forwards to the barracks controller's button animation, and does nothing when Init
    /// received no controller.
    /// </summary>
    private void ReqButtonClick()
    {
        if (_controller != null)
        {
            _controller.StartButtonAnim();
        }
    }

    /// <summary>
    /// Opens the life description message at the screen point of the full life bar.
    /// </summary>
    private void OnLifeClick()
    {
        GUIController.I.ShowMessageBox("LifeDescriptionText", "Close", null, false, GUIController.CalculateScreenPoint(MaxLifeProgress));
    }
}
