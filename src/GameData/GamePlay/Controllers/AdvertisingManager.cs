using System;
using System.Collections.Generic;

namespace Assets.Plugins.Common
{
	// The game's own promotion banners of the server data (AdBanners), shown in the advertising window on
	// the way from the main menu: a banner runs between its start and end dates, for players between its
	// levels and VIP levels. IsShowBanner: the main menu may show them (set when the player starts a game).
	public class AdvertisingManager
	{
		private static AdvertisingManager _instance;
		private readonly List<global::ServerData.AdBanner> _banners = new List<global::ServerData.AdBanner>();

		public static AdvertisingManager Instance
		{
			get { return _instance ?? (_instance = new AdvertisingManager()); }
		}

		public bool IsShowBanner { get; set; }

		// Makes the list of the banners for this player now; true when there is one to show.
		public bool CreateAndCheckAdBannerList(int level, int vipLevel, DateTime now, Dictionary<int, global::ServerData.AdBanner> banners)
		{
			// The list is cleared on every call, so a null or empty dictionary returns false.
			_banners.Clear();
			if (banners != null)
			{
				foreach (var pair in banners)
				{
					var banner = pair.Value;
					// Both ends of the date window are inclusive.
					if (now < banner.StartDate || now > banner.EndDate)
						continue;
					// A MaxLevel or MaxVipLevel of 0 or less means no upper bound. Banners with
					// Probability 0 or less are never listed.
					if (level < banner.MinLevel || (banner.MaxLevel > 0 && level > banner.MaxLevel))
						continue;
					if (vipLevel < banner.MinVipLevel || (banner.MaxVipLevel > 0 && vipLevel > banner.MaxVipLevel))
						continue;
					if (banner.Probability <= 0)
						continue;
					_banners.Add(banner);
				}
			}
			return _banners.Count > 0;
		}
	}
}
