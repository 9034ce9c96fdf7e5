/*
 * Shows one factory skill stat as a count plus a bonus bar whose length places the next value
 * within the range from base to max. Init stores the values and Select toggles the highlight. Both
 * redraw through UpdateBonusValue, which shows the gain and the bar only while selected, and the
 * hint hand only while not selected and an increase is pending.
 */
using Assets.Plugins.GameModel;
using static Assets.Plugins.GameModel.Constants;
using UnityEngine;
using System;

public class FactoryItemStat : MonoBehaviour
{
    public UILabel Count;
    public UILabel Icon;
    public UISprite Progress;
    public UISprite Bonus;
    public UISprite Bg;
    public UISprite Plane;
    public UILabel Title;
    public ArrowHandController Hand;

    public bool Selected { get; private set; }
    public string SkillCode { get; private set; }
    public int BaseValue { get; private set; }
    public int CurValue { get; private set; }
    public int NextValue { get; private set; }
    public int MaxValue { get; private set; }

    public void Init(string code, int baseValue, int curValue, int nextValue, int maxValue)
    {
        SkillCode = code;
        BaseValue = baseValue;
        CurValue = curValue;
        NextValue = nextValue;
        MaxValue = maxValue;
        Hand.Direction = ArrowHandController.ArrowDirection.Left;
        UpdateBonusValue();
    }

    private void UpdateBonusValue()
    {
        int diff = NextValue - CurValue;
        Count.text = CurValue.ToString();
        if (Selected && diff != 0)
        {
            Count.text += Constants.MakeSymbol("+" + diff, ColorsNames.ButtonGreenText);
        }
        float scaleX = Selected ? Bg.transform.localScale.x : 0;
        var scale = Bonus.transform.localScale;
        // The case where base equals max avoids dividing by zero and shows a full bar. With base
        // 10, next 15, max 20 and a background width of 200, the bar is 200 × 5 / 10 = 100.
        scale.x = MaxValue == BaseValue
            ? scaleX
            : scaleX*(NextValue - BaseValue)/(MaxValue - BaseValue);
        Bonus.transform.localScale = scale;
        Hand.gameObject.SetActive(!Selected && NextValue>CurValue);
    }

    public void Select(bool value)
    {
        if (Selected == value)
            return;
        Selected = value;
        Utils.SetSprite(Plane, value ? "frameOrange" : "frame_gray1");
        UpdateBonusValue();
    }
}
