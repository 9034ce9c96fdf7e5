/*
 * Bridges game code to the Android host activity through Unity's JNI helpers. Most features are a
 * private lower-case method that fetches the current activity and calls a Java method by name,
 * plus an upper-case wrapper that often catches and logs exceptions so a failed native call stays
 * out of game code. Values the Java side returns directly, such as language, device id, country
 * and version, are cached in static fields on first use. Once-only flags guard start-up and ad
 * initialisation, and toggles pair movie start with finish and rate-window requests. Cloud reads
 * and writes go to GoogleDrive and ObdeLorStorage.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Runtime.InteropServices;
using System.Text;
using UnityEngine;
using Object = UnityEngine.Object;

namespace Assets.Plugins.Common {
    /// <summary>
    /// All members are static, so every cache, flag and dictionary below is shared by every caller
    /// for the life of the process. It is reset only where a method below clears it.
    /// </summary>
    public static class UnityApi {
        #region Social Nets Names
        /// <summary>
        /// Network identifiers as plain strings. They are static readonly fields rather than
        /// constants, so they are read at runtime and cannot be used as switch case labels.
        /// </summary>
        public static class SocialNetsName {
            public static readonly string Odnoklassniki = "Odnoklassniki";
            public static readonly string Vkontakte = "Vkontakte";
            public static readonly string Twitter = "Twitter";
            public static readonly string GameCenter = "GameCenter";
            public static readonly string Facebook = "Facebook";
            public static readonly string iCloud = "iCloud";
        }
        #endregion Social Nets Names

        #region ANDROID ObdeLor admob methods
        /// <summary>
        /// Every native call in this class starts here. It builds a new AndroidJavaClass for the
        /// UnityPlayer Java class on each call and reads its static currentActivity field, so
        /// nothing is cached. Callers that make two calls in a row repeat this lookup each time.
        /// </summary>
        public static AndroidJavaObject GetCurrentActivity() {
            AndroidJavaClass unityClass = new AndroidJavaClass("com.unity3d.player.UnityPlayer");
            return unityClass.GetStatic<AndroidJavaObject>("currentActivity");
        }
        /// <summary>
        /// Passes the name to the activity's setUnityCallbackClassName method. There is no
        /// exception handling, so a failed call reaches the caller.
        /// </summary>
        public static void SetCallbackObjectName(string name) {
            GetCurrentActivity().Call("setUnityCallbackClassName", name);
        }
        /// <summary>
        /// Once-only flag for the presentation-initialised notice. It is set only after the native
        /// call returns.
        /// </summary>
        private static bool PresentationInitialized = false;
        /// <summary>
        /// The flag is assigned after the Call. A throwing native call therefore leaves it false,
        /// and the next attempt retries. Once a call succeeds, later invocations do nothing.
        /// </summary>
        private static void _NotifyPresentationInitialized() {
            if (!PresentationInitialized) {
                GetCurrentActivity().Call("onPresentationInitialized");
                PresentationInitialized = true;
            }
        }
        private static void _HideStartLoading() {
            _NotifyPresentationInitialized();
        }
        /// <summary>
        /// Public entry that catches and logs failures from the notice above, so start-up code can
        /// call it more than once without guarding.
        /// </summary>
        public static void HideStartLoading() {
            try {
                _HideStartLoading();
            } catch (Exception ex) {
                Utils.Log("HideStartLoading FAILED", ex.Message);
            }
        }

        #region getSocialAccessToken
        /// <summary>
        /// Returns void, so any token the Java side produces does not come back through this call.
        /// </summary>
        private static void getSocialAccessToken(string network) {
            GetCurrentActivity().Call("getSocialAccessToken", network);
        }
        #endregion getSocialAccessToken

        #region getSocialAccessSecret
        private static void getSocialAccessSecret(string network) {
            GetCurrentActivity().Call("getSocialAccessSecret", network);
        }
        #endregion getSocialAccessSecret
        #region getServerUrl
        private static string getServerUrl() {
            return String.Empty;
        }
        #endregion getServerUrl
        #region logserviceAddWithType
        private static void logserviceAddWithType(int logservType, int code, int resourceType, int reference, float amount, float currentAmount, string description) {
        }

        #endregion logserviceAddWithType
        #region socialLogout 
        private static void socialLogout(string network) {
            GetCurrentActivity().Call("logoutCurrentUser", network);
        }
        #endregion socialLogout

        #region getSocialAuthorization
        /// <summary>
        /// The name "gplus" is routed to a separate Java method that takes no argument. Any other
        /// name, including null, goes to getSocialAuthorization with the name passed through.
        /// </summary>
        private static void getSocialAuthorization(string network) {
            if (network == "gplus") {
                GetCurrentActivity().Call("getGplusAuthorization");
            }
            else {
                GetCurrentActivity().Call("getSocialAuthorization", network);
            }
        }
        #endregion getSocialAuthorization

        #region getSocialAuthorizationStatus
        private static void getSocialAuthorizationStatus(string network) {
            GetCurrentActivity().Call("getSocialAuthorizationStatus", network);
        }
        #endregion getSocialAuthorizationStatus

        #region getSocialUserId
        private static void getSocialUserId(string network) {
            GetCurrentActivity().Call("getSocialUserId", network);
        }
        #endregion getSocialUserId

        #region getSocialUserName
        private static void getSocialUserName(string network) {
            GetCurrentActivity().Call("getSocialUserName", network);
        }
        #endregion getSocialUserName

        #region getSocialUserPicture
        private static void getSocialUserPicture(string network) {
            GetCurrentActivity().Call("getSocialUserPicture", network);
        }
        #endregion getSocialUserPicture

        #region getSocialFriendsList
        private static void getSocialFriendsList(string network) {
            GetCurrentActivity().Call("getSocialFriendsList", network);
        }
        #endregion getSocialFriendsList

        #region getSocialFriendPicture
        private static void getSocialFriendPicture(string network, string uid) {
        }
        #endregion getSocialFriendPicture

        #region removeUser
        private static void removeUser() {
        }
        #endregion removeUser

        #region registerOrLoginUser
        private static void registerOrLoginUser() {
        }
        #endregion registerOrLoginUser

        #region sendUserData
        private static void sendUserData(string data) {
        }
        #endregion sendUserData

        #region socialInviteFriends
        private static void socialInviteFriends(string network, string title, string message, string redirectUrl) {
            GetCurrentActivity().Call("socialInviteFriends", network, title, message, redirectUrl);
        }
        #endregion socialInviteFriends

        #region socialPostToWall
        private static void socialPostToWall(string network, string name, string caption, string description, string redirectUrl, string pictureUrl, bool ui) {
            GetCurrentActivity().Call("socialPostToWall", network, name, caption, description, redirectUrl, pictureUrl, ui);
        }
        #endregion socialPostToWall

        #region socialPostToWallSimple
        /// <summary>
        /// Forwards six arguments to Java, not five. A localised phrase looked up under
        /// "InviteFriendsTitle" is inserted between caption and text, so the Java parameter order
        /// is network, caption, phrase, text, redirect URL, picture URL. A failing phrase lookup
        /// throws before the native call is made.
        /// </summary>
        private static void socialPostToWallSimple(string network, string caption, string text, string redirectUrl, string pictureUrl) {
            GetCurrentActivity().Call("socialPostToWallSimple", network, caption, ModelGame.I.ServerData.GetPhrase("InviteFriendsTitle"), text, redirectUrl, pictureUrl);
        }
        #endregion socialPostToWallSimple

        #region socialClearCache
        private static void socialClearCache() {
        }
        #endregion socialClearCache

        #region facebookOpenURL
        /// <summary>
        /// Does not go through the activity. It opens the URL with Unity's Application.OpenURL.
        /// </summary>
        private static void facebookOpenURL(string url) {
            Application.OpenURL(url);
        }
        #endregion facebookOpenURL

        internal static void FacebookOpenURL(string url) {
            facebookOpenURL(url);
        }



        internal static string ServerUrl {
            get { return (getServerUrl()); }
        }

        /// <summary>
        /// Maps Unity's language enum onto four codes. Belarusian, Russian and Ukrainian give "ru",
        /// German gives "de" and French gives "fr". Everything else, including Unknown, falls back
        /// to "en".
        /// </summary>
        internal static string FilterLanguage(SystemLanguage lang) {
            switch (lang) {
                case SystemLanguage.Belarusian:
                case SystemLanguage.Russian:
                case SystemLanguage.Ukrainian:
                    return ("ru");

                case SystemLanguage.German:
                    return ("de");

                case SystemLanguage.French:
                    return ("fr");

                default:
                    return ("en");
            }
        }

        /// <summary>
        /// String counterpart of the enum overload, fed with the code from the Java getLanguage
        /// call. Comparisons are exact and case-sensitive, so "ru" stays "ru" but "RU" or "ru_RU"
        /// fall through to "en", and so does null. This overload also maps "kk" to "ru".
        /// </summary>
        internal static string FilterLanguage(string lang) {
            if (lang == "be" || lang == "ru" || lang == "kk" || lang == "uk") {
                return ("ru");
            } else if (lang == "de") {
                return ("de");
            } else if (lang == "fr") {
                return ("fr");
            }
            return ("en");
        }

        /// <summary>
        /// Cache for Language, null until the first read.
        /// </summary>
        private static string _Language = null;

        /// <summary>
        /// Asks the activity for its language on first read and caches the filtered code.
        /// FilterLanguage never returns null or empty, so after one successful read the native call
        /// is not repeated. If the Call throws, the exception reaches the caller and the cache
        /// stays empty. Example: native "uk" is logged, filtered to "ru", stored, and returned on
        /// every later read.
        /// </summary>
        internal static string Language {
            get {
                if (String.IsNullOrEmpty(_Language)) {
                    var nativeLang = GetCurrentActivity().Call<string>("getLanguage");
                    Utils.Log("Native language: " + nativeLang);
                    _Language = FilterLanguage(nativeLang);
                    Utils.Log("Language: " + _Language);
                }
                return (_Language);
            }
        }
        #region GetOwnerId +++

        /// <summary>
        /// Returns the activity's account name and turns a null result into an empty string, so
        /// callers can compare or concatenate without a null check. Exceptions from the Call are
        /// not caught.
        /// </summary>
        internal static string GetOwnerId() {
            var ownerId = GetCurrentActivity().Call<string>("getAccountName");
            if (ownerId == null) {
                ownerId = String.Empty;
            }
            return (ownerId);
        }
        #endregion GetOwnerId

        #region +++ getUDID
        private static String getUDID() {
            var result = GetCurrentActivity().Call<string>("getUDID");
            return (result);
        }
        #endregion getUDID

        #region registerOrLoginUserWithId
        /// <summary>
        /// Sends the id to the activity's registerOrLoginUserWithId. The internal wrapper below
        /// adds no error handling.
        /// </summary>
        private static void registerOrLoginUserWithId(String id) {
            GetCurrentActivity().Call("registerOrLoginUserWithId", id);
        }

        internal static void RegisterOrLoginUserWithId(string id) {
            registerOrLoginUserWithId(id);
        }
        #endregion registerOrLoginUserWithId

        #region CheckUDID
        /// <summary>
        /// Cache for DeviceId. The getter tests IsNullOrEmpty, so a null or empty id from the
        /// activity is not kept. The native call is repeated on each read until a non-empty value
        /// arrives.
        /// </summary>
        private static string _DeviceId = null;

        /// <summary>
        /// Exceptions from getUDID are not caught here and reach the caller.
        /// </summary>
        internal static string DeviceId {
            get {
                if (String.IsNullOrEmpty(_DeviceId)) {
                    _DeviceId = getUDID();
                }
                return (_DeviceId);
            }
        }
        #endregion CheckUDID

        #region SocialClearCache

        internal static void SocialClearCache() {
            try {
                socialClearCache();
            } catch (Exception ex) {
                Debug.LogError(ex);
            }
        }
        #endregion SocialClearCache

        #region WriteLog

        internal static void WriteLog(int logservType, int code, int resourceType, int reference, int amount, int currentAmount, String description) {
            try {
                logserviceAddWithType(logservType, code, resourceType, reference, amount, currentAmount, description);
            } catch (Exception ex) {
                Utils.Log("LogServiceAdd failed", logservType, code, resourceType, reference, amount, currentAmount, ex.Message);
            }
        }
        #endregion WriteLog

        #region getSvnRevision
        /// <summary>
        /// Reads the package's integer version code from the activity and returns it as decimal
        /// text, e.g. 1234 becomes "1234".
        /// </summary>
        private static string getSvnRevision() {
            int version = GetCurrentActivity().Call<int>("getPackageVersionCode");
            return (version.ToString());
        }
        #endregion getSvnRevision

        #region getBuildVersion
        /// <summary>
        /// Returns the same value as getSvnRevision. BuildVersion and SvnRevision therefore report
        /// the same number but keep separate caches.
        /// </summary>
        private static string getBuildVersion() {
            return (getSvnRevision());
        }
        #endregion getBuildVersion

        /// <summary>
        /// Cache for BuildVersion. Null means not yet fetched.
        /// </summary>
        private static string _versionCache = null;
        /// <summary>
        /// Fetches once and caches the result. A failure stores an empty string, which is not null,
        /// so after one failed attempt the getter keeps returning "" without retrying. The DeviceId
        /// and Country caches differ: they retry on empty.
        /// </summary>
        internal static string BuildVersion {
            get {
                try {
                    if (_versionCache == null) {
                        _versionCache = getBuildVersion();
                    }
                } catch (Exception) {
                    _versionCache = String.Empty;
                }
                return (_versionCache);
            }
        }

        /// <summary>
        /// Cache for SvnRevision. It follows the same rule as BuildVersion: the first success or
        /// the first failure is final.
        /// </summary>
        private static string _svnRevisionCache = null;
        internal static string SvnRevision {
            get {
                try {
                    if (_svnRevisionCache == null) {
                        _svnRevisionCache = getSvnRevision();
                    }
                } catch (Exception) {
                    _svnRevisionCache = String.Empty;
                }
                return (_svnRevisionCache);
            }
        }


        #region addMetricWithId
        /// <summary>
        /// Sends four ints to the activity's addMetric method, in the order id, value, level,
        /// object id.
        /// </summary>
        private static void addMetricWithId(int metricId, int value, int level, int objectId) {
            GetCurrentActivity().Call("addMetric", metricId, value, level, objectId);
        }

        internal static int _metricsCounter {
            get { return 0; }
            set { }
        }

        /// <summary>
        /// Any exception from the native call is swallowed without logging, so a lost metric leaves
        /// no trace.
        /// </summary>
        internal static void AddMetricWithId(int metricId, int value, int level, int objectId) {
            try {
                _metricsCounter++;
                addMetricWithId(metricId, value, level, objectId);
            } catch (Exception) {
            }
        }
        #endregion addMetricWithId

        #region
        /// <summary>
        /// Calls cancelLocalPush with the same id before showLocalPush, so an earlier pending
        /// notification under that id is cancelled first. If the cancel throws, the show is skipped
        /// and only a warning is logged. afterSeconds, e.g. 3600, is passed through unchanged.
        /// </summary>
        internal static void ShowLocalPush(string message, string notificationId, int afterSeconds) {
            try {
                Utils.Log("ShowLocalPush", message, notificationId, afterSeconds);
                cancelLocalPush(notificationId);
                showLocalPush(message, notificationId, afterSeconds);
            } catch (Exception ex) {
                Utils.LogWarning("ShowLocalPush failed", message, notificationId, afterSeconds, ex.Message);
            }
        }

        /// <summary>
        /// Cancels by id alone. Failures are logged as warnings with the id.
        /// </summary>
        internal static void CancelLocalPush(string notificationId) {
            try {
                Utils.Log("CancelLocalPush", notificationId);
                cancelLocalPush(notificationId);
            } catch (Exception ex) {
                Utils.LogWarning("CancelLocalPush failed", notificationId, ex.Message);
            }
        }

        /// <summary>
        /// Triggers the activity's getNotificationList. Nothing is returned here, and failures are
        /// swallowed without a log.
        /// </summary>
        internal static void GetNotificationList() {
            try {
                getNotificationList();
            } catch (Exception) {
            }
        }

        private static void getNotificationList() {
            GetCurrentActivity().Call("getNotificationList");
        }

        #endregion

        #region showLocalPush
        private static void showLocalPush(string message, string notificationId, int afterSeconds) {
            GetCurrentActivity().Call("showLocalPush", message, notificationId, afterSeconds);
        }
        #endregion showLocalPush

        #region cancelLocalPush
        private static void cancelLocalPush(string notificationId) {
            GetCurrentActivity().Call("cancelLocalPush", notificationId);
        }
        #endregion cancelLocalPush

        #region getNotificationMessage
        /// <summary>
        /// Returns the id itself as the message.
        /// </summary>
        private static string getNotificationMessage(string notificationId) {
            return (notificationId);
        }

        /// <summary>
        /// The catch also falls back to the id, so the caller receives notificationId on both
        /// paths.
        /// </summary>
        public static string GetNotificationMessage(string notificationId) {
            string result;
            try {
                result = getNotificationMessage(notificationId);
            } catch (Exception) {
                result = notificationId;
            }
            return (result);
        }
        #endregion getNotificationMessage

        /// <summary>
        /// True between a successful playVideo call and OnPlayMovieFinish. While it is true,
        /// further movie requests are ignored.
        /// </summary>
        private static bool _PlayingMovie = false;

        /// <summary>
        /// The lang argument is only logged; only videoId reaches Java. The flag is set after the
        /// Call, so a throwing Call leaves it false and a later request can try again.
        /// </summary>
        private static void _PlayMovie(string videoId, string lang) {
            if (_PlayingMovie) return;

            Utils.Log("_PlayMovie", videoId, lang);
            GetCurrentActivity().Call("playVideo", videoId);
            _PlayingMovie = true;
        }

        /// <summary>
        /// Ignored unless a movie was started, so a stray or repeated finish does not resume the
        /// game twice. The game is resumed through ModelGame before the flag is cleared. If the
        /// resume throws, the flag stays true and PlayMovie requests are ignored until a finish
        /// succeeds.
        /// </summary>
        public static void OnPlayMovieFinish() {
            if (!_PlayingMovie) return;

            Utils.Log("OnPlayMovieFinish");
            ModelGame.I.ResumeUnityAfterVideo();
            _PlayingMovie = false;
        }

        /// <summary>
        /// Reads Language first, which may itself make a native call on first use. Failures from
        /// that read and from playVideo are both caught here.
        /// </summary>
        internal static void PlayMovie(string name) {
            try {
                _PlayMovie(name, Language);
            } catch (Exception ex) {
                Utils.LogWarning("_PlayMovie FAILED", name, ex.Message);
            }
        }
        #endregion ANDROID ObdeLor admob methods

        #region ObdeLorReportAchievement
        /// <summary>
        /// Fetches a storage object from the activity and calls its ReportAchievement with the
        /// identifier, so each report costs two native calls.
        /// </summary>
        private static void ObdeLorReportAchievement(string identifier) {
            var storage = GetCurrentActivity().Call<AndroidJavaObject>("getStorage");
            storage.Call("ReportAchievement", identifier);
        }
        /// <summary>
        /// Reports a level achievement only when a local save exists and the level is above the
        /// highest one already reported. That highest level is kept in ModelGame.I.Values under
        /// "lastReportLevel", default 0. Example: with 4 stored, currentLevel 5 reports "Level_5"
        /// and stores 5; a second call with 5, or one with 3, does nothing. The value is stored
        /// only after the report returns, so a throwing report leaves it unchanged and reaches the
        /// caller.
        /// </summary>
        public static void ReportCurrentLevel(int currentLevel) {
            if (!ModelGame.I.ExistsLocalSaveGame()) return;

            var key = "lastReportLevel";
            var lastReportLevel = ModelGame.I.Values.Get<int>(key, 0);
            if (lastReportLevel < currentLevel) {
                ObdeLorReportAchievement(String.Format("Level_{0}", currentLevel));
                ModelGame.I.Values.Set<int>(key, currentLevel);
            }
        }
        #endregion ObdeLorReportAchievement

        private static IEnumerator FakeWaitResults(float period, ActionD onFinished) {
            yield return new WaitForSeconds(period);
            onFinished();
        }

        private static void ParsePrefixQueryResult(byte[] bytes, int length, ActionD<string[]> onResult) {
            try {
                if (length > 0) {
                    var s = System.Text.Encoding.UTF8.GetString(bytes, 0, length);
                    if (s.Length > 0) {
                        var parts = s.Split(new string[] { "|||" }, StringSplitOptions.RemoveEmptyEntries);
                        onResult(parts);
                        return;
                    }
                }
            } catch (Exception) {
            }
            onResult.Invoke(null);
        }

        /// <summary>
        /// Delegates the prefix query to GoogleDrive.Query. On error the callback receives null, so
        /// callers must treat null as no keys available.
        /// </summary>
        internal static void GetCloudKeysWithPrefix(string prefix, ActionD<string[]> onResult, bool forceOldMode = false) {
            GoogleDrive.Query(prefix, onResult
                    , (Exception err) => {
                        onResult.Invoke(null);
                    }, forceOldMode);
        }

        internal static void GetCloudDirectoryKeysWithPrefix(string prefix, ActionD<string[]> onResult) {
            onResult.Invoke(null);
        }

        /// <summary>
        /// Asks the activity to register its cloud storage. There is no exception handling.
        /// </summary>
        internal static void RegisterIcloud() {
            GetCurrentActivity().Call("registerCloud");

        }

        internal static void RegisterIcloudDirectory() {

        }

        /// <summary>
        /// Reads through GoogleDrive.Read. On error the callback receives length 0 and null bytes,
        /// so a zero length tells the caller that no data arrived.
        /// </summary>
        internal static void GetBytesFromIcloudForKey(string key, int size, ActionD<int, byte[]> onResult, bool forceOldMode = false) {
            GoogleDrive.Read(key, size, onResult
                    , (Exception err) => {
                        onResult.Invoke(0, null);
                    }, forceOldMode);

        }

        internal static void GetBytesFromIcloudDirectoryForKey(string key, int size, ActionD<int, byte[]> onResult) {
            onResult.Invoke(0, null);
        }

        internal static string GetStringFromIcloudForKey(string key) {
            return (null);
        }

        internal static string GetStringFromIcloudDirectoryForKey(string key) {
            return (null);
        }

        /// <summary>
        /// Writes the payload two ways. First the bytes are LZMA-compressed with LzmaEx,
        /// Base64-encoded and committed through a new ObdeLorStorage with empty success and error
        /// callbacks, so that outcome is not reported. Then the raw bytes and suffix go to
        /// GoogleDrive.Write, whose error path also invokes onResult, so the callback alone does
        /// not show success. An exception in compression or commit stops the GoogleDrive write.
        /// </summary>
        internal static void WriteBytesToIcloudForKey(string key, byte[] bytes, ActionD onResult, string suffix = "") {
            var stor = new ObdeLorStorage();
            string data = System.Convert.ToBase64String(LzmaEx.ApplyLzma(bytes));
            stor.CommitAndResolveSave(data, String.Empty,
                                      () => { },
                                      (string error) => { });

            GoogleDrive.Write(key, bytes, suffix, onResult, (err) => {
                onResult.Invoke();
            });
        }

        internal static void WriteBytesToIcloudDirectoryForKey(string key, byte[] bytes, ActionD onResult) {
            onResult.Invoke();
        }

        internal static void WriteStringToIcloudForKey(string key, string data) {
        }

        internal static void WriteStringToIcloudDirectoryForKey(string key, string data) {

        }

        internal static void DeleteIcloudKey(string key) {

        }

        internal static void RemoveFromIcloudDirectoryByKey(string key) {

        }

        private static string getUnityConfigFileContent(string fileName) {
            return (String.Empty);
        }

        internal static string GetDocumentsFileText(string fileName) {
            return (String.Empty);
        }

        internal static string GetIniFileText() {
            return (String.Empty);
        }
        #region SocialLogout
        /// <summary>
        /// Failures are swallowed with no log. The social wrappers below log a warning instead.
        /// </summary>
        public static void SocialLogout(string network) {
            try {
                socialLogout(network);
            } catch (Exception) {
            }
        }
        #endregion SocialLogout

        #region GetSocialAuthorization
        public static void GetSocialAuthorization(string network) {
            try {
                getSocialAuthorization(network);
            } catch (Exception ex) {
                Utils.LogWarning("GetSocialAuthorization failed", ex.Message);
            }
        }
        #endregion GetSocialAuthorization

        #region GetSocialAuthorizationStatus
        /// <summary>
        /// The social wrappers from here on log only the exception message, so the network argument
        /// does not appear in the warning.
        /// </summary>
        public static void GetSocialAuthorizationStatus(string network) {
            try {
                getSocialAuthorizationStatus(network);
            } catch (Exception ex) {
                Utils.LogWarning("GetSocialAuthorizationStatus failed", ex.Message);
            }
        }

        /// <summary>
        /// Status codes shared with the Java side through getGplusAuthorizationStatus and
        /// SetSocialCurrentAuthorizationStatus. They are public static fields, not constants, so
        /// code can reassign them at runtime.
        /// </summary>
        public static int SOCIAL_AUTH_STATUS_ANAVAILABLE = -1;
        public static int SOCIAL_AUTH_STATUS_NOT_CONNECTED = 0;
        public static int SOCIAL_AUTH_STATUS_CONNECTING = 1;
        public static int SOCIAL_AUTH_STATUS_CONNECTED = 2;
        public static int SOCIAL_AUTH_STATUS_SUSPENDED = 3;
        public static int SOCIAL_AUTH_STATUS_ERROR = 4;

        /// <summary>
        /// Last known status per network name. Both the gplus query below and
        /// SetSocialCurrentAuthorizationStatus write to it.
        /// </summary>
        private static Dictionary<string, int> _authStatuses = new Dictionary<string, int>();
        /// <summary>
        /// Only "gplus" is queried live, and its result is stored and returned. Any other name, or
        /// a failed native call, returns SOCIAL_AUTH_STATUS_ANAVAILABLE (-1) without reading the
        /// dictionary. Statuses stored by the setter for other networks are therefore not returned
        /// here.
        /// </summary>
        internal static int GetSocialCurrentAuthorizationStatus(string api) {
            try {
                if (api == "gplus") {
                    _authStatuses[api] = GetCurrentActivity().Call<int>("getGplusAuthorizationStatus");
                    return (_authStatuses[api]);
                }
            } catch (Exception) {
            }
            return (SOCIAL_AUTH_STATUS_ANAVAILABLE);
        }

        /// <summary>
        /// Inserts or overwrites the status for the network, logs it, and publishes an
        /// AuthorizationStatusEvent on CommandsStreams.External. A null api makes ContainsKey throw
        /// before anything is published.
        /// </summary>
        internal static void SetSocialCurrentAuthorizationStatus(string api, int status) {
            if (!_authStatuses.ContainsKey(api)) {
                _authStatuses.Add(api, status);
            } else {
                _authStatuses[api] = status;
            }
            Utils.Log("SetSocialCurrentAuthorizationStatus, api: " + api + ", status: " + status);
            CommandsStreams.External.OnNext(new global::Evolution.Protocols.External.AuthorizationStatusEvent(api, status));
        }
        #endregion GetSocialAuthorizationStatus

        #region GetSocialUserId
        public static void GetSocialUserId(string network) {
            try {
                getSocialUserId(network);
            } catch (Exception ex) {
                Utils.LogWarning("GetSocialUserId failed", ex.Message);
            }
        }
        #endregion GetSocialUserId

        #region GetSocialAccessToken
        public static void GetSocialAccessToken(string network) {
            try {
                getSocialAccessToken(network);
            } catch (Exception ex) {
                Utils.LogWarning("getSocialAccessToken failed", ex.Message);
            }
        }
        #endregion GetSocialAccessToken

        #region GetSocialAccessSecret
        public static void GetSocialAccessSecret(string network) {
            try {
                getSocialAccessSecret(network);
            } catch (Exception ex) {
                Utils.LogWarning("getSocialAccessSecret failed", ex.Message);
            }
        }
        #endregion GetSocialAccessSecret

        #region GetSocialUserPicture
        public static void GetSocialUserPicture(string network) {
            try {
                getSocialUserPicture(network);
            } catch (Exception ex) {
                Utils.LogWarning("GetSocialUserPicture failed", ex.Message);
            }
        }
        #endregion GetSocialUserPicture

        #region GetSocialFriendsList
        public static void GetSocialFriendsList(string network) {
            try {
                getSocialFriendsList(network);
            } catch (Exception ex) {
                Utils.LogWarning("GetSocialFriendsList failed", ex.Message);
            }
        }
        #endregion GetSocialFriendsList

        #region GetSocialFriendPicture
        public static void GetSocialFriendPicture(string network, string uid) {
            try {
                getSocialFriendPicture(network, uid);
            } catch (Exception ex) {
                Utils.LogWarning("GetSocialFriendPicture failed", ex.Message);
            }
        }
        #endregion GetSocialFriendPicture

        #region RemoveUser
        public static void RemoveUser() {
            try {
                removeUser();
            } catch (Exception ex) {
                Utils.LogWarning("RemoveUser failed", ex.Message);
            }
        }
        #endregion RemoveUser

        #region RegisterOrLoginUser
        public static void RegisterOrLoginUser() {
            try {
                registerOrLoginUser();
            } catch (Exception ex) {
                Utils.LogWarning("RegisterOrLoginUser failed", ex.Message);
            }
        }
        #endregion RegisterOrLoginUser


        #region SendUserData
        public static void SendUserData(string data) {
            try {
                sendUserData(data);
            } catch (Exception ex) {
                Utils.LogWarning("SendUserData FAILED", ex.Message);
            }
        }
        #endregion SendUserData

        #region SocialInviteFriends
        public static void SocialInviteFriends(string network, string title, string message, string redirectUrl) {
            try {
                socialInviteFriends(network, title, message, redirectUrl);
            } catch (Exception ex) {
                Utils.LogWarning("SocialInviteFriends FAILED", ex.Message);
            }
        }
        #endregion SocialInviteFriends

        #region SocialPostToWall
        public static void SocialPostToWall(string network, string name, string caption, string description, string redirectUrl, string pictureUrl, bool ui) {
            try {
                socialPostToWall(network, name, caption, description, redirectUrl, pictureUrl, ui);
            } catch (Exception ex) {
                Utils.LogWarning("SocialPostToWall FAILED", ex.Message);
            }
        }
        #endregion SocialPostToWall

        #region SocialPostToWallSimple
        public static void SocialPostToWallSimple(string network, string caption, string text, string redirectUrl, string pictureUrl) {
            try {
                socialPostToWallSimple(network, caption, text, redirectUrl, pictureUrl);
            } catch (Exception ex) {
                Utils.LogWarning("socialPostToWallSimple FAILED", ex.Message);
            }
        }
        #endregion SocialPostToWallSimple

        #region SocialInvalidateFriends
        /// <summary>
        /// Does not touch the activity. It publishes a UsersEvent of type Invalidate with an empty
        /// payload on CommandsStreams.External.
        /// </summary>
        public static void SocialInvalidateFriends() {
            CommandsStreams.External.OnNext(new global::Evolution.Protocols.External.UsersEvent(global::Evolution.Protocols.External.UsersEvent.EventTypeE.Invalidate, string.Empty));
        }
        #endregion SocialInvalidateFriends

        #region bankReady
        private static void bankReady() {
        }
        #endregion bankReady

        #region closePayment
        private static void closePayment(string productInfo) {
            GetCurrentActivity().Call("closePayment", productInfo);
        }
        #endregion closePayment

        #region getProductsInfo
        private static void getProductsInfo(string productsInfo) {
            GetCurrentActivity().Call("getProductsInfo", productsInfo);
        }
        #endregion getProductsInfo

        #region buyProduct
        private static void buyProduct(string sku) {
            GetCurrentActivity().Call("buyProduct", sku);
        }
        #endregion buyProduct

        #region RestoreTransaction
        private static void restoreTransaction() {
            GetCurrentActivity().Call("restoreTransaction");
        }
        #endregion RestoreTransaction

        #region ClosePayment
        /// <summary>
        /// ClosePayment, BuyProduct, GetProductsInfo and RestoreTransaction add no try/catch, so
        /// native failures reach the caller, unlike the social wrappers above.
        /// </summary>
        public static void ClosePayment(string id) {
            closePayment(id);
        }
        #endregion ClosePayment

        #region BuyProduct
        public static void BuyProduct(string id) {
            buyProduct(id);
        }
        #endregion BuyProduct

        #region GetProductsInfo
        public static void GetProductsInfo(string productsInfo) {
            getProductsInfo(productsInfo);
        }
        #endregion GetProductsInfo

        #region RestoreTransaction
        public static void RestoreTransaction() {
            restoreTransaction();
        }
        #endregion RestoreTransaction

        #region BankReady
        public static void BankReady() {
            try {
                bankReady();
            } catch (Exception) {
            }
        }
        #endregion BankReady

        #region getServerTime
        private static int getServerTime() {
            return GetCurrentActivity().Call<int>("getServerTime");
        }
        #endregion getServerTime

        #region GetServerTimeUtc
        internal static int GetServerTimeUtc() {
            return (-1);
        }
        #endregion GetServerTimeUtc

        #region showRateItWindow
        private static void showRateItWindow(string rateUrl, string localizationAlert, string localizationFeedback, bool isShowFeedback) {
            GetCurrentActivity().Call("showRateItWindow", rateUrl, localizationAlert, localizationFeedback, isShowFeedback);
        }
        #endregion showRateItWindow

        #region showFeedbackWindow
        private static void showFeedbackWindow(string msg, bool isSubject) {
            GetCurrentActivity().Call("showFeedbackWindow", msg, isSubject);
        }
        #endregion showFeedbackWindow

        #region tapjoyEngagementComplete
        private static void tapjoyEngagementComplete(string engagementId) {
            TapjoyPlugin.ActionComplete(engagementId);
        }
        #endregion tapjoyEngagementComplete


        /// <summary>
        /// Toggle that makes ShowRateItWindow act only on every second call.
        /// </summary>
        internal static bool ShowRateItWindowCalled = false;

        /// <summary>
        /// Alternates on each call. A call that finds the flag false only sets it and returns; the
        /// next call clears it and shows the window. Example: of calls 1 to 4, calls 2 and 4 show
        /// it. Nothing is shown when the rate URL is null or empty, but the toggle still flips.
        /// Failures reach the caller.
        /// </summary>
        internal static void ShowRateItWindow() {
            if (!ShowRateItWindowCalled) {
                ShowRateItWindowCalled = true;
                return;
            }
            ShowRateItWindowCalled = false;

            var url = ModelGame.I.ServerData.Settings.AndroidRateUrl;
            if (!string.IsNullOrEmpty(url)) {
                // Sends the rate texts and the support texts as two "|||"-joined strings, with the
                // feedback option set to true.
                showRateItWindow(url,
                    GetRateWindowText(),
                    GetSupportWindowText(),
                    true);
            }
        }

        /// <summary>
        /// Null or empty ids are dropped before the plugin's ActionComplete is called.
        /// </summary>
        internal static void TapjoyEngagementComplete(string engagementId) {
            if (!string.IsNullOrEmpty(engagementId)) {
                tapjoyEngagementComplete(engagementId);
            }
        }

        #region unityReadyToReceiveBonusesFromMRGS
        private static void unityReadyToReceiveBonusesFromMRGS() {
            GetCurrentActivity().Call("setIsReadyServerData");
        }
        #endregion unityReadyToReceiveBonusesFromMRGS

        #region unityBonusesFromMRGSReceived
        /// <summary>
        /// Passes the id to the activity's setBonusInformerData. Neither this nor the ready notice
        /// above catches exceptions.
        /// </summary>
        private static void unityBonusesFromMRGSReceived(string id) {
            GetCurrentActivity().Call("setBonusInformerData", id);
        }
        #endregion unityBonusesFromMRGSReceived

        #region UnityReadyToReceiveBonusesFromMRGS
        internal static void UnityReadyToReceiveBonusesFromMRGS() {
            unityReadyToReceiveBonusesFromMRGS();
        }
        #endregion UnityReadyToReceiveBonusesFromMRGS

        #region UnityBonusesFromMRGSReceived
        internal static void UnityBonusesFromMRGSReceived(string id) {
            unityBonusesFromMRGSReceived(id);
        }
        #endregion UnityBonusesFromMRGSReceived

        #region CodeedUnityFunctions
        /// <summary>
        /// Sends the support texts with isSubject false. Failures are swallowed without a log.
        /// </summary>
        internal static void ShowFeedbackWindow() {
            try {
                showFeedbackWindow(GetSupportWindowText(), false);
            } catch (Exception) {
            }
        }

        /// <summary>
        /// Ten phrase ids, joined in this fixed order. The order here is the order of texts in the
        /// string Java receives, so reordering ids changes which text lands in which slot.
        /// </summary>
        private static string GetSupportWindowText() {
            return (GetPhrases(
                "SupportSendFeedback",
                "SupportTextTitle",
                "SupportTextEmail",
                "SupportTextSubject",
                "SupportTextBody",
                "SupportTextSendButton",
                "FeedbackEmailErrorTitle",
                "FeedbackEmailErrorText",
                "Ok",
                "FeedbackEmailSended"));
        }

        /// <summary>
        /// Four rate-window phrases, joined the same way and in this order.
        /// </summary>
        private static string GetRateWindowText() {
            return (GetPhrases(
                "RateTextTitle",
                "RateTextRait",
                "RateTextFeedback",
                "RateTextCancel"
                ));
        }

        /// <summary>
        /// Joins the looked-up phrases with "|||" between them and no trailing delimiter. A null or
        /// empty phrase becomes a single space, so each id keeps a non-empty slot and a split that
        /// drops empty entries still yields one part per id. Example: ids A, B, C with B missing
        /// give "textA||| |||textC". No ids give "".
        /// </summary>
        private static string GetPhrases(params string[] phrases) {
            var delim = "|||";
            var sd = ModelGame.I.ServerData;
            Func<string, string> getSafePhrase = (id) => {
                var phrase = sd.GetPhrase(id);
                return (!String.IsNullOrEmpty(phrase) ? phrase : " ");
            };
            var sb = new StringBuilder(512);
            bool isFirst = true;
            foreach (var phraseId in phrases) {
                if (!isFirst) {
                    sb.Append(delim);
                }
                sb.Append(getSafePhrase(phraseId));
                isFirst = false;
            }
            return (sb.ToString());
        }

        #endregion CodeedUnityFunctions

        #region initAdman
        private static void initAdman(String localizeName) {
            GetCurrentActivity().Call("initAdman", localizeName);
        }
        #endregion initAdman
        #region admanStartShow
        private static void admanStartShow() {
            GetCurrentActivity().Call("openShowCase");
        }
        #endregion admanStartShow

        #region getAdmanStatus
        private static int getAdmanStatus() {
            return GetCurrentActivity().Call<int>("getAdmanStatus");
        }
        #endregion getAdmanStatus

        #region completeAdManLazyInit
        private static void completeAdManLazyInit() {
            GetCurrentActivity().Call("completeAdManLazyInit");
        }
        #endregion completeAdManLazyInit

        #region admanFullscreen
        private static void admanFullscreen() {
            GetCurrentActivity().Call("admanFullscreen");
        }
        #endregion admanFullscreen

        /// <summary>
        /// Set before the native call, so completeAdManLazyInit is attempted at most once per
        /// process even if it throws. The exception is not caught here.
        /// </summary>
        private static bool _calledCompleteAdManLazyInit = false;
        internal static void CompleteAdManLazyInit() {
            if (!_calledCompleteAdManLazyInit) {
                _calledCompleteAdManLazyInit = true;
                completeAdManLazyInit();
            }
        }

        /// <summary>
        /// Set before initAdman runs, so a failure is logged once and never retried.
        /// </summary>
        internal static bool InitObdeLorAdmanCalled = false;

        /// <summary>
        /// The window title comes from the phrase "ObdeLorShowWindow". A failed lookup is caught
        /// and logged like a native failure, and it also leaves the flag set.
        /// </summary>
        internal static void InitObdeLorAdman() {
            try {
                if (!InitObdeLorAdmanCalled) {
                    InitObdeLorAdmanCalled = true;
                    initAdman(ModelGame.I.ServerData.GetPhrase("ObdeLorShowWindow"));
                }
            } catch (Exception ex) {
                Debug.LogError(ex.Message);
            }
        }

        /// <summary>
        /// Calls openShowCase on every invocation. Unlike InitObdeLorAdman there is no once-guard,
        /// and nothing here checks that initialisation has happened.
        /// </summary>
        internal static void ObdeLorAdmanShow() {
            try {
                admanStartShow();
            } catch (Exception ex) {
                Debug.LogError(ex.Message);
            }
        }

        internal static void ObdeLorAdmanFullscreen() {
            try {
                admanFullscreen();
            } catch (Exception ex) {
                Debug.LogError(ex.Message);
            }
        }

        #region getGUID
        /// <summary>
        /// Generated locally with System.Guid, not by the activity. Each call yields a new value in
        /// the default hyphenated 36-character form.
        /// </summary>
        private static string getGUID() {
            return (System.Guid.NewGuid().ToString());
        }
        #endregion getGUID

        internal static string GenGUID() {
            return (getGUID());
        }

        #region getCountry
        private static string getCountry() {
            return (GetCurrentActivity().Call<string>("getCountry"));
        }
        #endregion

        /// <summary>
        /// Cache for Country, with the same rule as DeviceId: a null or empty country is not kept,
        /// and the activity is asked again on the next read.
        /// </summary>
        private static string _country = null;
        internal static string Country {
            get {
                if (string.IsNullOrEmpty(_country)) {
                    _country = getCountry();
                }
                return (_country);
            }
        }

        #region sendHandleException
        private static void sendHandleException(string msg, string tag) {
        }
        #endregion sendHandleException

        internal static void SendExceptionToServer(string msg, string tag = "") {
            try {
                if (!String.IsNullOrEmpty(msg)) {
                    sendHandleException(msg, tag);
                }
            } catch (Exception) {
            }
        }

        #region facebookRegistrationComplete
        private static void facebookRegistrationComplete() {
            GetCurrentActivity().Call("facebookRegistrationComplete");
        }
        #endregion facebookRegistrationComplete

        #region facebookTutorialComplete
        private static void facebookTutorialComplete() {
            GetCurrentActivity().Call("facebookTutorialComplete");
        }
        #endregion facebookTutorialComplete

        #region facebookCheckGifts
        private static void facebookCheckGifts() {
            GetCurrentActivity().Call("checkFacebookRequest");
        }
        #endregion facebookCheckGifts

        #region facebookSilentLogin
        private static void facebookSilentLogin() {
        }
        #endregion facebookSilentLogin

        #region facebookLoadRequest
        private static void facebookLoadRequest(string requestID) {
            GetCurrentActivity().Call("getFacebookRequestData", requestID);
        }
        #endregion facebookLoadRequest

        #region facebookDeleteRequest
        private static void facebookDeleteRequest(string requestID) {
            GetCurrentActivity().Call("removeFacebookRequest", requestID);
        }
        #endregion facebookDeleteRequest

        #region facebookSendGift
        private static void facebookSendGift(string objectID, int giftsLimit, string excludeUsersIds, string suggestionsUsersIds, string data, string title, string message, string limitErrorTitle, string limitErrorDescription) {
            GetCurrentActivity().Call("sendFacebookRequest", objectID, giftsLimit, excludeUsersIds, suggestionsUsersIds, data, title, message);
        }
        #endregion facebookSendGift

        /// <summary>
        /// Turns both id arrays into strings with Utils.ParamsToString, an empty default and a
        /// comma separator, before the native call. There is no exception handling.
        /// </summary>
        internal static void FacebookSendGift(string objectID, int giftsLimit, string[] excludeUsersIds, string[] suggestionsUsersIds, string data, string title, string message, string limitErrorTitle, string limitErrorDescription) {
            string excludedStr = Utils.ParamsToString(excludeUsersIds, String.Empty, ",");
            string suggestedStr = Utils.ParamsToString(suggestionsUsersIds, string.Empty, ",");
            facebookSendGift(objectID, giftsLimit, excludedStr, suggestedStr, data, title, message, limitErrorTitle, limitErrorDescription);
        }

        public static void FacebookSilentLogin() {
            facebookSilentLogin();
        }
        internal static void FacebookRegistrationComplete() {
            facebookRegistrationComplete();
        }

        internal static void FacebookTutorialComplete() {
            facebookTutorialComplete();
        }

        internal static void FacebookCheckGifts() {
            facebookCheckGifts();
        }

        /// <summary>
        /// Request ids go to the Java getFacebookRequestData and removeFacebookRequest methods
        /// respectively. Neither wrapper catches exceptions.
        /// </summary>
        internal static void FacebookLoadRequest(string requestID) {
            facebookLoadRequest(requestID);
        }

        internal static void FacebookDeleteGiftRequest(string requestID) {
            facebookDeleteRequest(requestID);
        }
        #region Social

        /// <summary>
        /// Numeric values matter only where ints are cast to this enum. GetAchievementId maps each
        /// member to a fixed id string, and ResetAllAchievements walks all ten.
        /// </summary>
        public enum Achievements {
            Fighter = 0,
            Terraforming = 1,
            Scientist = 2,
            Officer = 3,
            Builder = 4,
            Anomalies = 5,
            Conqueror = 6,
            Collector = 7,
            Hacker = 8,
            Robber = 9
        }

        /// <summary>
        /// Both this and ShowLeaderboard open native screens through the activity with no arguments
        /// and no error handling.
        /// </summary>
        public static void ShowAchievements() {
            GetCurrentActivity().Call("showAchievements");
        }

        public static void ShowLeaderboard() {
            GetCurrentActivity().Call("showLeaderboard");
        }
        /// <summary>
        /// Returns the id string for each named member. An int outside 0 to 9 cast to Achievements
        /// reaches the default branch and yields an empty string, which the callers below still
        /// send to the activity.
        /// </summary>
        static string GetAchievementId(Achievements ach) {
            switch (ach) {
                case Achievements.Fighter:
                    return "ACHIEVEMENT_FIGHTER_ID";
                case Achievements.Builder:
                    return "ACHIEVEMENT_BUILDER_ID";
                case Achievements.Scientist:
                    return "ACHIEVEMENT_SCIENTIST_ID";
                case Achievements.Conqueror:
                    return "ACHIEVEMENT_CONQUEROR_ID";
                case Achievements.Officer:
                    return "ACHIEVEMENT_OFFICER_ID";
                case Achievements.Terraforming:
                    return "ACHIEVEMENT_TERRAFORMING_ID";
                case Achievements.Anomalies:
                    return "ACHIEVEMENT_ANOMALIES_ID";
                case Achievements.Collector:
                    return "ACHIEVEMENT_COLLECTOR_ID";
                case Achievements.Hacker:
                    return "ACHIEVEMENT_HACKER_ID";
                case Achievements.Robber:
                    return "ACHIEVEMENT_ROBBER_ID";
                default:
                    break;
            }
            return string.Empty;
        }

        /// <summary>
        /// Unlock, increment and reset each send the id string from GetAchievementId. Increment
        /// sends no step count.
        /// </summary>
        public static void UnlockAchievement(Achievements ach) {
            GetCurrentActivity().Call("unlockAchievement", GetAchievementId(ach));
        }

        public static void IncrementAchievement(Achievements ach) {
            GetCurrentActivity().Call("incrementAchievement", GetAchievementId(ach));
        }

        public static void ResetAchievement(Achievements ach) {
            GetCurrentActivity().Call("resetAchievement", GetAchievementId(ach));
        }

        /// <summary>
        /// The long score is passed to Java as a long.
        /// </summary>
        public static void SubmitScore(long score) {
            GetCurrentActivity().Call("submitScore", score);
        }

        /// <summary>
        /// Makes one resetAchievement call per enum value, ten in all, in ascending numeric order.
        /// An exception stops the loop at that achievement.
        /// </summary>
        public static void ResetAllAchievements() {
            foreach (Achievements ach in Enum.GetValues(typeof(Achievements))) {
                ResetAchievement(ach);
            }
        }
        #endregion Social
        #region startMenuOpened
        /// <summary>
        /// Opening the start menu calls the Java admanStartShow, and closing it calls
        /// admanStopShow. The wrappers below swallow failures without a log.
        /// </summary>
        private static void startMenuOpened() {
            GetCurrentActivity().Call("admanStartShow");
        }
        #endregion startMenuOpened

        #region startMenuClosed
        private static void startMenuClosed() {
            GetCurrentActivity().Call("admanStopShow");
        }
        #endregion startMenuClosed

        internal static void StartMenuOpened() {
            try {
                startMenuOpened();
            } catch (Exception) {
            }
        }

        internal static void StartMenuClosed() {
            try {
                startMenuClosed();
            } catch (Exception) {
            }
        }

        #region ShowObdeLorSupport

        private static void showObdeLorSupport() {
            GetCurrentActivity().Call("showObdeLorSupport");
        }
        /// <summary>
        /// Neither this nor CheckObdeLorSupportTickets catches exceptions, so a failed call reaches
        /// the caller.
        /// </summary>
        internal static void ShowObdeLorSupport() {
            showObdeLorSupport();
        }
        #endregion ShowObdeLorSupport

        #region CheckObdeLorSupportTickets

        private static void checkObdeLorSupportTickets() {
            GetCurrentActivity().Call("checkObdeLorSupportTickets");
        }
        internal static void CheckObdeLorSupportTickets() {
            checkObdeLorSupportTickets();
        }
        #endregion CheckObdeLorSupport

        #region FakeGameKitRandom
        private static long generateRandomNumber() {
            return (0);
        }

        internal static void FakeGameKitRandom() { }
        #endregion FakeGameKitRandom

        #region IsScreenRecordingAvailable
        private static bool screenRecordingAvailable() {
            return true;
        }

        internal static bool IsScreenRecordingAvailable {
            get { return false; }
        }
        #endregion IsScreenRecordingAvailable

        #region DiscardRecording
        private static void discardScreenRecording() {
        }

        internal static void DiscardScreenRecording() {
        }
        #endregion DiscardRecording

        #region StartScreenRecording
        private static void startScreenRecording() {
        }

        internal static void StartScreenRecording() {
        }
        #endregion StartScreenRecording

        #region StopScreenRecording
        private static void stopScreenRecording() {
        }

        internal static void StopScreenRecording() {
        }
        #endregion StopScreenRecording

        #region ShowPreviewForScreenRecording
        private static void showPreviewForScreenRecording() {
        }

        internal static void ShowPreviewForScreenRecording() {
        }
        #endregion ShowPreviewForScreenRecording

        #region AdTools
        /// <summary>
        /// Asks the activity synchronously whether a video ad is ready. Neither this nor the
        /// wrappers below handle exceptions.
        /// </summary>
        private static bool isVideoAdAvailable() {
            bool result = GetCurrentActivity().Call<bool>("isVideoAdAvailable");
            return (result);
        }

        private static void showVideoAd() {
            GetCurrentActivity().Call("showVideoAd");
        }

        internal static bool IsVideoAdAvailable() {
            return (isVideoAdAvailable());
        }

        internal static void ShowVideoAd() {
            showVideoAd();
        }
        #endregion AdTools

        #region CCPA
        /// <summary>
        /// The three CCPA calls pass straight through to the activity with no caching or exception
        /// handling. The Java method names, spelled as written here, must match the Java side
        /// exactly.
        /// </summary>
        private static bool shouldShowCCPAButton() {
            bool result = GetCurrentActivity().Call<bool>("shouldShowCCPAButton");
            return (result);
        }

        private static void setUserChangedCCPAPrefrences(bool agreed) {
            GetCurrentActivity().Call("setUserChangedCCPAPrefrences", agreed);
        }

        private static bool getCurrentCCPAUserPrefrences() {
            bool result = GetCurrentActivity().Call<bool>("getCurrentCCPAUserPrefrences");
            return (result);
        }

        internal static bool ShouldShowCCPAButton() {
            return (shouldShowCCPAButton());
        }

        internal static void SetUserChangedCCPAPrefrences(bool agreed) {
            setUserChangedCCPAPrefrences(agreed);
        }

        internal static bool GetCurrentCCPAUserPrefrences() {
            return (getCurrentCCPAUserPrefrences());
        }
        #endregion CCPA
    }
}
