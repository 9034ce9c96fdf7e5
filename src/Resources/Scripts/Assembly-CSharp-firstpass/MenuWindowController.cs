/*
 * Drives the main menu's button grid: it fills localized labels, destroys admin-tagged objects for
 * non-admins, lays out the grid, and sends each button click to a GUI screen, a platform dialog or
 * the main base. OnEnable starts the attention animations for the bonus, FAQ and games buttons and
 * subscribes to the support-message stream. That subscription lives in _subscriptions until
 * OnDisable disposes it, so each enable is paired with one disposal. The base button first asks
 * DetectBuildAction which build screen, if any, applies.
 */
using Assets.Scripts.GUI;
public class MenuWindowController : UnityEngine.MonoBehaviour {
    private enum BaseAction {
        None, BuildBase, BuildChoise, BuildingBase
    }
    
    public UILabel BannerLabel;
    
    public UnityEngine.Transform Achiv2Button;
    public UnityEngine.Transform LeaderboardButton;
    public UnityEngine.Transform SettingsButton;
    public NewsInProfile ButtonLaunchBonus;
    public NewsInProfile ButtonFAQ;
    public NewsInProfile ButtonSettings;
    public UILabel LearnButtonLabel;
    public UIPanel GridPanel;
    public UIGrid Grid;
    public UnityEngine.BoxCollider GridBoxCollider;
    public NewsInProfile AdManButton;
    public UIDraggablePanel GridDraggablePanel;
    public UIDragPanelContents[] ButtonDragPanelContents;
    public UISprite AdManAlert;

    /// <summary>
    /// Created fresh in each OnEnable and disposed and nulled in OnDisable, so the support-news
    /// subscription exists only while the menu is enabled.
    /// </summary>
    private Yarx.CompositeDisposable _subscriptions;
    
    private void Awake() { LearnButtonLabel.text = ModelGame.I.ServerData.GetPhrase("MainMenuLearnButton"); }
    
    private void Start() {
        BannerLabel.text = ModelGame.I.ServerData.GetPhrase("LabelMenu");
        OnAdManVisible(true);
        if (!ModelGame.I.AuthServer.IsAdmin) {
            // Every object tagged AdminControl in the scene is destroyed for non-admins, not only
            // those under this menu.
            foreach (var obj in UnityEngine.GameObject.FindGameObjectsWithTag("AdminControl")) Destroy(obj);
        }
    }
    
    private void OnEnable() {
        ButtonLaunchBonus.StartAnim(ModelGame.I.NewsInBonus.CurrentValue);
        ButtonFAQ.StartAnim(ModelGame.I.NewsInFAQ.CurrentValue);
        _subscriptions = new Yarx.CompositeDisposable {
            ModelGame.I.SupportHasNewMessages.Subscribe(OnSupportHasNewMessages)
        };
        AdManButton.StartAnim(ModelGame.I.OurGamesNotificationAvailable());
    }

    private void OnAdManVisible(bool visible) {
        // Five columns when the games button is visible, four otherwise; Start always passes true.
        Grid.maxPerLine = visible ? 5 : 4;
        var oldRange = GridPanel.clipRange;
        var width = Grid.cellWidth * Grid.maxPerLine;
        // realWidth is the screen width in UI units, scaled by the UI root's active height.
        // Example: active height 640 on a 1280x720 screen gives 640 / 720 * 1280 ≈ 1137.8.
        var realWidth = (float)UIRoot.activeHeight / (float)UnityEngine.Screen.height * UnityEngine.Screen.width;
        // With cellWidth 200 and five columns, width 1000 fits in 1137.8, so dragging is turned
        // off and the clip is shrunk to 1000. With cellWidth 250, width 1250 exceeds it, so
        // dragging stays on and the clip is held to the visible 1137.8.
        var notScrollable = width <= realWidth;
        GridBoxCollider.enabled = !notScrollable;
        foreach (var contents in ButtonDragPanelContents) contents.enabled = !notScrollable;
        // A zero y scale on the drag delta keeps dragging horizontal.
        GridDraggablePanel.scale = new UnityEngine.Vector3(1f, 0f, 1f);
        GridPanel.clipRange = notScrollable ? new UnityEngine.Vector4(oldRange.x, oldRange.y, width, oldRange.w)
                : new UnityEngine.Vector4(oldRange.x, oldRange.y, realWidth, oldRange.w);
        AdManAlert.enabled = ModelGame.I.AdManManager.HasNews;
        Grid.Reposition();
        // Bounds are restricted at end of frame, after Reposition has moved the buttons, so the
        // panel is clamped to the new layout.
        Utils.StartEndOfFrameDelayedCoroutine(this, ()=> GridDraggablePanel.RestrictWithinBounds(true));
    }
    
    private void OnDisable() {
        Utils.DisposeAndSetNull(ref _subscriptions);
    }
    
    private void OnAdManClick() {
        Utils.LogForce("OnOurGamesClick");
        ModelGame.showOurGames = false;
        AdManButton.StartAnim(false);
        ModelGame.I.AdManManager.ShowMenu();
    }

    private void OnSupportHasNewMessages(bool hasNews) {
        ButtonSettings.StartAnim(hasNews);
        // Only when there are no new messages does it ask the platform layer to check again.
        if (!hasNews) Assets.Plugins.Common.UnityApi.CheckObdeLorSupportTickets();
    }
    
    /// <summary>
    /// In the Location GUI a pending base build takes precedence over the building-base state; any
    /// other GUI yields None.
    /// </summary>
    private BaseAction DetectBuildAction() {
        if (GUIController.I.CurrentGUI == GUIType.Location) {
            if (BuildBaseController.CheckState(ModelGame.I.GetMainBase(false))) return BaseAction.BuildBase;
            if (BuildingBaseController.CheckState()) return BaseAction.BuildingBase;
        }
        return BaseAction.None;
    }

    private void SettingsButtonOnClick() {
        GUIController.I.Switch(GUIType.OptionsMenu);
    }

    private void GoToShop() {
        ShopController.Show(false);
    }

    private void ButtonLaunchBonusClick() {
        GUIController.I.Switch(GUIType.LaunchBonus);
    }
    
    private void BaseButtonOnClick() {
        switch (DetectBuildAction()) {
            case BaseAction.BuildBase:
                GUIController.I.Push(GUIType.BuildBase);
                break;
            case BaseAction.BuildingBase:
                GUIController.I.Push(GUIType.BuildingBase);
                break;
            default:
                // Outside the build cases the button moves to the main base, and does nothing when
                // there is none.
                var mainBase = ModelGame.I.GetMainBase(false);
                if (mainBase != null) ModelGame.I.GoTo(mainBase);
                break;
        }
    }

    private void OnAdminClick(UnityEngine.GameObject gameObj) {
        GUIController.I.Push(GUIType.DebugAdmin);
    }
    
    private void OnStoryClick(UnityEngine.GameObject sender) {
        StoryWindow.Show();
    }
    
    private void OnClanButtonClick(UnityEngine.GameObject sender) {
        WindowPVP.Show(WindowPVP.Tab.LocalRaiting);
    }

    private void FAQButtonOnClick() {
        // Publishing false to NewsInFAQ keeps the FAQ button still on the next OnEnable, which
        // reads its CurrentValue.
        ModelGame.I.NewsInFAQ.OnNext(false);
        ButtonFAQ.StartAnim(false);
        GUIController.I.Push(GUIType.FAQ);
    }

    private void OnLearnButtonClick(UnityEngine.GameObject sender) {
        UnityEngine.Application.OpenURL(ModelGame.I.ServerData.Settings.TextbookLink);
    }

    private void Achiv2ButtonOnClick() {
        Assets.Plugins.Common.UnityApi.ShowAchievements();
    }

    private void LeaderboardButtonOnClick() {
        Assets.Plugins.Common.UnityApi.ShowLeaderboard();
    }
}
