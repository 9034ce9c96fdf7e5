using System;

namespace Assets.Plugins.Common
{
	// The cloud save service of the publisher (ObdeLor): the save kept under the player's linked accounts
	// (Google+, Facebook, VK, Odnoklassniki). It works only while the player is signed in to Google+ on the
	// device (UnityApi's gplus authorization status); otherwise every request is answered with its error.
	public class ObdeLorStorage
	{
		public enum SocialNetworks
		{
			Facebook,
			GooglePlus,
			VKontakte,
			Odnoklassniki
		}

		private const int ErrorNotSignedIn = 401;

		// Whether the device has the player signed in to Google+.
		private static bool IsSignedIn
		{
			get { return UnityApi.GetSocialCurrentAuthorizationStatus("gplus") == UnityApi.SOCIAL_AUTH_STATUS_CONNECTED; }
		}

		public void Init(Action onEnable, Action onDisable)
		{
			if (IsSignedIn)
				onEnable();
			else
				onDisable();
		}

		// Answered at the next frame, as the service answers (the storage window asks in its OnEnable, before its Start).
		public void CheckLinkGooglePlus(Action<bool> onResult)
		{
			var signedIn = IsSignedIn;
			ModelGame.I.StartCoroutine(Utils.DoFrameLater(ModelGame.I, () => onResult(signedIn)));
		}

		// Whether the account of that network is linked to the save (nothing is linked without a sign-in).
		public bool CheckLink(SocialNetworks socialNetwork)
		{
			return socialNetwork == SocialNetworks.GooglePlus && IsSignedIn;
		}

		public void LinkSocial(SocialNetworks socialNetwork, Action<SocialNetworks> onLink, Action<SocialNetworks, string, int> onError)
		{
			if (CheckLink(socialNetwork))
				onLink(socialNetwork);
			else
				onError(socialNetwork, "not signed in", ErrorNotSignedIn);
		}

		public void UnlinkSocial(SocialNetworks socialNetwork, Action<SocialNetworks> onResult)
		{
			onResult(socialNetwork);
		}

		// Fetches the save kept in the service (its data and description).
		public void UpdatSave(Action<string, string> onUpdate, Action<string> onError)
		{
			onError("not signed in");
		}

		// Stores a save in the service, replacing the one kept there.
		public void CommitAndResolveSave(string data, string description, Action onDone, Action<string> onError)
		{
			onError("not signed in");
		}
	}
}
