// Stands in for the game's Android activity (UnityPlayer.currentActivity) and the SDKs behind it (social
// sign-in, store, ads, notifications, Play Games, support): what UnityApi calls on it. It answers from this
// machine (language, country, an id, the clock, a storage folder); no account is signed in, so every social
// request is answered as not connected, the store as unpaid, and no ad or video is shown. Answers go back as
// the real plugins send them: UnitySendMessage to the callback object (IOSCallbacks), at the next frame.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;

namespace UnityEngine.StandIn.Device
{
	public sealed class GameActivity
	{
		internal const string NotConnected = "not connected";
		internal const int AuthStatusNotConnected = 0;

		string _callbackObject = "IOSCallbacks";
		bool _ccpaAgreed;
		readonly List<string> _scheduledPushes = new List<string>();

		void Send(string method, string message)
		{
			UnityPlayer.UnitySendMessage(_callbackObject, method, message ?? string.Empty);
		}

		// A social request that needs a signed-in account: the plugins answer IOSCallNetworkError
		// naming the network and the answer that failed.
		void SendNetworkError(string network, string action, string error = NotConnected)
		{
			Send("IOSCallNetworkError", "{\"socialId\":" + Quote(network) + ",\"action\":" + Quote(action) + ",\"error\":" + Quote(error) + "}");
		}

		static string Quote(string text)
		{
			var sb = new StringBuilder("\"");
			foreach (var c in text ?? string.Empty)
			{
				if (c == '"' || c == '\\') sb.Append('\\').Append(c);
				else if (c < ' ') sb.AppendFormat("\\u{0:x4}", (int)c);
				else sb.Append(c);
			}
			return sb.Append('"').ToString();
		}

		public void setUnityCallbackClassName(string name) { _callbackObject = name; }

		// Once the game shows itself the activity signs in to Play Games as it starts, and reports the
		// outcome: no account, not connected.
		public void onPresentationInitialized() { getGplusAuthorization(); }

		#region this machine
		// The machine's language; a machine set to no culture reads as English, as a device does.
		public string getLanguage()
		{
			var culture = CultureInfo.CurrentUICulture;
			return culture.Equals(CultureInfo.InvariantCulture) ? "en" : culture.TwoLetterISOLanguageName;
		}

		public string getCountry()
		{
			var culture = CultureInfo.CurrentCulture;
			if (culture.Equals(CultureInfo.InvariantCulture) || culture.IsNeutralCulture)
				return string.Empty;
			return new RegionInfo(culture.Name).TwoLetterISORegionName;
		}

		// The device id: fixed for this machine and user.
		public string getUDID()
		{
			using (var md5 = MD5.Create())
			{
				var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName + "/" + Environment.UserName));
				return new Guid(hash).ToString("N");
			}
		}

		// The account signed in on the device: none.
		public string getAccountName() { return string.Empty; }

		public int getPackageVersionCode()
		{
			var entry = Assembly.GetEntryAssembly();
			var version = entry == null ? null : entry.GetName().Version;
			return version == null ? 0 : version.Major;
		}

		public int getServerTime() { return (int)DateTimeOffset.UtcNow.ToUnixTimeSeconds(); }

		public DeviceStorage getStorage() { return new DeviceStorage(); }
		#endregion

		#region social sign-in: not connected
		public void getSocialAuthorizationStatus(string network)
		{
			Send("IOSCallNetworkAuthorizationStatus", "{\"socialId\":" + Quote(network) + ",\"data\":false}");
		}

		public void getSocialAuthorization(string network) { SendNetworkError(network, "IOSCallNetworkAuthorization"); }
		public void getGplusAuthorization() { Send("IOSCallSocialAuthorizationStatusChanged", "gplus=" + AuthStatusNotConnected); }
		public int getGplusAuthorizationStatus() { return UnityPlayer.GplusStatus; }
		public void logoutCurrentUser(string network) { }
		public void getSocialUserId(string network) { SendNetworkError(network, "IOSCallNetworkUserId"); }
		public void getSocialUserName(string network) { SendNetworkError(network, "IOSCallNetworkUserName"); }
		public void getSocialUserPicture(string network) { SendNetworkError(network, "IOSCallNetworkPicture"); }
		public void getSocialFriendsList(string network) { SendNetworkError(network, "IOSCallNetworkFriendsList"); }
		public void getSocialAccessToken(string network) { SendNetworkError(network, "IOSCallNetworkAccessToken"); }
		public void getSocialAccessSecret(string network) { SendNetworkError(network, "IOSCallNetworkAccessSecret"); }
		public void socialInviteFriends(string network, string title, string message, string redirectUrl) { SendNetworkError(network, "IOSCallNetworkInviteFriends"); }

		public void socialPostToWall(string network, string name, string caption, string description, string redirectUrl, string pictureUrl, bool ui)
		{
			PostToWallFailed(network);
		}

		public void socialPostToWallSimple(string network, string caption, string title, string text, string redirectUrl, string pictureUrl)
		{
			PostToWallFailed(network);
		}

		void PostToWallFailed(string network)
		{
			SendNetworkError(network, "IOSCallNetworkPublishToWall");
			Send("IOSCallNetworkPublishToWallError", NotConnected);
		}

		public void facebookRegistrationComplete() { }
		public void facebookTutorialComplete() { }
		public void checkFacebookRequest() { SendNetworkError("Facebook", "IOSCallNetworkCheckGifts"); }
		public void getFacebookRequestData(string requestId) { SendNetworkError("Facebook", "IOSCallNetworkLoadRequest"); }
		public void removeFacebookRequest(string requestId) { SendNetworkError("Facebook", "IOSCallNetworkDeleteRequest", NotConnected + "|||" + requestId); }

		public void sendFacebookRequest(string objectId, int giftsLimit, string excludeUsersIds, string suggestionsUsersIds, string data, string title, string message)
		{
			SendNetworkError("Facebook", "IOSCallNetworkSendGift");
		}

		public void registerOrLoginUserWithId(string id) { }
		public void registerCloud() { }
		#endregion

		#region store: unpaid
		// The store lists no product: it is not reachable without an account.
		public void getProductsInfo(string productsInfo) { Send("IOSCallLoadingPaymentsResponce", string.Empty); }
		public void buyProduct(string sku) { Send("IOSCallPaymentFailed", "not paid: " + sku); }
		public void restoreTransaction() { }
		public void closePayment(string productInfo) { }
		#endregion

		#region ads and videos: none shown
		public void initAdman(string localizeName) { Send("IOSCallAdmanLoadBannersDidFinished", "false"); }
		public int getAdmanStatus() { return 0; }
		public void completeAdManLazyInit() { }
		public void openShowCase() { }
		public void admanFullscreen() { }
		public void admanStartShow() { }
		public void admanStopShow() { }
		public bool isVideoAdAvailable() { return false; }
		public void showVideoAd() { Send("IOSCallVideoAdError", "no video ads"); }

		// No player: the movie ends at once.
		public void playVideo(string videoId) { Send("IOSCallPlayMovieFinished", videoId); }
		#endregion

		#region local notifications
		public void showLocalPush(string message, string notificationId, int afterSeconds)
		{
			if (!_scheduledPushes.Contains(notificationId))
				_scheduledPushes.Add(notificationId);
		}

		public void cancelLocalPush(string notificationId) { _scheduledPushes.Remove(notificationId); }
		public void getNotificationList() { Send("IOSCallNotificationList", string.Join(";", _scheduledPushes)); }
		#endregion

		#region Play Games, metrics, support
		public void unlockAchievement(string id) { }
		public void incrementAchievement(string id) { }
		public void resetAchievement(string id) { }
		public void submitScore(long score) { }
		public void showAchievements() { }
		public void showLeaderboard() { }
		public void addMetric(int metricId, int value, int level, int objectId) { }
		public void setIsReadyServerData() { }
		public void setBonusInformerData(string id) { }
		public void showRateItWindow(string rateUrl, string localizationAlert, string localizationFeedback, bool isShowFeedback) { }
		public void showFeedbackWindow(string msg, bool isSubject) { }
		public void showObdeLorSupport() { }
		public void checkObdeLorSupportTickets() { }

		// The CCPA choice applies to players in the United States.
		public bool shouldShowCCPAButton() { return getCountry() == "US"; }
		public void setUserChangedCCPAPrefrences(bool agreed) { _ccpaAgreed = agreed; }
		public bool getCurrentCCPAUserPrefrences() { return _ccpaAgreed; }
		#endregion
	}
}
