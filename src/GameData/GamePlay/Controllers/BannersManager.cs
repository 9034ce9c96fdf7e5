using UnityEngine;
using Yarx.Subjects;

namespace Assets.Plugins.Common
{
	// The publisher's ad banners of the main menu: BannerTexture is the banner shown, none while no banner
	// came; a tap opens the current banner's link. The game here shows no ads: no banner ever comes.
	public class BannersManager
	{
		public class Banner
		{
			public readonly string Url;
			public readonly bool DontShowOurGames;

			public Banner(string url, bool dontShowOurGames)
			{
				Url = url;
				DontShowOurGames = dontShowOurGames;
			}
		}

		/// <summary>
		/// Starts as null, meaning no banner.
		/// </summary>
		private readonly UnityBehavior<Texture2D> _bannerTexture = new UnityBehavior<Texture2D>(null);

		public IUnityReadonlyBehavior<Texture2D> BannerTexture
		{
			get { return _bannerTexture; }
		}

		public Banner CurrentBanner { get; private set; }

		public void Reset()
		{
			StopAll();
		}

		public void StopAll()
		{
			CurrentBanner = null;
			// Sends null only when a texture is set, so subscribers are not told "no banner"
			// twice.
			if (_bannerTexture.CurrentValue != null)
				_bannerTexture.OnNext(null);
		}

		public void Click()
		{
			// Does nothing without a current banner or with an empty Url.
			if (CurrentBanner != null && !string.IsNullOrEmpty(CurrentBanner.Url))
				Application.OpenURL(CurrentBanner.Url);
		}
	}
}
