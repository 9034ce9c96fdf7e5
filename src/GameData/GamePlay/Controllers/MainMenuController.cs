/*
 * Drives the main menu. Each OnEnable refreshes labels and banners, subscribes to banner textures
 * and authorization events, initialises cloud storage, and may start a timed ad popup check;
 * OnDisable drops the subscriptions and stops banners. Storage callbacks choose which storage
 * indicator shows, try to link social networks, and load the cloud save once, publishing it as
 * CloudDataIncome. The start button loads the "shaders" scene additively, then continues the saved
 * game or starts a new one.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using Assets.Plugins.Common;
using Assets.Plugins.Evolution.Protocols;
using Assets.Plugins.GameModel;
using Evolution.Protocols.External;
using UnityEngine;
using Yarx;

public class MainMenuController : MonoBehaviour
{
    /// <summary>
    /// Read on each enable; it picks the start button label and the branch SwitchScreen takes.
    /// </summary>
    private bool _continueGame;
    private CompositeDisposable _subscriptions;

    public UIButton StartGame;
    public PhraseLabel StartGameLabel;

    public PhraseLabel OurGamesLabel;

    public UISprite EvoLogo;

    public UISprite BannerSprite;
    public UITexture BannerTexture;

    public UISprite MenuBG;
    public UILabel CopyLabel;

    public UILabel VersionLabel;

    public GameObject StorageEnable;
    public GameObject StorageDisable;


    /// <summary>
    /// Set after the first UpdatSave request and never cleared, so the cloud save is requested at
    /// most once per controller instance.
    /// </summary>
    bool _saveLoaded;

    /// <summary>
    /// Set by the start button and checked by the other buttons, so nothing reacts after start is
    /// pressed; UpdateButtons clears it on each enable.
    /// </summary>
    bool _buttonUsed;
    BannersManager _banners = new BannersManager();

    private ObdeLorStorage _storage = new ObdeLorStorage();


    // Use this for initialization
    void OnEnable()
    {


        _continueGame = ModelGame.I.ExistsSaveGame();

        // LangSuffix always returns "en", so the logo sprite is "evoLogo_en".
        string lang = LangSuffix();

        VersionLabel.text = string.Empty;
        CopyLabel.text = ModelGame.I.ServerData.GetPhrase("Copyright_Obdelor");


        Utils.SetSprite(EvoLogo, "evoLogo_" + lang);
        SetDefaultBanner();

        UpdateButtons();
        MusicController.I.PlayMainMenuTrack();

        _banners.Reset();

        // OnDisable disposes and nulls the subscriptions, so each enable subscribes again.
        if (_subscriptions == null)
        {
            _subscriptions = new CompositeDisposable();
            _subscriptions.Add(_banners.BannerTexture.Subscribe(OnBannerChanged));
            _subscriptions.Add(CommandsStreams.External.Subscribe<AuthorizationStatusEvent>(OnAuthStatusEvent));
        }

        UnityApi.InitObdeLorAdman();
        UnityApi.StartMenuOpened();
        // Handles the current gplus status now instead of waiting for an event.
        OnAuthStatusEvent(new AuthorizationStatusEvent("gplus", UnityApi.GetSocialCurrentAuthorizationStatus("gplus")));
        _storage.Init(OnStorageEnable, OnStorageDisable);

		// попапы по расписанию для андроида
		if (AdvertisingManager.Instance.IsShowBanner)
		{
			// DoStartClick sets IsShowBanner, so this check runs on menu enables after start has
			// been pressed.
			StartCoroutine(CheckAvailableBanners());
		}
    }

    void Start()
    {
    }

    private IEnumerator CheckAvailableBanners()
    {

        //Если нет сохранения - выходим
        if (!ModelGame.I.ExistsLocalSaveGame()) yield break;


        // The last show time is stored as ticks. With nothing stored, the default reads back as
        // DateTime.MinValue, the cooldown counts as passed, and the first check goes ahead.
        string adBannerLastShowKey = "adBannerLastShowDateTime";

        TimeSpan cooldown = ModelGame.I.ServerData.Timeouts.AdBannerCooldown;

        //Проверяем прошедшее время с прошлого показа
        DateTime adBannerLastShow = DateTime.FromBinary(ModelGame.I.Values.Get(adBannerLastShowKey, DateTime.MinValue.Ticks));
        // Without a valid internet time the check stops, so the cooldown is never judged by the
        // device clock.
        if (!ModelGame.I.InternetTime.IsValidDate) yield break;
        DateTime nowDate = ModelGame.I.InternetTime.Now;
        if (nowDate < adBannerLastShow.Add(cooldown)) yield break;

        Dictionary<int, ServerData.AdBanner> banners = ModelGame.I.ServerData.AdBanners;

        // Level 1 is assumed before a player exists.
        int level = ModelGame.I.Player == null ? 1 : (int)ModelGame.I.Player.Level.CurrentValue;
        int vipLevel = ModelGame.I.VipLevel.CurrentValue;
        // The show time is stored and the game saved only when the manager accepts a banner list;
        // the window is pushed after a 0.1 s delay.
        if (AdvertisingManager.Instance.CreateAndCheckAdBannerList(level, vipLevel, nowDate, banners))
        {
            //Сохраняем время последнего показа
            yield return new WaitForSeconds(0.1f);
            ModelGame.I.Values.Set<long>(adBannerLastShowKey, nowDate.Ticks);
            ModelGame.I.DoSaveGameImpl(GameSaveContextE.AdBannerWasShowed, string.Empty);
            GUIController.I.Push(GUIType.AdvertisingWindow);
        }


        yield return null;
    }


    private void OnStorageEnable()
    {
        _storage.CheckLinkGooglePlus(OnGooglePlusCheck);
    }

    private void OnUpdate(string data, string description)
    {

        // Data that parses into save data is published on the main command stream; anything else
        // is dropped.
        GameSaveData saveData = ModelGame.GetGameSaveData(data);
        if (saveData != null)
        {
            CommandsStreams.Main.OnNext(new CloudDataIncome(saveData, false));
        }
    }

    private void OnStorageDisable()
    {

        // The disabled indicator shows first; any successful link below switches it through
        // OnLink.
        DisableStorage();

        TryLinkNetwork(ObdeLorStorage.SocialNetworks.Facebook);
        TryLinkNetwork(ObdeLorStorage.SocialNetworks.VKontakte);
        TryLinkNetwork(ObdeLorStorage.SocialNetworks.Odnoklassniki);


        TryLinkNetwork(ObdeLorStorage.SocialNetworks.GooglePlus);
    }

    private void TryLinkNetwork(ObdeLorStorage.SocialNetworks socialNetwork)
    {
        // The gplus link needs an asynchronous check first; the other networks are linked only
        // when CheckLink reports them.
        if (socialNetwork == ObdeLorStorage.SocialNetworks.GooglePlus)
        {
            //Если гугл плюс - сначала нужно проверить подключен ли он
            _storage.CheckLinkGooglePlus(OnGooglePlusLink);
        }
        else
        {
            if (_storage.CheckLink(socialNetwork))
            {
                _storage.LinkSocial(socialNetwork, OnLink, OnLinkError);
            }
        }
    }

    //----------------------------------------------------------------------------
    private void OnGooglePlusLink(bool isLink)
    {
        if (isLink)
        {
            _storage.LinkSocial(ObdeLorStorage.SocialNetworks.GooglePlus, OnLink, OnLinkError);
        }
    }

    //----------------------------------------------------------------------------
    private void OnGooglePlusCheck(bool isLink)
    {
        // Storage is enabled if gplus or any of the other three networks is linked. With none
        // linked, UnlinkSocial is called for SocialNetworks.Facebook and storage is shown
        // disabled.
        if (!isLink)
        {
            //Если гугл плюс не подключен - то смотрим нет ли другого подключения
            if (!(_storage.CheckLink(ObdeLorStorage.SocialNetworks.Facebook) ||
                  _storage.CheckLink(ObdeLorStorage.SocialNetworks.Odnoklassniki) ||
                  _storage.CheckLink(ObdeLorStorage.SocialNetworks.VKontakte)))
            {
                _storage.UnlinkSocial(ObdeLorStorage.SocialNetworks.Facebook, OnUnlickResult);
                DisableStorage();
            }
            else
            {
                EnableStorage();
            }
        }
        else
        {
            EnableStorage();
        }
    }

    private void OnUnlickResult(ObdeLorStorage.SocialNetworks socialNetwork)
    {
    }

    private void OnLink(ObdeLorStorage.SocialNetworks socialNetwork)
    {
        EnableStorage();
    }

    private void EnableStorage()
    {
        StorageEnable.SetActive(true);
        StorageDisable.SetActive(false);
        // Level 0 is reported when no player exists.
        int questIndex = ModelGame.I.Player == null ? 0 : (int)ModelGame.I.Player.Level.CurrentValue;
        UnityApi.ReportCurrentLevel(questIndex);

        // Later enables skip the save request.
        if (_saveLoaded)
        {
            return;
        }
        _storage.UpdatSave(OnUpdate, OnError);
        _saveLoaded = true;
    }

    private void DisableStorage()
    {
        StorageEnable.SetActive(false);
        StorageDisable.SetActive(true);
    }

    private void OnError(string error)
    {
    }

    private void OnLinkError(ObdeLorStorage.SocialNetworks socialNetwrok, string error, int code)
    {
        Utils.Log(error + " error code: " + code);
    }

    private void OnAuthStatusEvent(AuthorizationStatusEvent ev)
    {
        Utils.Log("OnAuthStatusEvent, api: " + ev.Api + ", status: " + ev.Status);

        // Интересует только GPlus. 
        if (ev.Api != "gplus") return;

        // Если попап скрыт - ничего не делаем.
        // Иначе пользователь будет видеть попап, а значит и понимать почему он появляется.
        // если попап виден (230 статус или ошибка) - показываем пользователю почему он видит данное сообщение.
        bool isHidden = ev.Status == UnityApi.SOCIAL_AUTH_STATUS_ANAVAILABLE
                        || ev.Status == UnityApi.SOCIAL_AUTH_STATUS_CONNECTED;

        Utils.Log("OnAuthStatusEvent, isHidden: " + isHidden);

        // Попап не скрыт. Будем показывать на нем сообщение
        if (!isHidden)
        {
            bool isEnabled = ev.Status == UnityApi.SOCIAL_AUTH_STATUS_NOT_CONNECTED
                             || ev.Status == UnityApi.SOCIAL_AUTH_STATUS_SUSPENDED
                             || ev.Status == UnityApi.SOCIAL_AUTH_STATUS_ERROR;

            Utils.Log("OnAuthStatusEvent, isEnabled: " + isEnabled);


            string googlePlayAuthMessage = "GooglePlayDisconnect";
            string ownerId = UnityApi.GetOwnerId();

            // Если есть ownerId - это наш пользователи, находящиеся в магазинах.
            if (string.Empty != ownerId)
            {
                googlePlayAuthMessage = String.Format(ModelGame.I.ServerData.GetPhrase("GooglePlayDisconnectWithUser"), ownerId);
            }
        }
    }

    private void OnGplusAuthClick()
    {
        Utils.Log("OnGplusAuthClick");
        UnityApi.GetSocialAuthorization("gplus");
    }

    private void OnMailStorageClick()
    {
        GUIController.I.Push(GUIType.StorageWindow);
    }


    void SetDefaultBanner()
    {
        OurGamesLabel.enabled = false;
        BannerSprite.enabled = false;
        BannerTexture.enabled = false;
    }

    string LangSuffix()
    {
        return "en";
    }

    void OnBannerChanged(Texture2D texture)
    {
        Utils.LogWarning("OnBannerChanged", enabled, texture);

        // A null texture means no banner, so the label, sprite and texture are all hidden.
        if (texture == null)
        {
            SetDefaultBanner();
        }
        else
        {
            // The "our games" label follows the current banner's DontShowOurGames flag.
            OurGamesLabel.enabled = !_banners.CurrentBanner.DontShowOurGames;
            BannerTexture.enabled = true;
            BannerSprite.enabled = false;
            BannerTexture.mainTexture = texture;
            BannerTexture.MakePixelPerfect();
            BannerTexture.MarkAsChanged();
        }
    }


    void OnDisable()
    {
        Utils.DisposeAndSetNull(ref _subscriptions);

        if (_banners != null)
        {
            _banners.StopAll();
        }
    }

    void UpdateButtons()
    {
        _buttonUsed = false;
        if (_continueGame)
        {
            StartGameLabel.SetPhrase("MainMenuResume");
        }
        else
        {
            StartGameLabel.SetPhrase("StartGame");
        }
    }

    private void OnStartClick()
    {
        if (_buttonUsed) return;
        _buttonUsed = true;
        StartCoroutine(DoStartClick());
    }

    void SwitchScreen()
    {
        ModelGame.I.State = ModelGame.StateE.Normal;

        if (_continueGame)
        {
            //*** Если папа инициализирован из сейва - во первых не нужно его ребилдить, 
            //во вторых перебивается уже обработанное действие - но при этом действия если вызвать из папы не вызовутся. Поэтому вернулись к механизму с тутором в момент
            //создания попа. То есть в плагине мы пытались это забиндить, но в итоге не получилось.
            GUIController.I.Back();
            ModelGame.I.ContinueGameFromMainMenu();
        }
        else
        {
            ModelGame.I.NewGameStartClicked();
            GUIController.I.Switch(GUIType.UsernameScreen);
        }

		// The menu-closed notification is sent on both paths.
		UnityApi.StartMenuClosed();
		
    }


    IEnumerator DoStartClick()
    {
        //Запускаем попапы
        AdvertisingManager.Instance.IsShowBanner = true;

        // A short delay lets the click sound play before the wait screen appears.
        yield return new WaitForSeconds(0.2f);  // sound played
        string message = ModelGame.I.ServerData.GetPhrase("ProfileWaitingMessage");

        GUIController.I.ShowWaitScreen(message);
        // The additive load is polled every frame, and the screen switches only once it is done.
        AsyncOperation loading = Application.LoadLevelAdditiveAsync("shaders");
        while (!loading.isDone) yield return null;
        SwitchScreen();
    }


    IEnumerator DelayedGUIBack()
    {
        // Waits for any modal to close before switching to the username screen.
        while (GUIController.I.IsModalVisible)
        {
            yield return null;
        }
        GUIController.I.Switch(GUIType.UsernameScreen);
    }

    private void OnStoryClick()
    {
        // Story, community and banner clicks are ignored once start has been pressed.
        if (_buttonUsed) return;
        StoryWindow.Show();
    }

    private void OnCommunityClick()
    {
        if (_buttonUsed) return;
        string url = ModelGame.I.ServerData.Settings.AndroidUrlCommunity;
        UnityApi.FacebookOpenURL(url);
    }

    private void OnBannerClick()
    {
        if (_buttonUsed) return;
        _banners.Click();
    }
}
