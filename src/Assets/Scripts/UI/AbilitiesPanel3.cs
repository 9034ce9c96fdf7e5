/*
 * Same ability-button panel with a slide driven by Update rather than a tween library. Switching
 * to the battle GUI sizes the background and clipping to the screen and hides the parent at y =
 * 200. Battle start slides it down to 0 if any buttons exist, and battle finish slides it back up.
 * LoadContent rebuilds the buttons from the summed per-item counts across players. Each button
 * gets a fitted icon and a cooldown effect chosen by item type.
 */
using Yarx;

using System;
using System.Collections.Generic;
using Evolution.Protocols;
using Evolution.Protocols.Battle;
using ServerData;
using UnityEngine;
using Random = System.Random;

public class AbilitiesPanel3 : MonoBehaviour
{
    public const float ICON_WIDTH = 126f;
    public const float ICON_HEIGHT = 97f;
    public const float HIDE_Y = 200.0f;

    private CompositeDisposable _subscriptions;

    public UITiledSprite Bg;
    public UIDraggablePanel ButtonsPanel;
    public UIGrid ButtonsGrid;
    public GameObject AbilityButtonPrefab;

    /// <summary>
    /// Slide state read by Update: seconds for one move, its real-time start, and the start and
    /// target y of the parent.
    /// </summary>
    float _transitionDuration = 0.7f;
    float _transitionStartTime;
    float _transitionStartY;
    float _transitionFinishY;
    bool _isInTransition = false;

    readonly Dictionary<Item, int> PlayerAbilities = new Dictionary<Item, int>();

    private void OnEnable()
    {
        _subscriptions = new CompositeDisposable();
        _subscriptions.Add(CommandsStreams.Main.Subscribe<GUISwitch>(OnGUISwitch));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<StartBattle>(OnStartBattle));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<LoadContent>(OnLoadContent));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<FinishBattle>(OnFinishBattle));
    }

    private void OnFinishBattle(FinishBattle obj)
    {
        // The hide slide always starts from y = 0 rather than the current position, and it
        // replaces any slide in progress.
        _transitionStartTime = Time.realtimeSinceStartup;
        _transitionStartY = 0.0f;
        _transitionFinishY = HIDE_Y;
        _isInTransition = true;
    }

    private void OnDisable()
    {
        _subscriptions.Dispose();
    }

    private void OnGUISwitch(GUISwitch obj)
    {
        if (obj.Next != GUIType.Battle)
            return;

        int screenWidth = UICamera.ScreenWidth2D;
        Bg.transform.localScale = new Vector3(screenWidth, Bg.transform.localScale.y, Bg.transform.localScale.z);

        // The clip window is as wide as the screen and centred at half of it. Example: at width
        // 1024 the centre is 512, and with the panel moved to x = -512 the window spans -512..512
        // around the parent.
        var clipRange = ButtonsPanel.panel.clipRange;
        clipRange.z = screenWidth;
        clipRange.x = clipRange.z / 2.0f;
        ButtonsPanel.panel.clipRange = clipRange;
        ButtonsPanel.transform.localPosition = new Vector3(-clipRange.x, ButtonsPanel.transform.localPosition.y, ButtonsPanel.transform.localPosition.z);

        var parentPos = transform.parent.localPosition;
        parentPos.y = HIDE_Y;
        transform.parent.localPosition = parentPos;
    }

    void OnStartBattle(StartBattle obj)
    {
        // The draggable panel is pinged before the slide starts.
        ButtonsPanel.Ping();
        // With no buttons the panel stays hidden at HIDE_Y.
        if (ButtonsGrid.transform.GetChildCount() > 0)
        {
            _transitionStartTime = Time.realtimeSinceStartup;
            _transitionStartY = HIDE_Y;
            _transitionFinishY = 0.0f;
            _isInTransition = true;
        }
    }

    void OnLoadContent(LoadContent obj)
    {
        PlayerAbilities.Clear();
        // Removed from last to first and detached before the deferred Destroy, so that Reposition
        // below sees only the new buttons.
        for (int i = ButtonsGrid.transform.GetChildCount() - 1; i >= 0; i--)
        {
            var oldButton = ButtonsGrid.transform.GetChild(i);
            oldButton.parent = null;
            Destroy(oldButton.gameObject);
        }

        foreach (var playerInfo in obj.Players)
        {
            foreach (var abilityInfo in playerInfo.Abilities)
            {
                // Counts for the same item from different players are added into one button.
                if (PlayerAbilities.ContainsKey(abilityInfo.Item))
                {
                    PlayerAbilities[abilityInfo.Item] = PlayerAbilities[abilityInfo.Item] + abilityInfo.Count;
                }
                else
                {
                    PlayerAbilities[abilityInfo.Item] = abilityInfo.Count;
                }
            }
        }

        foreach (var playerAbility in PlayerAbilities)
        {
            var buttonGo = Utils.MakeGameObj(AbilityButtonPrefab, null);
            buttonGo.transform.parent = ButtonsGrid.transform;
            buttonGo.transform.localPosition = new Vector3();
            buttonGo.transform.localScale = new Vector3(1f, 1f, 1f);
            AbilityButton3 abilityButton = buttonGo.GetComponent<AbilityButton3>();
            abilityButton.AbilityItem = playerAbility.Key;
            abilityButton.CountLabel.text = playerAbility.Value.ToString();
            abilityButton.Icon.spriteName = playerAbility.Key.Picture.GetIconNameFromGarbage();

            // Uniform fit into the 126x97 box. Example: a 252x97 icon gives scaleX 0.5 and scaleY
            // 1, and the smaller 0.5 yields 126x48.5.
            float scaleX = ICON_WIDTH / abilityButton.Icon.sprite.inner.width;
            float scaleY = ICON_HEIGHT / abilityButton.Icon.sprite.inner.height;
            float scaleMin = Mathf.Min(scaleX, scaleY);
            abilityButton.Icon.transform.localScale = new Vector3(abilityButton.Icon.sprite.inner.width * scaleMin, abilityButton.Icon.sprite.inner.height * scaleMin, 1f);

            // если банка исцеления, то зелёная, иначе красная
            if (playerAbility.Key.Type == ServerData.Item.TypeE.HealPotion)
            {
                abilityButton.CooldownStartEffect.setUri("_Z/_swf/flame_green_button/flame_green_button.swf:main");
            }
            else
            {
                abilityButton.CooldownStartEffect.setUri("_Z/_swf/flame_red_button/flame_red_button.swf:main");
            }
            // The effect is parked on frame 0 and set not to loop, so it stays still until
            // something starts it.
            abilityButton.CooldownStartEffect.movieClip.gotoAndStop(0);
            abilityButton.CooldownStartEffect.movieClip.looping = false;
        }
        ButtonsGrid.Reposition();
    }

    /// <summary>
    /// The parent slides linearly from start to target y over 0.7 s of real time, so a timeScale
    /// change does not slow it. Example: 0.35 s in gives delta 0.5 and y = 100 when hiding from 0
    /// to 200.
    /// </summary>
    private void Update()
    {
        // анимация всплытия панельки
        if (_isInTransition)
        {
            var pos = transform.parent.localPosition;
            float duration = Time.realtimeSinceStartup - _transitionStartTime;
            float delta = duration / _transitionDuration;
            delta = Mathf.Clamp01(delta);
            pos.y = Mathf.Lerp(_transitionStartY, _transitionFinishY, delta);
            // Once the full duration has passed, y is set exactly to the target and the slide
            // stops.
            if (duration >= _transitionDuration)
            {
                pos.y = _transitionFinishY;
                _isInTransition = false;
            }
            transform.parent.localPosition = pos;
        }
    }
}
