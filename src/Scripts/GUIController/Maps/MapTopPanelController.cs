/*
 * Runs the map screen's top panel: the current map title, plus left and right buttons that step
 * through the maps by index. OnEnable subscribes to place changes and refreshes at once, and
 * OnDisable releases the subscription. Each button is enabled only when a neighbouring map exists
 * on its side.
 */
using Evolution.GameModel;

using Evolution.Protocols.Game;

using UnityEngine;

public class MapTopPanelController : MonoBehaviour
{
    private UIButton _left;
    private UIButton _right;

    private Yarx.CompositeDisposable _subscriptions;

    private UILabel _caption;


    private void Awake()
    {
        // The children must be named "left", "right" and "caption" and carry these components;
        // otherwise Awake fails.
        _left = transform.FindChild("left").GetComponent<UIButton>();
        _right = transform.FindChild("right").GetComponent<UIButton>();
        _caption = transform.FindChild("caption").GetComponent<UILabel>();
    }

    #region Subscription

    /// <summary>
    /// Keeps the index in range only through the button states set in OnCurrentMapChanged; for
    /// example, with three maps at index 2 the right button is disabled.
    /// </summary>
    private void ClickHandler (GameObject gameObj)
    {
        if (gameObj == _left.gameObject)
        {
            ModelGame.I.GoToMap(ModelGame.I.CurrentMapIndex - 1);
        }
        else if (gameObj == _right.gameObject)
        {
            ModelGame.I.GoToMap(ModelGame.I.CurrentMapIndex + 1);
        }
    }

    private void OnEnable ()
    {
        _subscriptions = new Yarx.CompositeDisposable();
        _subscriptions.Add(CommandsStreams.Main.Subscribe<CurrentPlaceChanged>(OnCurrentMapChanged));
        OnCurrentMapChanged(new CurrentPlaceChanged(ModelGame.I.CurrentMap));
    }

    private void OnDisable()
    {
        _subscriptions.Dispose();
    }

    private void OnCurrentMapChanged (CurrentPlaceChanged msg)
    {
        // A null new map leaves the buttons and caption as they are.
        if (msg.NewMap != null)
        {
            _left.isEnabled = ModelGame.I.CurrentMapIndex > 0;                  // left map exists
            _right.isEnabled = ModelGame.I.CurrentMapIndex + 1 < ModelGame.I.GetMapCount();    // right map exists

            _caption.text = msg.NewMap.Data.Title;
        }
    }

    #endregion Subscription

}
