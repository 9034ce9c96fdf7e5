using Assets.Plugins.Evolution.Protocols.Battle;
using Evolution.Protocols.BattleOut;
using Yarx;
using UnityEngine;

public class PauseController: MonoBehaviour
{
    #region Literal Members

    private const string LiteralButtonResumeName = "ButtonResume";

    #endregion

    private CompositeDisposable _subscriptions;

    public GameObject ScreenRoot;

    public GameObject ButtonRoot;

    public float TransitionDuration = 0.7f;

    private Vector3 _hidePos;
    private Vector3 _showPos;
    private float _startTime;
    private Vector3 _startPos;
    private Vector3 _finishPos;
    private PauseButton _pauseButton;

    

    void OnEnable() {
        _subscriptions = new CompositeDisposable {
            CommandsStreams.Main.Subscribe<PauseCommand>(OnPauseCommand),
            CommandsStreams.Main.Subscribe<Evolution.Protocols.Battle.StartBattle>(OnStartBattle),
            CommandsStreams.Main.Subscribe<Evolution.Protocols.Battle.FinishBattle>(OnFinishBattle)};
    }


    void OnDisable()
    {
        _subscriptions.Dispose();
    }

    public bool IsPause
    {
        get; private set;
    }

    void Start() {
        I = this;
        _showPos = ButtonRoot.transform.localPosition;

        _hidePos = new Vector3(44, 44, ButtonRoot.transform.localPosition.z);

        ButtonRoot.transform.localPosition = _hidePos;
        _finishPos = _hidePos;
        _startPos = _showPos;
        // float.MinValue makes the first delta huge, so no slide plays before a battle starts, and
        // the button rests at the hidden position and becomes enabled.
        _startTime = float.MinValue;


        _pauseButton = ButtonRoot.GetComponentInChildren<PauseButton>();

       GUIController.I.HideRoot(ScreenRoot);

    }

    void OnDestroy()
    {
        I = null;
    }

    public static PauseController I { get; private set; }

    void Update()
    {
        // realtimeSinceStartup is unaffected by Time.timeScale, so the slide keeps moving when
        // game time is scaled down.
        var delta = Time.realtimeSinceStartup - _startTime;
        if (delta <= TransitionDuration)
        {
            // With the default 0.7 s, 0.35 s after a battle starts progress is 0.5, and the button
            // is halfway between hidden and shown.
            var progress = delta/TransitionDuration;
            ButtonRoot.transform.localPosition = Vector3.Lerp(_startPos, _finishPos, progress);
            if (_pauseButton.enabled)
            {
                _pauseButton.enabled = false;
            }
        }
        else
        {
            ButtonRoot.transform.localPosition = _finishPos;
            if (!_pauseButton.enabled)
            {
                _pauseButton.enabled = true;
            }
        }
    }

    private void OnPauseCommand(PauseCommand obj) {
        // During a tutorial pause commands are ignored entirely, so IsPause and the screen stay as
        // they were.
        if (!TutorialsController.I.IsTutorNow)
        {
            IsPause = obj.PauseOn;
            if (obj.PauseOn)
            {
                GUIController.I.ShowRoot(ScreenRoot);
            }
                
            else
            {
                GUIController.I.HideRoot(ScreenRoot);
            }

        }
    }


    void ClickHandler(GameObject button) {
        if (button.name == LiteralButtonResumeName)
        {
            CommandsStreams.Main.OnNext(new PauseClicked(true));
        }
        
    }

    void OnStartBattle(Evolution.Protocols.Battle.StartBattle obj) {
        _startPos = _hidePos;
        _finishPos = _showPos;
        _startTime = Time.realtimeSinceStartup;
        _pauseButton.enabled = false;
    }

    void OnFinishBattle(Evolution.Protocols.Battle.FinishBattle obj) {
        _startPos = _showPos;
        _finishPos = _hidePos;
        _startTime = Time.realtimeSinceStartup;
        _pauseButton.enabled = false;
    }

}
