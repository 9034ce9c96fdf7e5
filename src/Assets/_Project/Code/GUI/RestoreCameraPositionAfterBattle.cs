/*
 * Records this object's local position in static fields when content loads, when a battle starts
 * and when the object is destroyed, so the value outlives any single instance. Message
 * subscriptions exist only while the component is enabled, and RestorePos runs on enable, on start
 * and when a battle finishes.
 */
using Evolution.Protocols.Battle;
using UnityEngine;
using Yarx;
using Utils = Assets.Plugins.Common.Utils;

internal class RestoreCameraPositionAfterBattle : MonoBehaviour
{
    private CompositeDisposable _subscriptions;
    private static Vector3 _storePos;
    private static bool _storePosValid;

    private void OnEnable()
    {
        _subscriptions = new CompositeDisposable();
        _subscriptions.Add(CommandsStreams.Main.Subscribe<LoadContent>(OnLoadContent));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<StartBattle>(OnStartBattle));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<FinishBattle>(OnFinishBattle));
        RestorePos();
    }

    // Use this for initialization
    private void Start()
    {
        RestorePos();
        
    }

    private void RestorePos()
    {
        if (_storePosValid)
        {
        }
    }

    private void StorePos()
    {
        // Static storage; the valid flag separates a recorded position from the default zero
        // vector.
        _storePos = transform.localPosition;
        _storePosValid = true;
    }

    private void OnLoadContent(LoadContent msg)
    {
        StorePos();
    }

    private void OnStartBattle(StartBattle msg)
    {
        StorePos();
    }

    private void OnFinishBattle(FinishBattle msg)
    {
        RestorePos();
    }

    private void OnDisable()
    {
        Utils.DisposeAndSetNull(ref _subscriptions);
    }

    private void OnDestroy()
    {
        StorePos();
    }
}
