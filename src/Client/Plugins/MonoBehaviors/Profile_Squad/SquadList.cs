/*
 * Keeps a grid of squad buttons, one per allied unit, in step with the game model and the profile
 * tabs. Enabling subscribes to tab switches and ally list changes and builds buttons. Disabling
 * disposes those subscriptions. CreateUnitButton instantiates a prefab under Grid. UpdateList then
 * re-reads the buttons, routes their clicks to this transform and renames them in damage order
 * before repositioning. ClickHandler moves the selection and publishes the previous and new unit.
 */
using System;
using System.Collections.Generic;
using Evolution.GameModel;
using Evolution.Protocols;
using UnityEngine;
using Yarx;

public class SquadList : MonoBehaviour {
    /// <summary>
    /// Created in every OnEnable and disposed in OnDisable, so handlers only run while the
    /// component is enabled.
    /// </summary>
    private CompositeDisposable _subscriptions;
    private SquadButton _selectedButton;
    /// <summary>
    /// Snapshot taken by UpdateList, in child order rather than sorted order.
    /// </summary>
    private SquadButton[] _buttons;

    public UIGrid Grid;

    private GameObject buttonPrefab;

    private void OnEnable() {
        _subscriptions = new CompositeDisposable();
        _subscriptions.Add(CommandsStreams.Main.Subscribe<GUIProfileTabSwitch>(OnGUIProfileSwitch));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<AllyListChangeCommand>(OnAllyListChangeCommand));

        RefreshUnitList(true);
    }

    private void RefreshUnitList(bool useCheck = true) {
        foreach (var modelUnit in ModelGame.I.Allies.Units)
            CreateUnitButton(modelUnit, useCheck);

        UpdateList();
    }

    private void OnAllyListChangeCommand(AllyListChangeCommand msg) {
        CreateUnitButton(msg.Unit, true);
    }

    private void OnGUIProfileSwitch(GUIProfileTabSwitch obj) {
        if (obj.Current == ProfileTabType.Squad) {
            // Duplicates are skipped here, so repeated switches to the tab do not add extra
            // buttons.
            RefreshUnitList();

            // Auto-selects the first button from the last UpdateList snapshot.
            if (_buttons.Length > 0)
                ClickHandler(_buttons[0].gameObject);
        }

        var drag = GetComponent<UIDraggablePanel>();
        drag.Ping();
    }

    private void OnDisable() {
        _subscriptions.Dispose();
    }

    private void CreateUnitButton(ModelUnit unit, bool checkForDuplicate = false) {
        // Matches on Unit.Id against Grid's children, so a unit that already has a button is
        // ignored.
        if (checkForDuplicate) {
            var buttons = Grid.gameObject.GetComponentsInChildren<SquadButton>();
            foreach (var existing in buttons)
                if (existing.Unit.Id == unit.Id)
                    return;
        }

        // Создаем кнопку для юнита
        if (buttonPrefab == null)
            buttonPrefab = (GameObject)Utils.LoadResource("GUI/Profile/Squad/UnitButton");

        var go = Utils.MakeGameObj(buttonPrefab, null, string.Empty);

        go.transform.parent = Grid.transform;
        go.transform.localPosition = new Vector3();
        go.transform.localScale = Vector3.one;

        // The button is already parented here, so a third child gets "Button2". UpdateList later
        // renames it by damage order.
        go.name = "Button" + (Grid.transform.childCount - 1);

        // На кнопку вешаем модель юнита
        var button = go.GetComponent<SquadButton>();
        button.Unit = unit;
        button.RankIcon.spriteName = unit.Rank.Icon + "_small";
        button.RankIcon.MakePixelPerfect();
    }

    private void Start() {
        buttonPrefab = (GameObject)Utils.LoadResource("GUI/Profile/Squad/UnitButton");

        // OnEnable has already run by now, so the duplicate check keeps units from being added
        // twice.
        RefreshUnitList();
    }

    private void ClickHandler(GameObject gameObject) {
        var button = gameObject.GetComponent<SquadButton>();
        if (button != _selectedButton) {
            // The new button is marked before the old one is cleared. A null button, from an
            // object without SquadButton, only clears the old selection.
            if (button != null)
                button.IsSelected = true;

            if (_selectedButton != null)
                _selectedButton.IsSelected = false;

            // Sends null for either side when there was no previous selection or no new button.
            CommandsStreams.Main.OnNext(new GUISquadSelectedUnitChanged(_selectedButton == null ? null : _selectedButton.Unit, button == null ? null : button.Unit));

            _selectedButton = button;
        }
    }

    public void UpdateList() {
        // Searches this object's children, not only Grid's.
        _buttons = GetComponentsInChildren<SquadButton>();
        var btns = new List<SquadButton>(_buttons);
        btns.Sort(SortByDamage);
        for (var i = 0; i < btns.Count; i++) {
            var button = btns[i];
            button.ClickReceiver = transform;
            button.Status = button.Unit.SquadStatus;
            button.name = "Button" + i;
        }

        Grid.Reposition();
    }

    /// <summary>
    /// Compares each unit's highest damage type, floored at 0, so the sort is ascending. For
    /// example, damages 5, 12, 0, 3 against 8, 0, 0, 0 give 12 - 8 = 4, which places x after y.
    /// </summary>
    private int SortByDamage(SquadButton x, SquadButton y) {
        var xDamage = 0;
        if (xDamage < x.Unit.DamageNormal)
            xDamage = x.Unit.DamageNormal;
        if (xDamage < x.Unit.DamageChemical)
            xDamage = x.Unit.DamageChemical;
        if (xDamage < x.Unit.DamageEnergy)
            xDamage = x.Unit.DamageEnergy;
        if (xDamage < x.Unit.DamageFire)
            xDamage = x.Unit.DamageFire;

        var yDamage = 0;
        if (yDamage < y.Unit.DamageNormal)
            yDamage = y.Unit.DamageNormal;
        if (yDamage < y.Unit.DamageChemical)
            yDamage = y.Unit.DamageChemical;
        if (yDamage < y.Unit.DamageEnergy)
            yDamage = y.Unit.DamageEnergy;
        if (yDamage < y.Unit.DamageFire)
            yDamage = y.Unit.DamageFire;

        return xDamage - yDamage;
    }
}
