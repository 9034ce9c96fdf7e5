using System;
using UnityEngine;
using Evolution.Protocols.BattleOut;
using Evolution.Protocols.Game;
using ServerData;
using Assets.Plugins.Evolution.Protocols.Battle;
using Evolution.Protocols.Battle;
using Yarx;

/// <summary>
///     Данный класс отвечает за эфект замедления времени, при нажитии на кнопку активации сниперского режима.
/// </summary>
public class BattleSlomoPostEffectController : MonoBehaviour
{
    #region Private Fields

    /// <summary>
    ///     The subscriptions.
    /// </summary>
    private CompositeDisposable _subscriptions;

    #endregion

    #region Public Fields

    /// <summary>
    ///     The gameObject left.
    /// </summary>
    public UISprite Left; //ссылка на левый спрайт

    /// <summary>
    ///     The gameObject right.
    /// </summary>
    public UISprite Right; //ссылка на правый спрайт

    #endregion

    #region Public Properties

    /// <summary>
    ///     Gets the i.
    /// </summary>
    public static BattleSlomoPostEffectController I { get; private set; }

    #endregion

    #region Methods

    /// <summary>
    ///     The start.
    /// </summary>
    private void Start()
    {
        _subscriptions = new CompositeDisposable();
        _subscriptions.Add(CommandsStreams.Main.Subscribe<CameraStateChanged>(OnCameraStateChanged));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<ContentLoaded>(OnContentLoaded));

        _subscriptions.Add(CommandsStreams.Main.Subscribe<DialogFinished>(OnDialogFinished));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<PauseCommand>(OnPauseCommand));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<BeginSniperShotMode>(OnBeginSniperShotMode));

        I = this;

        var scale = Left.transform.localScale;
        scale.x = UICamera.HalfScreenWidth2D;
        scale.y = UICamera.ScreenHeight2D;

        Left.transform.localScale = scale;
        scale.x = -scale.x;
        Right.transform.localScale = scale;
    }

    /// <summary>
    ///     Called when [begin sniper shot mode].
    /// </summary>
    /// <param name="obj">The obj.</param>
    private void OnBeginSniperShotMode(BeginSniperShotMode obj)
    {
        if (obj.Type == BeginSniperShotMode.TypeE.Success)
        {
            var fsm = GetComponent<PlayMakerFSM>();
            fsm.Fsm.Event("GoFinishSlomo");
        }
    }

    /// <summary>
    ///     The on destroy.
    /// </summary>
    private void OnDestroy()
    {
        _subscriptions.Dispose();
        I = null;
    }

    /// <summary>
    ///     Called when [pause command].
    /// </summary>
    /// <param name="obj">The obj.</param>
    private void OnPauseCommand(PauseCommand obj)
    {
        var fsm = GetComponent<PlayMakerFSM>();
        fsm.Fsm.GetFsmBool("IsPaused").Value = obj.PauseOn;
    }

    /// <summary>
    ///     Когда закончился диалог с условием адреналина, начинает сламофект.
    /// </summary>
    /// <param name="msg">
    ///     The msg.
    /// </param>
    private void OnDialogFinished(DialogFinished msg)
    {
        if ((msg != null) && (msg.Dialog != null) && (msg.Dialog.Condition is ServerData.Dialog.Adrenaline))
        {
            var fsm = GetComponent<PlayMakerFSM>();
            fsm.Fsm.Event("GoStartSlomo");
        }
    }

    /// <summary>
    ///     Called when [content loaded].
    /// </summary>
    /// <param name="obj">The obj.</param>
    private void OnContentLoaded(ContentLoaded obj)
    {
        if (ModelGame.I.BattleData.PlayerUnit.Model.SecondWeaponParams == null)
        {
            _subscriptions.Dispose();
            gameObject.SetActive(false);
        }
    }

    /// <summary>
    ///     Called when [camera state changed].
    /// </summary>
    /// <param name="obj">The obj.</param>
    private void OnCameraStateChanged(CameraStateChanged obj)
    {
        var fsm = GetComponent<PlayMakerFSM>();
        switch (obj.State)
        {
            case CameraStateChanged.CameraState.Default:
                fsm.Fsm.Event("GoFinishSlomo");
                break;
            case CameraStateChanged.CameraState.BotOnNearDistance:
                var cound = false;
                if ((obj.Unit != null) && (obj.Unit.Model.IsAdrenalineAvailable))
                {
                    cound = obj.State == CameraStateChanged.CameraState.BotOnNearDistance;
                }

                if (!cound)
                {
                    break;
                }

                var use = true;
                if ((obj.AdrenalineDialogShowed != null) && obj.AdrenalineDialogShowed is bool)
                {
                    //если события начала адреналинового эфекта происходит
                    //одновременно с показом диалога, то скипает замедление
                    var dialogCondition = DialogsController.FindFirstDialogWithCondition<ServerData.Dialog.Adrenaline>();
                    if (dialogCondition != null)
                    {
                        var controller = Utils.FindObject<DialogsController>();
                        if (controller != null)
                        {
                            var op = (bool)obj.AdrenalineDialogShowed;
                            if (op)
                            {
                                use = false;
                            }
                        }
                    }
                }

                if (use)
                {
                    fsm.Fsm.Event("GoStartSlomo");
                }
                break;
        }
    }

    /// <summary>
    ///     The update.
    /// </summary>
    private void Update()
    {
        var p1 = new Vector3(UICamera.HalfScreenWidth2D, UICamera.ScreenHeight2D, 0) * 1.4f;
        var p2 = p1 * 3;
        if (Left.gameObject.activeSelf)
        {
            var v = Vector3.Lerp(p2, p1, 1 - Time.timeScale);
            Left.transform.localScale = v;
        }

        if (Right.gameObject.activeSelf)
        {
            var v = Vector3.Lerp(p2, p1, 1 - Time.timeScale);
            v.x = v.x * -1;
            Right.transform.localScale = v;
        }
    }

    #endregion
}
