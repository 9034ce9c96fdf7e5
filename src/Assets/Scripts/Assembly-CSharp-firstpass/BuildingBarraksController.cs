/*
 * Shows the barracks background and pulses a call-to-action button. On init and on every level
 * change, the background atlas and sprite are picked by whether the model is at its first-level
 * build. StartButtonAnim sets up colour tweens on whichever of two buttons is showing, then
 * records when the animation started.
 */
using Evolution.GameModel;
using UnityEngine;

/// <summary>
/// Отвечает за функционал здания казармы
/// </summary>
public class BuildingBarraksController : BuildingController
{
    /// <summary>
    /// Атлас задника казармы до покупки
    /// </summary>
    public UIAtlas NormalBarracksBack;

    /// <summary>
    /// Атлас задника казармы при создании
    /// </summary>
    public UIAtlas CreateBarracksBack;

    /// <summary>
    /// Объект нарисованный задник
    /// </summary>
    public UISprite Back;

    /// <summary>
    /// Корень панели улучшения казармы
    /// </summary>
    public Transform ImprovePanelRoot;

    protected override void OnInit()
    {
        // The explicit cast throws if the returned building is not a barracks model; the Model
        // property below reads it back with as.
        base.Model = (ModelBuildingBarracks)ModelGame.I.GetBuilding(BuildingType.Barraks, true);
        UpdateLevel();
    }

    private void UpdateLevel()
    {
        if (Model.IsFirstLevelBuild)
        {
            Back.atlas = CreateBarracksBack;
            Back.SetSprite("evo_building-loader-screen_cs_fin", true);
        }
        else
        {
            Back.atlas = NormalBarracksBack;
            Back.SetSprite("evo_building-loader-screen_barracks_fin", true);
        }
        // Stretches only after the sprite is set, because the stretch works from the new sprite.
        Back.StretchScreenSprite();
    }

    protected override void OnUpdateLevel()
    {
        UpdateLevel();
    }

    /// <summary>
    /// Модель здания казармы
    /// </summary>
    internal ModelBuildingBarracks Model { get { return base.Model as ModelBuildingBarracks; } }

    public void StartButtonAnim()
    {
        StopAllCoroutines();

        UISprite backSprite;
        UILabel label;

        // The improve button takes priority whenever its background is enabled; otherwise the
        // don't-wait button pulses.
        if (ImproveButtonBackSprite.enabled)
        {
            backSprite = ImproveButtonBackSprite;
            label = ImproveButtonLabel;
        }
        else
        {
            backSprite = DontWaitButtonBackSprite;
            label = DontWaitButtonLabel;
        }

        var tweenBackSprite = backSprite.gameObject.GetComponent<TweenColor>();
        // Reuses an existing tween, so repeated calls don't pile up components.
        if (tweenBackSprite == null)
        {
            tweenBackSprite = backSprite.gameObject.AddComponent<TweenColor>();
        }
        tweenBackSprite.from = Color.white;
        tweenBackSprite.to = Color.red;
        tweenBackSprite.duration = 0.4f;
        tweenBackSprite.method = UITweener.Method.Linear;
        // With PingPong and a 0.4 s duration, the colour goes white to red in 0.4 s and back in
        // 0.4 s, repeating.
        tweenBackSprite.style = UITweener.Style.PingPong;

        var tweenLabel = label.gameObject.GetComponent<TweenColor>();
        if (tweenLabel == null)
        {
            tweenLabel = label.gameObject.AddComponent<TweenColor>();
        }
        // Starts from whatever colour the label has at the moment of the call.
        tweenLabel.from = label.color;
        tweenLabel.to = Color.red;
        tweenLabel.duration = 0.4f;
        tweenLabel.method = UITweener.Method.Linear;
        tweenLabel.style = UITweener.Style.PingPong;

        tweenBackSprite.Play(true);
        tweenLabel.Play(true);

        _startAnimTime = Time.time;
        _isAnimated = true;
    }
}
