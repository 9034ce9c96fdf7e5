/*
 * Shows one resource's bonus count and pulses its icon whenever that count changes. Awake fixes
 * the lookup key and builds a reusable tween config. While enabled, the entry listens to the
 * minigame's bonus channel. Each update reads its own count from the shared dictionary, rewrites
 * the label and restarts a scale tween shaped by the controller's curve.
 */
using System.Collections.Generic;
using Assets.Plugins.Evolution.GUI.Location;
using ServerData;
using UnityEngine;
using Yarx;
using System;

public class MineGameResourceEntry : MonoBehaviour
{
    public ServerData.Item.TypeE ResourceType;
    public UILabel CountLabel;
    public UISprite BonusIco;
    public Transform IconRoot;

    private ReEntryProperty _reEntry;
    private TweenConfig _scaleConfig;
    private Yarx.CompositeDisposable _subscriptions;

    private Tuple<ServerData.Item.TypeE> _key;
    private Transform _tr;

    private void Awake()
    {
        // System.Tuple compares by value, so this tuple matches the publisher's keys for the same
        // type.
        _key = Tuple.Create(ResourceType);
        BonusIco.spriteName = ItemTypeToIcons.TypeToIcoName_64x68(_key.Item1);
        _tr = IconRoot;
        _scaleConfig = new TweenConfig {onCompleteHandler = at => _tr.localScale = Vector3.one};
        _reEntry = new ReEntryProperty(this);
        _scaleConfig.addTweenProperty(_reEntry);
    }

    private void OnEnable()
    {
        _subscriptions = new CompositeDisposable();
        _subscriptions.Add(MineGameController.MineBonusChan.Subscribe(OnBonusChanged));
    }

    private void OnBonusChanged(Dictionary<Tuple<ServerData.Item.TypeE>, int> dictionary)
    {
        int r;
        // When the type is missing, r stays 0 and the label shows "0".
        dictionary.TryGetValue(_key, out r);
        var s = "" + r;
        // Returns early on unchanged text, so repeated broadcasts don't restart the pulse.
        if (CountLabel.text == s) return;
        CountLabel.text = s;
        // Kills the running tween first, so a new change restarts the pulse instead of stacking a
        // second tween.
        Go.killAllTweensWithTarget(this);
        Go.to(this, 0.6f, _scaleConfig);
    }

    private void OnDisable()
    {
        _subscriptions.Dispose();
    }

    private class ReEntryProperty : AbstractTweenProperty
    {
        private readonly MineGameResourceEntry _owner;
        private AnimationCurve _curve;

        public ReEntryProperty(MineGameResourceEntry owner) : base(false)
        {
            _owner = owner;
        }

        public override void prepareForUse()
        {
            // Reads the curve each time a tween starts.
            _curve = MineGameController.I.EntryScale;
            _owner._tr.localScale = Vector3.one;
        }

        public override void tick(float totalElapsedTime)
        {
            // Eases elapsed time into 0–1 progress for sampling the curve.
            var currentPercentage = _easeFunction(totalElapsedTime, 0, 1, _ownerTween.duration);
            var scale = _curve.Evaluate(currentPercentage);
            _owner._tr.localScale = new Vector3(scale, scale, 1);
        }
    }
}
