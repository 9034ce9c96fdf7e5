/*
 * Shows the player's counts of two warehouse item types, labelled money and diamond, each as a
 * zero-padded number beside an icon. OnEnable binds both slots to the types set in the inspector.
 * UpdateMoneySubscription and UpdateDiamondSubscription can rebind a slot later. Each slot keeps
 * its own disposable group, so rebinding one leaves the other running. OnDisable disposes both
 * groups, so the labels stop following counts while the object is inactive.
 */
using Assets.Plugins.Evolution.Util;
using Evolution.Protocols;
using System;
using Yarx;
using UnityEngine;
using Assets.Plugins.Evolution.GUI.Location;

/// <summary>
/// Locatin money bar.
/// </summary>
public class LocationMoney : MonoBehaviour
{
    #region Inspector
    public UILabel MoneyCount;
    public UISprite MoneyIco;
    public UILabel DiamondCount;
	public UISprite DiamondIco;

    public ServerData.Item.TypeE MoneyEntryType;
	public ServerData.Item.TypeE DiamondEntryType;
    #endregion

    /// <summary>
    /// Holds only the money slot's Count subscription and is replaced whole on each rebind.
    /// </summary>
    CompositeDisposable _subscriptions;
    CompositeDisposable _diamondSubscriptions;

    #region EntryPoints
    void OnClick()
    {
    }
    #endregion

    #region Functions

    void Awake()
    {
    }

    void OnEnable()
    {
        UpdateMoneySubscription(MoneyEntryType);
		UpdateDiamondSubscription (DiamondEntryType);
    }

    public void UpdateMoneySubscription (ServerData.Item.TypeE type)
    {
        // Storing the type first means a later OnEnable rebinds to this type rather than the
        // inspector value.
        MoneyEntryType = type;

        if (_subscriptions != null)
        {
            _subscriptions.Dispose();
        } 

        _subscriptions = new CompositeDisposable();

        var rec = ModelGame.I.Warehouse.GetCountableByType(type);
        UnityAssert.AssertNotNull(rec, "Fackup");

        // Whatever the Count stream pushes goes straight to the label, with no animation or
        // filtering.
        _subscriptions.Add(rec.Count.Subscribe(OnMoneyCountChanged));

        string icoName = ItemTypeToIcons.TypeToIcoName_66x64(type);
        UnityAssert.AssertNotNull(icoName, "Fackup");

        MoneyIco.spriteName = icoName;
    }

	public void UpdateDiamondSubscription (ServerData.Item.TypeE type)
	{
		DiamondEntryType = type;

		if (_diamondSubscriptions != null)
		{
			_diamondSubscriptions.Dispose();
		} 

		_diamondSubscriptions = new CompositeDisposable();

		var rec = ModelGame.I.Warehouse.GetCountableByType(type);
		UnityAssert.AssertNotNull(rec, "Fackup");

		_diamondSubscriptions.Add(rec.Count.Subscribe(OmDiamondCountChanged));

		string icoName = ItemTypeToIcons.TypeToIcoName_66x64(type);
		UnityAssert.AssertNotNull(icoName, "Fackup");

		DiamondIco.spriteName = icoName;
	}

    void OnMoneyCountChanged(int count)
    {
        // D4 pads to at least four digits: 7 shows as 0007, while 12345 stays 12345.
        MoneyCount.text =  string.Format("{0:D4}", count);
    }

	void OmDiamondCountChanged(int count)
    {
		DiamondCount.text = string.Format("{0:D4}", count);
    }

    void OnDisable()
    {
        _subscriptions.Dispose();
        _diamondSubscriptions.Dispose();
    }

    void Start()
    {
    }
    #endregion
}
