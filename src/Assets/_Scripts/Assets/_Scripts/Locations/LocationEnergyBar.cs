/*
 * Shows the player's health as a slider and a "current/max" label, refreshed through a
 * subscription to ModelGame.I.Health while the bar is enabled.
 */
using System;
using Assets.Plugins.Common;
using Yarx;

public class LocationEnergyBar : UnityEngine.MonoBehaviour {
    private CompositeDisposable _subscriptions;

    public UISlider Progress;

    public UILabel Label;

    public UnityEngine.Transform Root;




	#region MonoBehaviour-s

	/// <summary>
	/// Subscribes only once. The immediate call with null fills the bar right away, which works
	/// because the handler reads the model directly instead of its argument.
	/// </summary>
	private void OnEnable() {
		if (_subscriptions == null) {
			_subscriptions = new CompositeDisposable();
			_subscriptions.Add(ModelGame.I.Health.Subscribe(OnHealthChanged));
		}
        OnHealthChanged(null);
	}

	private void OnDisable() {
		Utils.DisposeAndSetNull(ref _subscriptions);
	}
	#endregion

	#region Listeners

	private void OnHealthChanged(IntEx valueEx) {
        var v = ModelGame.I.Health.CurrentValue;
        var v2 = ModelGame.I.MaxHealth.CurrentValue;
        Progress.sliderValue = (float)Utils.Normalize((int)v, (int)v2);
        // For example, health 30 of 120 shows "30/120".
        Label.text = v.ToString() + "/" + v2;
	}
	#endregion

	#region UI events

	/// <summary>
	/// Opens the energy restore screen.
	/// </summary>
	private void TopEnergyEntryOnClick() {
        GUIController.I.Push(GUIType.EnergyRestore);
	}
	#endregion
}
