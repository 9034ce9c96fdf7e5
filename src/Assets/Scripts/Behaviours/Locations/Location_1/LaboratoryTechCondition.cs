/*
 * Shows one technology unlock condition as a localized title, a progress count and a state sprite.
 * Once the condition is completed, the title turns green and the quest sprite is used.
 */
using static Assets.Plugins.GameModel.Constants;
using Evolution.GameModel.Technologies;
using UnityEngine;
using System;

public class LaboratoryTechCondition : MonoBehaviour
{
    public UILabel Title;
    public UILabel StateLabel;
    public UISprite StateSprite;

    public Condition Condition { get; private set; }

    public void Init(Condition cond)
    {
        Condition = cond;
        Invalidate();
    }

    private void Invalidate()
    {
        // The phrase key is built from the condition type. Types outside the switch use the phrase
        // unformatted.
        var text = ModelGame.I.ServerData.GetPhrase("TechCondition" + Condition.Type);
        // If a condition's class doesn't match its type, the as-cast returns null, and a malformed
        // phrase throws a FormatException. Either way the unformatted phrase is kept and a warning
        // is logged.
        try
        {
            switch (Condition.Type)
            {
                case ConditionType.UseAbility:
                    text = string.Format(text, (Condition as ConditionUseAbility).ItemName);
                    break;
                case ConditionType.KillBot:
                    text = string.Format(text, (Condition as ConditionKillBot).BotName);
                    break;
                case ConditionType.KillBotTag:
                    text = string.Format(text, (Condition as ConditionKillTagBot).TagName);
                    break;
                case ConditionType.Tech:
                    text = string.Format(text, (Condition as ConditionTech).TechName);
                    break;
                case ConditionType.KillBotOfKind:
                    text = string.Format(text, (Condition as ConditionKillBotOfKind).KindTitle);
                    break;
            }
        }
        catch (Exception e)
        {
            Utils.LogWarning(e.Message);
        }
        
        Title.text = text;
        Title.SetNamedColor(Condition.Completed ? ColorsNames.ButtonGreenText : ColorsNames.Background);
        // Shows progress as iterations done over iterations required, for example 2/5.
        StateLabel.text = Utils.F("{0}/{1}",Condition.IterNum, Condition.IterCount);
        Utils.SetSprite(StateSprite, Condition.Completed ? "QuestButton" : "questCountBack");
    }
}
