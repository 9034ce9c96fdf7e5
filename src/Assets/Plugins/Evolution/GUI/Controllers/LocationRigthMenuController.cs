/*
 * Drives the location's right-side column of quests, offers, nuke and ordeals buttons. While
 * enabled it listens to level, ZRK, ordeal, level-box and offer messages, plus the quest news and
 * bomb mode streams. Most of these call Invalidate, which recomputes which buttons show, forces
 * bomb mode off when the ZRK has no missile, refreshes the nuke sprites, reapplies the offer
 * picture and repositions the grid. Update counts down the shown offer's time left and cycles
 * through active offers.
 */
using System;
using Assets.Plugins.Evolution.GUI.Location;
using Evolution.GameModel;
using Evolution.GameModel.Offers;
using Evolution.GameModel.Ordeals;
using Evolution.Protocols;
using Evolution.Protocols.Game;
using Evolution.Protocols.Locations;
using UnityEngine;
using Yarx;

public class LocationRigthMenuController : MonoBehaviour
{
    public NewsInQuest OfferButton;
	public NewsInQuest TaskButton;
    public Transform NukeButton;
    public UISprite NukeButtonBg;
    public UISprite NukeButtonFrame;
    public NewsInOrdeals OrdealButton;
    public UIGrid Grid;

    Evolution.GameModel.Offers.Offer _offer;
    /// <summary>
    /// Position in the active offers list; SetOfferPicture wraps it by the list length.
    /// </summary>
    int _offerIndex;
    /// <summary>
    /// Seconds the current offer picture has been shown; reset when the picture advances.
    /// </summary>
    float _offerTime;
    CompositeDisposable _subscriptions;

    public static LocationRigthMenuController I { get; private set; }

    private void Awake()
    {
        I = this;
    }

    private void OnDestroy()
    {
        I = null;
    }

    void OnEnable()
    {
        // Without a game model no subscriptions are created and no refresh happens.
        if (ModelGame.I == null)
        {
            return;
        }

        _subscriptions = new CompositeDisposable
        {
            CommandsStreams.Main.Subscribe<PlayerLevelChanged>(OnPlayerLevelChanged),
            CommandsStreams.Main.Subscribe<LocationZrkEvent>(OnLocationZrkEvent),
            CommandsStreams.Main.Subscribe<ModelOrdealsEvent>(OnModelOrdealsEvent),
            CommandsStreams.Main.Subscribe<ModalLeveBoxFinished>(OnModalLeveBoxFinished),
            ModelGame.I.QuestManager.NewsInQuest.Subscribe(OnNewsInQuest),
            GameController.I.BombMode.Subscribe(OnBombMode),
            CommandsStreams.Main.Subscribe<OfferEvent>(OnOfferEvent)
        };

        Invalidate();
    }

    private void OnModalLeveBoxFinished(ModalLeveBoxFinished obj)
    {
        Invalidate();
    }

    void OnDisable()
    {
        Utils.DisposeAndSetNull(ref _subscriptions);
    }

    void OnPlayerLevelChanged(PlayerLevelChanged msg)
    {
        Invalidate();
    }

    void RefreshBombIcon()
    {
        var zrkRec = ModelGame.I.GetZrk(true);
        var normalMode = GameController.I.BombMode.CurrentValue;
        // Sprite priority: active bomb mode wins, then a ZRK holding a missile shows the boss
        // frame, otherwise the grey icon is used.
        var bossMode = zrkRec != null && zrkRec.State == ModelBuildingZrk.StateE.WithMissle;

        if (normalMode)
        {
            Utils.SetSprite(NukeButtonBg, "ico_nuke_use");
            Utils.SetSprite(NukeButtonFrame, "cross_hair_frame");
        }
        else if (bossMode)
        {
            Utils.SetSprite(NukeButtonBg, "ico_nuke");
            Utils.SetSprite(NukeButtonFrame, "cross_hair_frame_boss");
        }
        else
        {
            Utils.SetSprite(NukeButtonBg, "ico_nuke_gray");
            Utils.SetSprite(NukeButtonFrame, "OliveBack");
        }
    }

    void Update()
    {
        if (_offer != null)
        {
            var ls = _offer.LifeTime.TimeLeft;
            // TotalHours is cast to int, so times over a day show as, for example, 26:05:09 rather
            // than wrapping at 24.
            OfferButton.Label.text = Utils.F("{0:D2}:{1:D2}:{2:D2}", (int)ls.TotalHours, ls.Minutes, ls.Seconds);

            // The rotation period is at least one second even if the server sends zero or less.
            if ((_offerTime += Time.deltaTime) > Math.Max(ModelGame.I.ServerData.Timeouts.OfferPicturePeriod, 1))
            {
                _offerTime = 0;
                SetOfferPicture(_offerIndex + 1);
            }
        }
    }

    /// <summary>
    /// Shows offer number index modulo the active count, so index 5 with 3 offers shows offer 2. An
    /// empty list hides the button and clears _offer, which also stops Update's timer. If the
    /// chosen offer is already shown, nothing is reloaded.
    /// </summary>
    void SetOfferPicture(int index)
    {
        var offers = ModelGame.I.Offers.GetActiveOffers();

        if (offers.Count == 0)
        {
            _offer = null;
            OfferButton.gameObject.SetActive(false);
            return;
        }

        _offerIndex = index%offers.Count;

        if (_offer == offers[_offerIndex])
        {
            return;
        }

        _offer = offers[_offerIndex];
        OfferButton.gameObject.SetActive(true);
        OfferWindow.SetOfferPicture(OfferButton.Target, _offer);
        var vs = (Vector2)OfferButton.Frame.transform.localScale;
        // The picture is fitted 20 units smaller than the frame's scale on each axis.
        vs -= new Vector2(20, 20);
        Utils.StretchSprite(OfferButton.Target, vs, false);
    }

    void Invalidate()
    {
		// The quests button appears only once the Tutorial4Level tutorial has started or finished.
		TaskButton.gameObject.SetActive (TutorialsController.I.IsTutorialStarted ("Tutorial4Level") || TutorialsController.I.IsTutorialFinished ("Tutorial4Level"));
        var zrkRec = ModelGame.I.GetZrk(true);
        NukeButton.gameObject.SetActive(zrkRec != null);

        // Bomb mode is switched off whenever a ZRK exists without a missile.
        if (zrkRec != null && zrkRec.State != ModelBuildingZrk.StateE.WithMissle)
        {
            GameController.I.BombMode.OnNext(false);
        }

        RefreshBombIcon();

        var ordeals = ModelGame.I.Ordeals.GetActiveOrdeals();
        var hasNewbieOrdeal = false;

        foreach (var ordeal in ordeals)
        {
            // Any ordeal not yet accepted sets the animation flag passed to the ordeals button.
            if (!ordeal.IsAccepted)
            {
                hasNewbieOrdeal = true;
                break;
            }
        }

        OrdealButton.gameObject.SetActive(false);
        OrdealButton.StartAnim(hasNewbieOrdeal);

        // Reapplies the current index, so the picture changes only if the active offer list
        // changed.
        SetOfferPicture(_offerIndex);
        Grid.Reposition();
    }

    void TaskButtonClick()
    {
        GUIController.I.Push(GUIType.QuestsList);
    }

    void OnNukeButtonClick(GameObject sender)
    {
        var zrkRec = ModelGame.I.GetZrk(true);

        // Each failure shows its own message and leaves bomb mode unchanged. Only a ZRK with a
        // missile, in a location that allows ZRK mode, toggles it.
        if (zrkRec == null || zrkRec.State != ModelBuildingZrk.StateE.WithMissle)
        {
            GUIController.I.ShowMessageBox("BombNotReady", "OK", () => { });
            return;
        }

        if (!ModelGame.I.CurrentLocation.IsZrkModeAllowed)
        {
            GUIController.I.ShowMessageBox("BombNoTarget", "OK", () => { });
            return;
        }

        GameController.I.BombMode.OnNext(!GameController.I.BombMode.CurrentValue);
    }

    void OnNewsInQuest(bool value)
    {
        TaskButton.StartAnim(value);
    }

    void OnBombMode(bool value)
    {
        RefreshBombIcon();
    }

    private void OnOfferEvent(OfferEvent msg)
    {
        // Only Expired and None events refresh the column; other offer event types leave it as is.
        if (msg.EventType == OfferEvent.EventTypeE.Expired || msg.EventType == OfferEvent.EventTypeE.None)
        {
            Invalidate();
        }
    }

    void OnOrdealClick(GameObject sender)
    {
        OrdealListWindow.Show();
    }

    void OnLocationZrkEvent(LocationZrkEvent msg)
    {
        Invalidate();
    }

    void OnModelOrdealsEvent(ModelOrdealsEvent msg)
    {
        Invalidate();
    }

    void OnOffersClick(GameObject sender)
    {
        var offers = ModelGame.I.Offers.GetActiveOffers();

        // A single offer opens straight in its window; zero or several go to the offer list.
        if (offers.Count == 1)
        {
            OfferWindow.Show(offers[0]);
        }
        else
        {
            GUIController.I.Push(GUIType.OfferList, false);
        }
    }
}
