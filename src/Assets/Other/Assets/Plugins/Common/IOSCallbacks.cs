/*
 * Receives callbacks from the native iOS layer, each a method taking at most one string, and
 * passes them on to the game model, to its Facebook, purchase and cloud managers, to UnityApi, or
 * as typed events on CommandsStreams.External. Most handlers forward the raw string unchanged and
 * leave parsing to the receiver. iCloud key updates that arrive before ModelGame.I or its
 * CloudManager exists are kept in two instance lists for later processing. Start initialises
 * DoOnMainThread, which IOSCallGotoStartMenu later uses to run the user reset as a coroutine.
 */
using Assets.Plugins.Common;
using static Assets.Plugins.Common.GoogleDrive;
using Assets.Plugins.GameModel;
using Evolution.Protocols.External;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

internal class IOSCallbacks : MonoBehaviour
{
    /// <summary>
    /// One iCloud callback can carry several keys joined by this separator, so "a|||b" is handled
    /// as the two keys "a" and "b".
    /// </summary>
    private static readonly string[] _separator = new string[] { "|||" };

    /// <summary>
    /// Holds the id from the last accepted notification, or null when that callback received a null
    /// or empty id.
    /// </summary>
    internal static string _externalNotification;

    // For debug purposes
    internal static string IOSCallAdmanLoadBannersDidFinishedLastCalledText = null;

    // Unity restarts ObjectiveC callbacks
    // For that reasons data from iCloud may not be initialized yet
    // This field contains keys of not initialized data
    internal List<string> UpdatedICloudKeys = new List<string>();
    /// <summary>
    /// Directory keys that arrive while the cloud manager is unavailable are kept here, just as
    /// UpdatedICloudKeys keeps plain keys.
    /// </summary>
    internal List<string> UpdatedICloudDirectoryKeys = new List<string>();

    /// <summary>
    /// The body is empty, so every Log call in this class writes nothing; output comes only from
    /// Utils.Log and Debug.Log.
    /// </summary>
    private void Log(params object[] args)
    {
    }

    public static IOSCallbacks I
    {
        // Each read calls Utils.FindObject again, because this class does not cache the instance.
        get { return Utils.FindObject<IOSCallbacks>(); }
    }

    /// <summary>
    /// Игра перестаёт быть в активном состоянии
    /// </summary>
    private void IOSCallApplicationWillResignActive()
    {
        // The model may not exist yet if focus changes during startup, so the pause state is
        // forwarded only when it does.
        if (ModelGame.I != null)
            ModelGame.I.OnApplicationPause(true);
    }

    /// <summary>
    /// Игра снова становится активной
    /// </summary>
    private void IOSCallApplicationDidBecomeActive()
    {
        if (ModelGame.I != null)
            ModelGame.I.OnApplicationPause(false);
    }

    private void IOSCallGotoStartMenu(string text)
    {
        Debug.Log(text);
        // The reset runs as a coroutine through DoOnMainThread, which Start must initialise before
        // this callback arrives.
        DoOnMainThread.Instance.Execute(InvokeResetUser());
    }

    private IEnumerator InvokeResetUser()
    {
        try
        {
            // Any exception is logged and swallowed so the coroutine still finishes; the yield is
            // what makes this method an iterator.
            ModelGame.I.ResetUser();
        }
        catch (Exception ex)
        {
            Debug.Log(ex.ToString());
        }
        yield return null;
    }

    private void IOSCallNotificationList(string text)
    {
        var validIds = Constants.AllNotificationIds;
        // The text is a semicolon-separated list of notification ids, and empty entries are
        // skipped. An id is cancelled only if it starts with one of the prefixes in
        // Constants.AllNotificationIds.
        foreach (var s in text.Split(new char[] { ';' }, StringSplitOptions.RemoveEmptyEntries))
        {
            var id = s;
            if (Utils.Find(validIds, x => id.StartsWith(x)) != null)
            {
                UnityApi.CancelLocalPush(id);
            }
        }
    }

    public void IOSCallNotificationAccepted(string notificationId)
    {
        Log("IOSCallNotificationAccepted", notificationId);
        // An empty string is stored as null, so readers only need a null check.
        _externalNotification = !string.IsNullOrEmpty(notificationId) ? notificationId : null;
    }


    public void IOSCallPauseMusic()
    {
        if (MusicController.I != null)
            MusicController.I.Pause = true;
    }

    public void IOSCallResumeMusic()
    {
        if (MusicController.I != null)
            MusicController.I.Pause = false;
    }


    void Start()
    {
        // DoOnMainThread has to be initialised here, before any callback schedules work on it.
        DoOnMainThread.Instance.Init();
        ModelGame.CancelExitNotifications();
    }

    private void IcloudCallback(string serializedResponseData)
    {
        // Only the first 1024 characters are logged, and a null response is logged as "(null)".
        // The full response, null included, still goes to Proxy.ReceiveResponse.
        Utils.Log(serializedResponseData == null
            ? "(null)"
            : serializedResponseData.Substring(0, Math.Min(serializedResponseData.Length, 1024)));
        Proxy.ReceiveResponse(serializedResponseData);
    }

    public void IOSCallNetworkAuthorization(string args)
    {
        Log("IOSCallNetworkAuthorization", args);
        CommandsStreams.External.OnNext(new UsersEvent(UsersEvent.EventTypeE.Authorization, args));
    }

    public void IOSCallNetworkAuthorizationStatus(string args)
    {
        Log("IOSCallNetworkAuthorizationStatus", args);
        CommandsStreams.External.OnNext(new UsersEvent(UsersEvent.EventTypeE.AuthorizationStatus, args));
    }

    public void IOSCallDidReceiveMemoryWarning()
    {
    }

    public void IOSCallAdmanLoadBannersDidFinished(string text)
    {
        IOSCallAdmanLoadBannersDidFinishedLastCalledText = text;
        Log("IOSCallAdmanLoadBannersDidFinished", text);
        // Only the exact string "true" yields true; any other text, including "True" or null,
        // yields false.
        CommandsStreams.External.OnNext(new ObdeLorEvent(ObdeLorEvent.EventTypeE.AdmanChange, text == "true"));
    }

    public void IOSCallAdmanWillLoadBanners()
    {
        Log("IOSCallAdmanWillLoadBanners");
        // Before banners load, a Hide event is published with the flag false.
        CommandsStreams.External.OnNext(new ObdeLorEvent(ObdeLorEvent.EventTypeE.Hide, false));
    }

    public void IOSCallNetworkError(string text)
    {
        Log("IOSCallNetworkError", text);
        CommandsStreams.External.OnNext(new UsersEvent(UsersEvent.EventTypeE.Failed, text));
    }

    /// <summary> CommandsStream call, new networking framework </summary>
    public void IOSCallNetworkUserId(string userId)
    {
        Log("IOSCallNetworkUserId", userId);
        CommandsStreams.External.OnNext(new UsersEvent(UsersEvent.EventTypeE.UserId, userId));
    }

    /// <summary> CommandsStream call, new networking framework </summary>
    public void IOSCallNetworkUserName(string text)
    {
        Log("IOSCallNetworkUserName", text);
        CommandsStreams.External.OnNext(new UsersEvent(UsersEvent.EventTypeE.UserName, text));
    }

    /// <summary> CommandsStream call, new networking framework </summary>
    public void IOSCallNetworkUserPicture(string data)
    {
        CommandsStreams.External.OnNext(new UsersEvent(UsersEvent.EventTypeE.UserPicture, data));
    }

    /// <summary> CommandsStream call, new networking framework </summary>
    public void IOSCallNetworkFriendsList(string text)
    {
        Log("IOSCallNetworkFriendsList", text);
        CommandsStreams.External.OnNext(new UsersEvent(UsersEvent.EventTypeE.FriendList, text));
    }

    /// <summary> CommandsStream call, new networking framework </summary>
    public void IOSCallNetworkPicture(string data)
    {
        CommandsStreams.External.OnNext(new UsersEvent(UsersEvent.EventTypeE.UserPicture, data));
    }

    /// <summary> CommandsStream call, new networking framework </summary>
    public void IOSCallNetworkAccessToken(string data)
    {
        Log("IOSCallNetworkAccessToken", data);
        CommandsStreams.External.OnNext(new SocialNetworkDataEvent(SocialNetworkDataEvent.EventTypeE.AccessToken, data));
    }

    /// <summary> CommandsStream call, new networking framework </summary>
    public void IOSCallNetworkAccessSecret(string data)
    {
        Log("IOSCallNetworkAccessSecret", data);
        CommandsStreams.External.OnNext(new SocialNetworkDataEvent(SocialNetworkDataEvent.EventTypeE.AccessSecret, data));
    }

    public void IOSCallNetworkPublishToWall(string data)
    {
        Log("IOSCallNetworkPublishToWall", data);
        // The exact marker "PublishPermissionsNeeded" sends control to the permissions handler,
        // and any other value counts as a successful publish.
        if (data == "PublishPermissionsNeeded")
        {
            ModelGame.I.Facebook.OnPublishToWallPublishPermissionsNeeded();
        }
        else
        {
            ModelGame.I.Facebook.OnPublishToWall();
        }
    }

    public void IOSCallNetworkPublishToWallError(string data)
    {
        Log("IOSCallNetworkPublishToWallError", data);
        ModelGame.I.Facebook.OnPublishToWallError();
    }

    public void IOSCallDataInIcloudUpdated(string keyName)
    {
        // StringSplitOptions.None keeps empty parts, so "a|||" yields "a" and "", and the empty
        // key is forwarded as well.
        string[] parts = keyName.Split(_separator, StringSplitOptions.None);
        for (int i = 0; i < parts.Length; ++i)
        {
            IOSCallDataInIcloudUpdatedImpl(parts[i]);
        }
    }

    public void IOSCallDataInIcloudDirectoryUpdated(string keyName)
    {
        string[] parts = keyName.Split(_separator, StringSplitOptions.None);
        for (int i = 0; i < parts.Length; ++i)
        {
            IOSCallDataInIcloudDirectoryUpdatedImpl(parts[i]);
        }
    }

    private void IOSCallDataInIcloudUpdatedImpl(string keyName)
    {
        // Each key is either delivered to the cloud manager at once or buffered in
        // UpdatedICloudKeys until the manager exists.
        if (ModelGame.I != null && ModelGame.I.CloudManager != null)
        {
            ModelGame.I.CloudManager.DataInCloudUpdated(keyName);
        }
        else
        {
            Utils.AddUnique(UpdatedICloudKeys, keyName);
        }
    }

    private void IOSCallDataInIcloudDirectoryUpdatedImpl(string keyName)
    {
        if (ModelGame.I != null && ModelGame.I.CloudManager != null)
        {
            // This mirrors the plain-key path, with directory keys going to
            // DataInCloudDirectoryUpdated or to UpdatedICloudDirectoryKeys.
            ModelGame.I.CloudManager.DataInCloudDirectoryUpdated(keyName);
        }
        else
        {
            Utils.AddUnique(UpdatedICloudDirectoryKeys, keyName);
        }
    }

    public void IOSCallLoadingPaymentsResponce(string data)
    {
        Log("IOSCallLoadingPaymentsResponce", data);
        // When ModelGame.I is null, the payment callbacks drop their data and nothing else
        // receives it.
        if (ModelGame.I != null)
            ModelGame.I.PurchasesManager.CallLoadingPaymentsResponce(data);
    }

    public void IOSCallPaymentSuccessful(string purchaseId)
    {
        Log("IOSCallPaymentSuccessful", purchaseId);
        if (ModelGame.I != null)
            ModelGame.I.PurchasesManager.CallPaymentSuccessful(purchaseId);
    }

    public void IOSCallPaymentFailed(string errorMsg)
    {
        Log("IOSCallPaymentFailed", errorMsg);
        if (ModelGame.I != null)
            ModelGame.I.PurchasesManager.CallPaymentFail(errorMsg);
    }

    public void IOSCallPlayMovieFinished(string message)
    {
        UnityApi.OnPlayMovieFinish();
    }

    public void IOSCallResumeUnityAfterVideo()
    {
        // The callbacks from here through the gift handlers dereference ModelGame.I directly, so
        // the model must exist before the native side sends them.
        ModelGame.I.ResumeUnityAfterVideo();
    }

    public void IOSCallNetworkCheckGifts(string data)
    {
        Log("IOSCallNetworkCheckGifts", data);
        ModelGame.I.Facebook.Gifts.OnCheckGifts(data);
    }

    public void IOSCallNetworkLoadRequest(string data)
    {
        Log("IOSCallNetworkLoadRequests", data);
        ModelGame.I.Facebook.Gifts.OnCallNetworkLoadRequest(data);
    }

    public void IOSCallNetworkDeleteRequest(string data)
    {
        Log("IOSCallNetworkDeleteRequest", data);
        ModelGame.I.Facebook.Gifts.OnCallNetworkDeleteRequest(data);
    }

    public void IOSCallNetworkSendGift(string data)
    {
        Log("IOSCallNetworkSendGift", data);
        // This uses the same marker test as the wall publish, and any other value is passed on to
        // OnSendGift as gift data.
        if (data == "PublishPermissionsNeeded")
        {
            ModelGame.I.Facebook.Gifts.OnSendGiftPublishPermissionsNeeded();
        }
        else
        {
            ModelGame.I.Facebook.Gifts.OnSendGift(data);
        }
    }

    public void IOSCallBonusesFromMRGS(string jsonText)
    {
        try
        {
            // A null or malformed jsonText ends in the catch, so no exception reaches the native
            // caller.
            ModelGame.MrgsBonusManager.ProcessJson(jsonText);
        }
        catch (Exception)
        {
            // Чтоб это не было падением для банка
        }
    }

    public void IOSCallSocialAuthorizationStatusChanged(string status)
    {
        // The status is expected as "name=number", for example "net=2", which yields "net" and 2.
        // Text without '=' leaves parameters[1] out of range, a non-integer number fails in
        // Convert.ToInt32, and "a=1=2" uses only "a" and 1.
        string[] parameters = status.Split(new char[] { '=' });
        UnityApi.SetSocialCurrentAuthorizationStatus(parameters[0], Convert.ToInt32(parameters[1]));
    }


    public void IOSCallObdeLorSupportDidReceiveNotification(string data)
    {
        // The data argument is ignored; the callback only signals that support has new messages.
        if (ModelGame.I != null)
            ModelGame.I.SupportHasNewMessages.OnNext(true);
    }

    public void IOSCallVideoAdGivePrize(string data)
    {
        // In the video-ad callbacks below, only AdVideoError receives the data string; the prize
        // and no-prize paths ignore it.
        if (ModelGame.I != null)
            ModelGame.I.AddAdVideoPrize();
    }

    public void IOSCallVideoAdNoPrize(string data)
    {
        if (ModelGame.I != null)
            ModelGame.I.VideoAdNoPrize();
    }

    public void IOSCallVideoAdError(string data)
    {
        if (ModelGame.I != null)
            ModelGame.I.AdVideoError(data);
    }

    public void IOSCallNewGCContent(string data)
    {
        // The data argument is ignored; the callback only sets the static showOurGames flag.
        ModelGame.showOurGames = true;
    }
}
