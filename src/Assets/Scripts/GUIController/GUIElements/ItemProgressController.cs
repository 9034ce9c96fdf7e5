/*
 * Switches a block of progress widgets and colliders on or off, or reuses the first label to show
 * an item's description.
 */
using UnityEngine;
using Yarx;
using Evolution.GameModel;

public class ItemProgressController : MonoBehaviour 
{
    private CompositeDisposable _subscriptions;
    public UILabel Col1Phrase;
    public UILabel Price;
    public UILabel Progress;
    public UIWidget[] Widgets;
    public BoxCollider[] Colliders;

    private void OnEnable()
    {
        // The subscription set is created on enable and disposed on disable, so it exists only
        // while the object is active.
        this._subscriptions = new CompositeDisposable();
    }

    private void OnDisable()
    {
        this._subscriptions.Dispose();
    }

    public void ShowOrHideProgress(bool show)
    {
        foreach (var w in Widgets)
        {
            // Null entries in the inspector arrays are skipped.
            if (w != null)
                w.enabled = show;
        }
        foreach (var c in Colliders)
        {
            if (c != null)
                c.enabled = show;
        }

        // Hiding leaves the label text unchanged; only showing sets the buy-rest-parts phrase.
        if (show)
        {
            Col1Phrase.text = ModelGame.I.ServerData.GetPhrase("BagBuyRestParts");
        }
    }

    public void ShowDescriptionOnly(ServerData.Item item)
    {
        Col1Phrase.text = item.Info;
        Col1Phrase.MarkAsChanged();
        Col1Phrase.MakePositionPerfect();
        Col1Phrase.enabled = true;
    }
}
