/*
 * Drives a dialog that lets the player choose between the cloud save and the device save. While
 * enabled it listens for GUIFinishSwitch, and when the current GUI is iCloudWindow, Init fills
 * both rows from ModelGame. With no device save, loading from the cloud happens at once; otherwise
 * a popup asks the player to type DELETE, and ContinueButtonOnClick loads the cloud save only if
 * _loadFromiCloud was set by the cloud button. The device button cancels the cloud load and closes
 * the window.
 */
using System;
using Assets.Plugins.GameModel;
using Yarx;
using UnityEngine;

public class iCloudWindowController : MonoBehaviour
{
    public UILabel iCloudCommandorNameLabel;
    public UILabel DeviceCommandorNameLabel;
    public UILabel iCloudLevelSaveDateLabel;
    public UILabel DeviceLevelSaveDateLabel;
    public PhraseLabel DeviceButtonLabel;
    public GameObject PopupPanel;
    public UIInput Input;
    public UILabel ConfirmLabel;
    public Transform GDriveIco;
    public Transform iCloudIco;
    public UISprite TopBack;

    private CompositeDisposable _subscriptions;

    private void OnEnable()
    {
        // The null check keeps repeated enables from subscribing twice; OnDisable disposes and
        // nulls the field, so the next enable subscribes afresh.
        if(_subscriptions == null)
        {
            _subscriptions = new CompositeDisposable();
            _subscriptions.Add(CommandsStreams.Main.Subscribe<GUIFinishSwitch>(OnGUIFinishSwitch));
        }
    }

    private void OnDisable()
    {
        Utils.DisposeAndSetNull(ref _subscriptions);
    }

    private void OnGUIFinishSwitch(GUIFinishSwitch msg)
    {
        if (GUIController.I.CurrentGUI == GUIType.iCloudWindow)
            Init();
    }

    public void Init()
    {
        PopupPanel.SetActive(false);
        Input.text = string.Empty;
        GDriveIco.gameObject.SetActive(true);

        var gameData = ModelGame.I.CloudData;
        iCloudCommandorNameLabel.text = gameData.Name;
        iCloudLevelSaveDateLabel.text = Utils.F(ModelGame.I.ServerData.GetPhrase("LevelSaveDateLabel"), gameData.Level,
                gameData.CreateDate.ToShortDateString() + " " + gameData.CreateDate.ToShortTimeString());

        if (ModelGame.I.DataManager.IsExistsSaveGame())
        {
            DeviceButtonLabel.SetPhrase("iCloudSyncContinueDeviceGame");
            DeviceCommandorNameLabel.text = ModelGame.I.Player.Name;
            // The device row shows the current level with today's date rather than a stored save
            // time.
            DeviceLevelSaveDateLabel.text = Utils.F(ModelGame.I.ServerData.GetPhrase("LevelSaveDateLabel"),
                                                              ModelGame.I.Player.Level.CurrentValue, DateTime.Now.ToShortDateString());
        }
        else
        {
            DeviceButtonLabel.SetPhrase("iCloudSyncNewDeviceGame");
            DeviceCommandorNameLabel.text = string.Empty;
            DeviceLevelSaveDateLabel.text = string.Empty;
        }
        // Stretches the top background horizontally to the 2D screen width.
        var scale = TopBack.transform.localScale;
        scale.x = UICamera.ScreenWidth2D;
        TopBack.transform.localScale = scale;
    }
    public void iCloudLoadButtonClick()
    {
        if (!ModelGame.I.DataManager.IsExistsSaveGame())
        {
            ModelGame.I.LoadGameFromICloud();
            PopupPanel.SetActive(false);
            GUIController.I.Back();

        }
        else
        {
            ConfirmLabel.text = ModelGame.I.ServerData.GetPhrase("ConfirmFromiCloudToDevice");
            // Remembers the choice for ContinueButtonOnClick; the cloud load waits for the typed
            // confirmation.
            _loadFromiCloud = true;

            PopupPanel.SetActive(true);

        }
    }

    public void DeviceLoadButtonClick()
    {
        ModelGame.I.CancelLoadGameFromICloud();

        ConfirmLabel.text = ModelGame.I.ServerData.GetPhrase("ConfirmFromDeviceToiCloud");
        // Cleared, so a later Continue will not load from the cloud.
        _loadFromiCloud = false;
        PopupPanel.SetActive(false);
        GUIController.I.Back();
    }

    private bool _loadFromiCloud;

    public void ContinueButtonOnClick()
    {
        // Upper-casing makes the check case-insensitive, so "delete" also passes; any other text
        // shows an error and leaves the popup open.
        var confirm = Input.text.ToUpper();
        if (confirm == "DELETE")
        {
            if(_loadFromiCloud)
                ModelGame.I.LoadGameFromICloud();

            PopupPanel.SetActive(false);
            GUIController.I.Back();
            return;
        }

        GUIController.I.ShowMessageBox("InvalidDeleteConfirm");
    }

    public void CancelButtonOnClick()
    {
        PopupPanel.SetActive(false);
    }
}
