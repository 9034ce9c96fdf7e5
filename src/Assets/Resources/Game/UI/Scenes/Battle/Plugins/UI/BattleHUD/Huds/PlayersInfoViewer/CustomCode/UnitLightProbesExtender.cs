/*
 * Reapplies dynamic light-probe lighting to the Renderers under this object, at most once per
 * frame. Content-loaded messages on the main command stream rescan the children and mark the cache
 * dirty, while light-probe and shader change messages only mark it dirty. LateUpdate then applies
 * DynamicLightProbes.I to each cached renderer and clears the flag, and OnDestroy disposes the
 * subscriptions.
 */
using UnityEngine;
using Assets.Plugins.Evolution.Protocols.GUICommands;
using Evolution.Protocols.BattleOut;

public class UnitLightProbesExtender : MonoBehaviour
{
    private Yarx.CompositeDisposable _subscriptions;
    private Renderer[] _renderers;
    private bool _renderersDirty = false;
    private void Start()
    {
        _subscriptions = new Yarx.CompositeDisposable();
        _subscriptions.Add(CommandsStreams.Main.Subscribe<ContentLoaded>(OnContentLoaded));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<GUIUnitLoaded>(OnGUIUnitLoaded));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<PlayerInfoViewerContentLoaded>(OnPlayerInfoViewerContentLoaded));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<DynamicLightProbesChanged>(OnDynamicLightProbesChanged));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<UnitShadersChanged>(OnUnitShadersChanged));

        // The initial scan lets renderers that exist before any load message get lit on the first
        // LateUpdate.
        GetRenderers();
    }

    private void OnPlayerInfoViewerContentLoaded(PlayerInfoViewerContentLoaded obj)
    {
        GetRenderers();
    }

    private void OnGUIUnitLoaded(GUIUnitLoaded obj)
    {
        GetRenderers();
    }

    private void OnDynamicLightProbesChanged(DynamicLightProbesChanged obj)
    {
        _renderersDirty = true;
    }

    private void OnUnitShadersChanged(UnitShadersChanged obj)
    {
        _renderersDirty = true;
    }

    private void OnDestroy()
    {
        if (_subscriptions != null)
        {
            _subscriptions.Dispose();
        }
    }

    private void LateUpdate()
    {
        if(!_renderersDirty)
        {
            return;
        }

        // If the probes instance or the cache is missing, the flag is still cleared below, so
        // lighting waits for the next message.
        if (DynamicLightProbes.I != null && _renderers != null)
        {
            foreach (var r in _renderers)
            {
                if (r != null)
                {
                    DynamicLightProbes.I.ApplyLighting(r);
                }
            }
        }

        _renderersDirty = false;
    }

    void OnContentLoaded(ContentLoaded obj)
    {
        GetRenderers();
    }

    private void GetRenderers()
    {
        _renderersDirty = true;

        // Passing true includes inactive children, so renderers that are switched on later are
        // already cached.
        _renderers = GetComponentsInChildren<Renderer>(true);

    }

    /// <summary>
    /// With the cache dropped, LateUpdate applies no lighting until a load message rescans the
    /// children.
    /// </summary>
    public void Clean()
    {
        _renderers = null;
    }
}
