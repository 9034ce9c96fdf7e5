/*
 * Shows the player's level, an experience fill and a progress text, updated through subscriptions
 * to experience and level while enabled. Start pushes the current values once, so the bar is
 * filled before any change arrives.
 */
using System;
using Assets.Plugins.Common;
using Evolution.GameModel;
using Evolution.Util;
using UnityEngine;
using ServerData;
using Yarx;

public class LocationExpBar : MonoBehaviour {
    private CompositeDisposable _subscriptions;
    public UILabel LevelLabel;
    public UILabel Label;
    public UISprite Icon;
    public UIFilledSprite Progress;

    private void ClickHandler(GameObject sender) {
    }


    #region [  MONOBEHAVIOURS  ]
    void Awake() {
    }

    /// <summary>
    /// Subscribes only if no subscriptions exist. OnDisable disposes them and sets the field to
    /// null, so enabling again subscribes again.
    /// </summary>
    private void OnEnable() {
        if (_subscriptions == null) {
            _subscriptions = new CompositeDisposable();
            _subscriptions.Add(ModelGame.I.Player.Experience.Subscribe(OnExperienceChanged));
            _subscriptions.Add(ModelGame.I.Player.Level.Subscribe(OnLevelChanged));
        }
    }

    private void UpdateProgressText() {
        // Formats the "ExpProgress" phrase with the experience needed for the next level. Both
        // handlers call it because it can change with either experience or level.
        Label.text = Utils.F(ModelGame.I.ServerData.GetPhrase("ExpProgress"), ModelGame.I.Player.ExperienceDoneToNextLevelAsInt);
    }

    void OnExperienceChanged(int value) {
        // The fill uses the model's 0 to 1 progress toward the next level, not the raw value
        // passed in.
        Progress.fillAmount = ModelGame.I.Player.ExperienceDoneToNextLevel01;
        UpdateProgressText();
    }

    void OnLevelChanged(IntEx value) {
        LevelLabel.text = value.ToString();
        UpdateProgressText();
    }

    private void OnDisable() {
        Utils.DisposeAndSetNull(ref _subscriptions);
    }

	private void Start() {
		OnExperienceChanged(ModelGame.I.Player.Experience.CurrentValue);
		OnLevelChanged(ModelGame.I.Player.Level.CurrentValue);
	}
    #endregion
}
