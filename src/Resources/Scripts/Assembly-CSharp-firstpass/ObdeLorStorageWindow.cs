/*
 * Drives a window of social-network link buttons for cloud saves held in an ObdeLorStorage
 * instance. Start maps the Buttons list to networks and shows each link status. OnEnable refreshes
 * those statuses, registers callbacks that show or hide LoadButton, and asks for the Google Plus
 * status asynchronously. A click on a network unlinks it if linked and links it otherwise, behind
 * a wait screen that the link, unlink and error callbacks hide. OnLoad fetches save data and
 * publishes it on the main command stream, or shows a message box when none can be read.
 */
using System.Collections.Generic;

public class ObdeLorStorageWindow : UnityEngine.MonoBehaviour {
    /// <summary>
    /// Seconds before OnLinkSocialTimeout gives up on a pending Google Plus link.
    /// </summary>
    public const float LinkTimeout = 20;

    public UIGrid Grid;
    public List<UnityEngine.GameObject> Buttons;
    public UnityEngine.GameObject LoadButton;
    /// <summary>
    /// Filled once in Start; buttons detached from the grid stay in this map, so their status is
    /// still set.
    /// </summary>
    private Dictionary<Assets.Plugins.Common.ObdeLorStorage.SocialNetworks, UnityEngine.GameObject> _buttons
        = new Dictionary<Assets.Plugins.Common.ObdeLorStorage.SocialNetworks, UnityEngine.GameObject>();

    private Assets.Plugins.Common.ObdeLorStorage _storage = new Assets.Plugins.Common.ObdeLorStorage();

    private System.Collections.IEnumerator _timer;

    private void Start() {
        // Buttons needs at least four entries, in the order Facebook, Google Plus, VKontakte,
        // Odnoklassniki.
        _buttons.Add(Assets.Plugins.Common.ObdeLorStorage.SocialNetworks.Facebook, Buttons[0]);
        _buttons.Add(Assets.Plugins.Common.ObdeLorStorage.SocialNetworks.GooglePlus, Buttons[1]);
        _buttons.Add(Assets.Plugins.Common.ObdeLorStorage.SocialNetworks.VKontakte, Buttons[2]);
        _buttons.Add(Assets.Plugins.Common.ObdeLorStorage.SocialNetworks.Odnoklassniki, Buttons[3]);
        // For any language other than ru, the VKontakte and Odnoklassniki buttons are detached
        // from the grid before it is repositioned.
        if (Assets.Plugins.Common.UnityApi.Language != "ru") {
            _buttons[Assets.Plugins.Common.ObdeLorStorage.SocialNetworks.VKontakte].transform.parent = null;
            _buttons[Assets.Plugins.Common.ObdeLorStorage.SocialNetworks.Odnoklassniki].transform.parent = null;
        }
        Grid.repositionNow = true;
        foreach (var item in _buttons) {
            var itemController = item.Value.GetComponent<ObdeLorStorageItem>();
            bool status = _storage.CheckLink(item.Key);
            itemController.SetStatus(status);
        }
    }

    private void OnEnable() {
        // On the first enable OnEnable runs before Start, so _buttons is still empty here and only
        // the Start loop sets statuses.
        foreach (var item in _buttons) {
            var itemController = item.Value.GetComponent<ObdeLorStorageItem>();
            bool status = _storage.CheckLink(item.Key);
            itemController.SetStatus(status);
        }
        _storage.Init(OnValid, OnInvalid);
        _storage.CheckLinkGooglePlus(OnGooglePlusResult);
    }

    private void OnGooglePlusResult(bool isLink) {
        var item = _buttons[Assets.Plugins.Common.ObdeLorStorage.SocialNetworks.GooglePlus];
        var itemController = item.GetComponent<ObdeLorStorageItem>();
        itemController.SetStatus(isLink);
    }

    private void OnValid() {
        LoadButton.SetActive(true);
    }

    private void OnInvalid() {
        LoadButton.SetActive(false);
    }

    private void OnLoad() {
        _storage.UpdatSave(OnUpdate, OnError);
    }

    private void OnFacebookLink() {
        Link(Assets.Plugins.Common.ObdeLorStorage.SocialNetworks.Facebook);
    }

    private void OnVKontakteLink() {
        Link(Assets.Plugins.Common.ObdeLorStorage.SocialNetworks.VKontakte);
    }

    private void OnOndnoklassnikiLink() {
        Link(Assets.Plugins.Common.ObdeLorStorage.SocialNetworks.Odnoklassniki);
    }

    private void OnGooglePlusLink() {
        Link(Assets.Plugins.Common.ObdeLorStorage.SocialNetworks.GooglePlus);
    }

    private void Link(Assets.Plugins.Common.ObdeLorStorage.SocialNetworks socialNetwork) {
        // The wait screen is shown for every network, but only Google Plus gets the timeout
        // coroutine.
        StartLinkTimer(socialNetwork);
        if (socialNetwork == Assets.Plugins.Common.ObdeLorStorage.SocialNetworks.GooglePlus) {
            // The Google Plus status arrives asynchronously, so the toggle continues in
            // OnGooglePlusLinkAsync; the other networks are checked synchronously.
            _storage.CheckLinkGooglePlus(OnGooglePlusLinkAsync);
        } else {
            Link(socialNetwork, _storage.CheckLink(socialNetwork));
        }
    }

    private void Link(Assets.Plugins.Common.ObdeLorStorage.SocialNetworks socialNetwork, bool link) {
        // A linked network is unlinked and an unlinked one is linked, so the same button toggles.
        if (link) {
            _storage.UnlinkSocial(socialNetwork, OnUnlickResult);
        } else {
            _storage.LinkSocial(socialNetwork, OnLink, OnLinkError);
        }
    }

    private void OnUnlickResult(Assets.Plugins.Common.ObdeLorStorage.SocialNetworks socialNetwork) {
        var itemController = _buttons[socialNetwork].GetComponent<ObdeLorStorageItem>();
        if (itemController != null) {
            itemController.SetStatus(false);
        }
        _storage.Init(OnValid, OnInvalid);
        if (socialNetwork == Assets.Plugins.Common.ObdeLorStorage.SocialNetworks.Facebook) {
            // Unlinking Facebook also publishes a Logout users event carrying the Facebook social
            // id as JSON.
            FacebookLogout();
        }
        StopLinkTimer();
    }
    
    private void FacebookLogout() {
        var json = JsonUtils.Make();
        JsonUtils.Set(json, "socialId", Assets.Plugins.Common.UnityApi.SocialNetsName.Facebook);
        CommandsStreams.External.OnNext(new Evolution.Protocols.External.UsersEvent(Evolution.Protocols.External.UsersEvent.EventTypeE.Logout, MiniJSON.Json.Serialize(json)));
    }

    private void OnGooglePlusLinkAsync(bool isLink) {
        Link(Assets.Plugins.Common.ObdeLorStorage.SocialNetworks.GooglePlus, isLink);
    }

    private void OnError(string error) {
        GUIController.I.ShowMessageBox("NoObdeLorCloudSaves", "Close", () => {});
    }

    private void OnLinkError(Assets.Plugins.Common.ObdeLorStorage.SocialNetworks socialNetwork, string error, int code) {
        StopLinkTimer();
        // Code -2 selects the ErrorLinkToOtherAccount message and any other code the general link
        // error; in both cases the network is then unlinked and the storage re-initialized.
        if (code == -2) {
            GUIController.I.ShowMessageBox("ErrorLinkToOtherAccount", "Close", () => {});
        } else {
            GUIController.I.ShowMessageBox("ErrorLinkToSocial", "Close", () => {});
        }
        _storage.UnlinkSocial(socialNetwork, OnUnlickResult);
        _storage.Init(OnValid, OnInvalid);
    }

    private void OnUpdate(string data, string description) {
        // Null save data shows the no-saves message; otherwise the data is published as a
        // CloudDataIncome command.
        var cloudData = ModelGame.GetGameSaveData(data);
        if (cloudData != null) {
            CommandsStreams.Main.OnNext(new Assets.Plugins.Evolution.Protocols.CloudDataIncome(cloudData, true));
        } else {
            GUIController.I.ShowMessageBox("NoObdeLorCloudSaves", "Close", () => {});
        }
    }

    private void OnLink(Assets.Plugins.Common.ObdeLorStorage.SocialNetworks socialNetwork) {
        StopLinkTimer();
        var itemController = _buttons[socialNetwork].GetComponent<ObdeLorStorageItem>();
        if (itemController != null) {
            itemController.SetStatus(true);
        }
        LoadButton.SetActive(true);
    }

    private void StartLinkTimer(Assets.Plugins.Common.ObdeLorStorage.SocialNetworks socialNetwork) {
        GUIController.I.ShowWaitScreen(ModelGame.I.ServerData.GetPhrase("ProfileWaitingMessage"));
        if (socialNetwork == Assets.Plugins.Common.ObdeLorStorage.SocialNetworks.GooglePlus) {
            _timer = OnLinkSocialTimeout(socialNetwork);
            StartCoroutine(_timer);
        }
    }

    private void StopLinkTimer() {
        GUIController.I.HideWaitScreen();
        // Only Google Plus sets _timer, so for other networks this just hides the wait screen.
        if (_timer != null) {
            StopCoroutine(_timer);
            _timer = null;
        }
    }

    private System.Collections.IEnumerator OnLinkSocialTimeout(Assets.Plugins.Common.ObdeLorStorage.SocialNetworks socialNetwork) {
        // If no link callback stops it within LinkTimeout seconds, the network is unlinked, its
        // button marked unlinked and the link reported as failed.
        yield return new UnityEngine.WaitForSeconds(LinkTimeout);
        _storage.UnlinkSocial(socialNetwork, OnUnlickResult);
        ObdeLorStorageItem item = _buttons[socialNetwork].GetComponent<ObdeLorStorageItem>();
        if (item != null) {
            item.SetStatus(false);
        }
        GUIController.I.ShowMessageBox("ErrorLinkToSocial", "Close", () => {});
        _storage.Init(OnValid, OnInvalid);
    }
}
