/*
 * Drives a location panel that shows one of three states: an attack alert, an incoming radio call,
 * or the list of active goals. Update calls RefreshRadio every frame, and Invalidate recomputes
 * _assaultMode from the main base's location before calling it. RefreshRadio reads the state flags
 * and calls InitAssault, InitIncome, InitGoal or Hide. Each Init method calls Init to stretch the
 * backgrounds and turn both blocks off, then sets the flags so later frames do not rebuild the
 * same state. A click either sends the player to the attacked location or opens the radio dialog
 * and switches to goals.
 */
using System;
using System.Collections.Generic;
using Evolution;
using Evolution.GameModel;
using Evolution.Protocols.Game;
using Evolution.Protocols.Locations;
using UnityEngine;
using Yarx;
using ServerData;
using static Assets.Plugins.GameModel.Constants;

public class GoalIncomeCallPanelController : MonoBehaviour {
    public UISprite GoalBack;
    public UISprite PhoneBack;
    public GameObject GoalBlock;
    public UILabel GoalText;
    public MovieClipBehaviour Phone;
    public GameObject IncomeCallBlock;
    public GameObject Tap;
    public PhraseLabel IncomeLabel;
    public Collider DialogBoxCollider;
    private CompositeDisposable _subscriptions;
    /// <summary>
    /// True while the incoming-call state is built. RefreshRadio uses it to avoid rebuilding that
    /// state each frame, and to switch to goals once the radio dialog is gone.
    /// </summary>
    private bool _isIncomeInit;
    /// <summary>
    /// True while the goal list is built; clearing it makes the next RefreshRadio rebuild the
    /// goals.
    /// </summary>
    private bool _isGoalInit;
    /// <summary>
    /// Whether the assault view is currently built, set by InitAssault and cleared by the other
    /// Init methods and Hide.
    /// </summary>
    private bool _isAssaultMode;
    /// <summary>
    /// Whether an attack is in progress, as last computed by Invalidate; RefreshRadio checks it
    /// before any other state.
    /// </summary>
    private bool _assaultMode;
    public Transform UpDownButton;
    public BoxCollider UpDownButtonCollider;
    /// <summary>
    /// Set by Hide and cleared by Init, so RefreshRadio calls Hide once instead of every frame.
    /// </summary>
    private bool _isHided;
    /// <summary>
    /// Static, so the expanded or collapsed choice is shared by every instance and survives
    /// disabling and re-enabling; it starts expanded.
    /// </summary>
    private static bool _isGoalShown = true;

    #region [  MONOBEHAVIOURS  ]
    #region Events
    /// <summary>
    /// Clearing _isGoalInit makes the next RefreshRadio rebuild the list if goals remain. A
    /// completed goal also forces the panel open so the change is seen.
    /// </summary>
    private void OnGoalsChange(GoalsChange msg) {
        _isGoalInit = false;
        if (msg.Type == GoalsChange.TypeE.Completed) {
            _isGoalShown = true;
            UpdateGoalsPanel();
        }
    }

    /// <summary>
    /// Only attack start and stop can change _assaultMode, so other assault events are ignored.
    /// </summary>
    private void OnLocationAssault(LocationAssaultEvent msg) {
        if (msg.EventType == LocationAssaultEvent.EventTypeE.AttackStarted
            || msg.EventType == LocationAssaultEvent.EventTypeE.AttackStopped) {
            Invalidate();
        }
    }
    #endregion

    private void ShowHideGoalsButtonClick() {
        _isGoalShown = !_isGoalShown;
        UpdateGoalsPanel();
    }

    /// <summary>
    /// Expanded: the arrow turns 180 degrees and the background spans the screen width, with height
    /// 42 + scaled text height + 10 (text printed 60 high at scale 0.5 gives 42 + 30 + 10 = 82).
    /// Collapsed: a fixed 300 by 42 tab and a 260 by 40 hit area.
    /// </summary>
    private void UpdateGoalsPanel() {
        // goals
        if (_isGoalShown) {
            UpDownButton.localRotation = Quaternion.Euler(0, 0, 180);
            GoalBack.transform.localScale = new Vector3(0, 0, 0);
            const float paddingUpDown = 42f;
            // The printed size is in font units, so it is multiplied by the label's vertical scale
            // to get local height.
            float goalTextHeight = GoalText.font.CalculatePrintedSize(GoalText.processedText, true, UIFont.SymbolStyle.Colored).y;
            goalTextHeight *= GoalText.transform.localScale.y;
            float height = (paddingUpDown + goalTextHeight + 10);
            GoalBack.transform.localScale = new Vector3(UICamera.ScreenWidth2D, height, GoalBack.transform.localScale.z);
            // The centre moves down by half the panel height, so the 2048-wide hit area covers the
            // whole panel hanging below the button.
            UpDownButtonCollider.center = new Vector3(-90, -height / 2 + UpDownButtonCollider.transform.localPosition.y, -0.75f);
            UpDownButtonCollider.size = new Vector3(2048, height, 0);
            GoalText.enabled = true;

        }
        else {
            UpDownButton.localRotation = Quaternion.Euler(0, 0, 0);
            GoalBack.transform.localScale = new Vector3(0, 0, 0);
            GoalBack.transform.localScale = new Vector3(300, 42, GoalBack.transform.localScale.z);
            GoalText.enabled = false;
            UpDownButtonCollider.center = new Vector3(-90, 0, -0.75f);
            UpDownButtonCollider.size = new Vector3(260, 40, 0);
        }
    }

    #region Enabled/Disabled
    /// <summary>
    /// Without a game model it returns before subscribing. Invalidate runs first so the panel shows
    /// the right state before any event arrives.
    /// </summary>
    private void OnEnable() {
        if (ModelGame.I == null)
            return;
        Invalidate();

        _subscriptions = new CompositeDisposable();
        _subscriptions.Add(CommandsStreams.Main.Subscribe<GoalsChange>(OnGoalsChange));
        _subscriptions.Add(CommandsStreams.Main.Subscribe<LocationAssaultEvent>(OnLocationAssault));
    }

    /// <summary>
    /// Hide clears all state flags, so the next enable rebuilds from scratch.
    /// </summary>
    private void OnDisable() {
        Utils.DisposeAndSetNull(ref _subscriptions);
        Hide();
    }
    #endregion
    #endregion

    #region [  INITIALIZE/SHOW/HIDE  ]
    /// <summary>
    /// Builds the path from the name twice, e.g. "phone" gives "_Z/_swf/phone/phone.swf". Awake is
    /// called by hand so the clip loads the new uri, and the shader changer refreshes after that.
    /// </summary>
    private void SetSwf(string name) {
        Phone.setUri(string.Format("_Z/_swf/{0}/{0}.swf", name));
        Phone.symbolName = "main";
        Phone.Awake();
        UniswfChangeShader changer = Phone.GetComponent<UniswfChangeShader>();
        changer.Refresh();
    }

    private void InitAssault() {
        // RefreshRadio calls this every frame during an attack, so it returns early once the
        // assault view is built.
        if (_isAssaultMode)
            return;

        Init();
        DialogBoxCollider.enabled = true;
        Phone.gameObject.SetActive(true);
        _isIncomeInit = false;
        _isGoalInit = false;
        _isAssaultMode = true;
        // Puts the tap hint 150 units left of the right screen edge.
        Tap.transform.localPosition = new Vector3(UICamera.HalfScreenWidth2D - 150, Tap.transform.localPosition.y, Tap.transform.localPosition.z);
        GoalBlock.SetActive(false);
        IncomeCallBlock.SetActive(true);
        IncomeLabel.SetNamedColor(ColorsNames.ButtonRedText);
        IncomeLabel.SetPhrase("LocationAssaultIncome");
        SetSwf("siren_01");
    }

    /// <summary>
    /// Has no guard of its own; RefreshRadio only calls it while _isIncomeInit is false.
    /// </summary>
    private void InitIncome() {
        Init();
        DialogBoxCollider.enabled = true;
        Phone.gameObject.SetActive(true);
        _isIncomeInit = true;
        _isGoalInit = false;
        _isAssaultMode = false;
        Tap.transform.localPosition = new Vector3(UICamera.HalfScreenWidth2D - 150, Tap.transform.localPosition.y, Tap.transform.localPosition.z);
        GoalBlock.SetActive(false);
        IncomeCallBlock.SetActive(true);
        IncomeLabel.SetNamedColor(ColorsNames.Bisque1);
        IncomeLabel.SetPhrase("IncomeCall");
        SetSwf("phone");
    }

    /// <summary>
    /// Joins active goals into one label as "- text" lines without a trailing newline, then sizes
    /// the background to the text and applies the expanded or collapsed layout. With no active
    /// goals it hides the panel and leaves _isGoalInit false, so a later goal triggers a rebuild.
    /// </summary>
    private void InitGoal() {
        Init();
        _isIncomeInit = false;
        _isGoalInit = true;
        _isAssaultMode = false;
        Phone.gameObject.SetActive(false);
        IncomeCallBlock.SetActive(false);

        List<Goal> goalsList = GoalsController.I.GetActiveGoals();
        if (goalsList.Count > 0) {
            GoalText.text = string.Empty;
            // b.Order - a.Order sorts by descending Order, so a goal with Order 3 is listed before
            // one with Order 1.
            goalsList.Sort((a, b) => b.Order - a.Order);
            for (int i = 0; i < goalsList.Count; i++) {
                GoalText.text += "- " + goalsList[i].Text + (i + 1 != goalsList.Count ? "\n" : string.Empty);
            }

            DialogBoxCollider.enabled = false;
            const float paddingUpDown = 42f;
            float goalTextHeight = GoalText.font.CalculatePrintedSize(GoalText.processedText, true, UIFont.SymbolStyle.Colored).y;
            goalTextHeight *= GoalText.transform.localScale.y;
            // Same height formula as UpdateGoalsPanel, which then sets the final width for the
            // chosen layout.
            float height = (paddingUpDown + goalTextHeight + 10);
            GoalBack.transform.localScale = new Vector3(GoalBack.transform.localScale.x, height, GoalBack.transform.localScale.z);
            GoalBlock.SetActive(true);
            UpdateGoalsPanel();
        }
        else {
            GoalBlock.SetActive(false);
            Hide();
            _isGoalInit = false;
        }
    }

    /// <summary>
    /// Stretches both backgrounds to the screen width and keeps their heights. Clearing _isHided
    /// lets RefreshRadio hide the panel again later.
    /// </summary>
    private void Init() {
        GoalBack.transform.localScale = new Vector3(UICamera.ScreenWidth2D, GoalBack.transform.localScale.y, GoalBack.transform.localScale.z);
        PhoneBack.transform.localScale = new Vector3(UICamera.ScreenWidth2D, PhoneBack.transform.localScale.y, PhoneBack.transform.localScale.z);
        GoalBlock.SetActive(false);
        IncomeCallBlock.SetActive(false);
        _isHided = false;
    }

    /// <summary>
    /// Resets all three state flags so RefreshRadio can rebuild any state afterwards. The null
    /// checks let it run from OnDisable when the referenced objects may already be destroyed.
    /// </summary>
    private void Hide() {
        _isIncomeInit = false;
        _isGoalInit = false;
        _isAssaultMode = false;
        _isHided = true;
        if (Phone != null && Phone.gameObject != null) {
            Phone.gameObject.SetActive(false);
        }
        if (IncomeCallBlock != null) {
            IncomeCallBlock.SetActive(false);
        }
        if (GoalBlock != null) {
            GoalBlock.SetActive(false);
        }
    }
    #endregion

    #region [  EVENT HANDLERS  ]
    /// <summary>
    /// In assault mode it opens the globe at the base's location if the player is elsewhere, or
    /// goes there if already present, tagging both with "ASSAULT_UNIT". Otherwise it opens the
    /// radio dialog, plays the radio sound, and switches the panel to goals.
    /// </summary>
    private void ClickHandler() {
        if (_isAssaultMode) {
            ModelBuildingBase modelBase = GetBase();
            if (modelBase != null) {
				var assault = modelBase.Location.Assault;
                if (ModelGame.I.CurrentLocation != modelBase.Location) {
					GlobeUIController.Show(modelBase.Location, "ASSAULT_UNIT");
                }
                else {
					ModelGame.I.GoTo(modelBase.Location, "ASSAULT_UNIT");
                }
            }
        }
        else {
            ModelGame.I.Dialogs.ShowRadioDialog();
            SoundController.I.PlayGUISound("radio", true);
            InitGoal();
        }
    }
    #endregion

    #region [  INTERNALS  ]
    /// <summary>
    /// Works only while no dialog is visible; while a dialog is open it hides the panel once.
    /// Checks run in priority order: assault, new radio call, a radio call that has ended (back to
    /// goals), goals not built yet, then nothing left to show. For example, a radio dialog
    /// appearing over goals calls InitIncome once, and after the dialog ends the next frame calls
    /// InitGoal.
    /// </summary>
    private void RefreshRadio() {
        if (GUIController.I != null && !GUIController.I.IsDialogVisible) {
            if (_assaultMode) {
                InitAssault();
            }
            else if (ModelGame.I.Dialogs.HasRadioDialog() && !_isIncomeInit) {
                InitIncome();
            }
            else if (!ModelGame.I.Dialogs.HasRadioDialog() && _isIncomeInit) {
                InitGoal();
            }
            else if (!_isGoalInit && !_isIncomeInit && GoalsController.I.GetActiveGoals().Count > 0) {
                InitGoal();
            }
            else if (GoalsController.I.GetActiveGoals().Count == 0 && !_isHided && !_isIncomeInit && !_isGoalInit) {
                Hide();
            }
        }
        else if (!_isHided) {
            Hide();
        }
    }

    private void Invalidate() {
        ModelBuildingBase b = GetBase();
        // Assault mode needs a main base whose location has an Assault object with AttackInProcess
        // set.
        _assaultMode = b != null && b.Location.Assault != null && b.Location.Assault.AttackInProcess;
        RefreshRadio();
    }

    private void Update() {
        RefreshRadio();
    }

    internal ModelBuildingBase GetBase() {
        return ModelGame.I.GetMainBase(true);
    }

    #endregion
}
