/*
 * Shows one button for each distinct ability found in a LoadContent message, with its count summed
 * over all players. It listens to three command streams only while enabled. Switching to the
 * battle GUI stretches the backgrounds, arrows and clipping to the screen width and drops the
 * parent to y = -200. On battle start, the parent tweens back to y = 0 if any buttons exist.
 */
using Yarx;

using System;
using System.Collections.Generic;
using Evolution.Protocols;
using Evolution.Protocols.Battle;
using ServerData;
using UnityEngine;
using Random = System.Random;

public class AbilitiesPanel : MonoBehaviour
{
    public const float ARROW_WIDTH = 30.0f;
    public const float ICON_WIDTH = 85;
    public const float ICON_HEIGHT = 60;

    /// <summary>
    /// Holds the stream subscriptions made in OnEnable so that OnDisable can drop them all
    /// together.
    /// </summary>
    private CompositeDisposable _subscriptions;

    public Transform LeftArrow;
    public Transform RightArrow;
    public UITiledSprite Bg1;
    public UITiledSprite Bg2;
    public UIPanel ButtonsPanel;
    public UIGrid ButtonsGrid;
    public GameObject AbilityButtonPrefab;

    /// <summary>
    /// Summed ability counts keyed by item; it is rebuilt on every LoadContent.
    /// </summary>
    readonly Dictionary<Item, int> PlayerAbilities = new Dictionary<Item, int>();

    private void OnEnable()
    {
        _subscriptions = new CompositeDisposable();
        _subscriptions.Add(CommandsStreams.Main.Subscribe<GUISwitch>(OnGUISwitch));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<StartBattle>(OnStartBattle));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<LoadContent>(OnLoadContent));
    }

    private void OnStartBattle(StartBattle obj)
    {
        if (ButtonsGrid.transform.GetChildCount() > 0)
        {
            // Earlier tweens on the parent are killed first, so that two moves do not fight over
            // localPosition.
            Go.killAllTweensWithTarget(transform.parent);
            Go.to(transform.parent, 0.5f, new TweenConfig().vector3Prop("localPosition", new Vector3(0, 0.0f, 0.0f), false));
        }
    }

    private void OnDisable()
    {
        _subscriptions.Dispose();
    }

    private void OnGUISwitch(GUISwitch obj)
    {
        if (obj.Next != GUIType.Battle)
            return;
        float halfScreenWidth = UICamera.HalfScreenWidth2D;
        var leftArrowPos = LeftArrow.localPosition;
        var rightArrowPos = RightArrow.localPosition;
        leftArrowPos.x = -halfScreenWidth;
        rightArrowPos.x = halfScreenWidth;

        // The background sprites are scaled to the full screen width so that they span the screen.
        int screenWidth = UICamera.ScreenWidth2D;
        Bg1.transform.localScale = new Vector3(screenWidth, Bg1.transform.localScale.y, Bg1.transform.localScale.z);
        Bg2.transform.localScale = new Vector3(screenWidth, Bg2.transform.localScale.y, Bg2.transform.localScale.z);

        LeftArrow.localPosition = leftArrowPos;
        RightArrow.localPosition = rightArrowPos;

        // Clip range z is the width and x the centre. Example: a 1024-wide screen gives a width of
        // 964 and a centre of 482 - 66 = 416. The panel moves to x = -416, so the window is
        // centred on the parent and the grid origin sits 66 units inside its left edge.
        var clipRange = ButtonsPanel.clipRange;
        clipRange.z = screenWidth - 60.0f;
        clipRange.x = clipRange.z / 2.0f - 56f - 10.0f;
        ButtonsPanel.clipRange = clipRange;
        ButtonsPanel.transform.localPosition = new Vector3(-clipRange.x, ButtonsPanel.transform.localPosition.y, ButtonsPanel.transform.localPosition.z);

        var parentPos = transform.parent.localPosition;
        parentPos.y = -200.0f;
        transform.parent.localPosition = parentPos;
    }

    void OnLoadContent(LoadContent obj)
    {
        PlayerAbilities.Clear();
        // Children are removed from last to first and detached before Destroy, which runs at end
        // of frame. This way the grid no longer counts them when Reposition runs below.
        for (int i = ButtonsGrid.transform.GetChildCount() - 1; i >= 0; i--)
        {
            var child = ButtonsGrid.transform.GetChild(i);
            child.parent = null;
            Destroy(child.gameObject);
        }

        foreach (var playerInfo in obj.Players)
        {
            foreach (var abilityInfo in playerInfo.Abilities)
            {
                if (PlayerAbilities.ContainsKey(abilityInfo.Item))
                {
                    // The same item held by several players becomes one button showing the total
                    // count.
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
            AbilityButton abilityButton = buttonGo.GetComponent<AbilityButton>();
            abilityButton.AbilityItem = playerAbility.Key;
            abilityButton.CountLabel.text = playerAbility.Value.ToString();
            abilityButton.Icon.spriteName = playerAbility.Key.Picture.GetIconNameFromGarbage();

            // The longer side is fitted: a 170x100 icon gets k = 0.5 and becomes 85x50, while a
            // square or tall icon is fitted to height 60 instead.
            if (abilityButton.Icon.sprite.inner.width > abilityButton.Icon.sprite.inner.height)
            {
                float k = ICON_WIDTH / abilityButton.Icon.sprite.inner.width;
                abilityButton.Icon.transform.localScale = new Vector3(ICON_WIDTH, abilityButton.Icon.sprite.inner.height * k, 1.0f);
            }
            else
            {
                float k = ICON_HEIGHT / abilityButton.Icon.sprite.inner.height;
                abilityButton.Icon.transform.localScale = new Vector3(abilityButton.Icon.sprite.inner.width * k, ICON_HEIGHT, 1.0f);
            }
        }
        // Reposition lays the new buttons out in the grid.
        ButtonsGrid.Reposition();
    }
}
