/*
 * Holds one banner record from server data: a picture path, store links, level and VIP level
 * limits, a probability, start and end dates, and a reward given as an item id plus a count. A
 * banner is built from a parsed JSON dictionary, from explicit arguments, or as a copy of another
 * banner, and all three constructors fill the same fields. The reward item is stored as an int id
 * and is resolved through the shared Storage only when RewardItem is read. IsAllLinksValid reports
 * whether that id resolves. Integer settings live in IntEx helper objects and are read and written
 * through their Val.
 */
using System;
using System.Collections.Generic;

namespace ServerData {
	/// <summary>
	/// The id goes to the ServerDataEntry base, and every other value is fixed after construction
	/// because the plain fields are readonly and the int setters are private.
	/// </summary>
	public class AdBanner : ServerDataEntry {
		internal readonly bool CollectEmails;
		internal readonly DateTime EndDate;
		internal readonly string Info;
		internal readonly string Picture;
		internal readonly DateTime StartDate;
		/// <summary>
		/// Shared lookup tables used to resolve _RewardItem; a copy keeps the same Storage
		/// reference as its source.
		/// </summary>
		internal readonly Storage Storage;
		internal readonly string Url;
		internal readonly string UrlAndroid;
		/// <summary>
		/// Each banner creates its own IntEx helpers in these initializers, so the constructors
		/// copy values through Val instead of sharing helper objects between instances.
		/// </summary>
		private readonly Assets.Plugins.Common.IntEx MaxLevel_countable_helper__ = Assets.Plugins.Common.IntEx.Create();
		private readonly Assets.Plugins.Common.IntEx MaxVipLevel_countable_helper__ = Assets.Plugins.Common.IntEx.Create();
		private readonly Assets.Plugins.Common.IntEx MinLevel_countable_helper__ = Assets.Plugins.Common.IntEx.Create();
		private readonly Assets.Plugins.Common.IntEx MinVipLevel_countable_helper__ = Assets.Plugins.Common.IntEx.Create();
		private readonly Assets.Plugins.Common.IntEx Probability_countable_helper__ = Assets.Plugins.Common.IntEx.Create();
		private readonly Assets.Plugins.Common.IntEx RewardCount_countable_helper__ = Assets.Plugins.Common.IntEx.Create();
		/// <summary>
		/// Raw item id that RewardItem turns into an Item through Storage.Items.
		/// </summary>
		private readonly int _RewardItem;
		/// <summary>
		/// Copies every value from another banner, including its id and Storage; int settings are
		/// copied by value into this instance's own helpers.
		/// </summary>
		internal AdBanner(AdBanner other) : base(other.Id) {
			this.Storage = other.Storage;
			this.Picture = other.Picture;
			this.Url = other.Url;
			this.UrlAndroid = other.UrlAndroid;
			this.Probability_countable_helper__.Val = other.Probability_countable_helper__.Val;
			this.MinVipLevel_countable_helper__.Val = other.MinVipLevel_countable_helper__.Val;
			this.MaxVipLevel_countable_helper__.Val = other.MaxVipLevel_countable_helper__.Val;
			this.MinLevel_countable_helper__.Val = other.MinLevel_countable_helper__.Val;
			this.MaxLevel_countable_helper__.Val = other.MaxLevel_countable_helper__.Val;
			this.Info = other.Info;
			this.StartDate = other.StartDate;
			this.EndDate = other.EndDate;
			this._RewardItem = other._RewardItem;
			this.RewardCount_countable_helper__.Val = other.RewardCount_countable_helper__.Val;
			this.CollectEmails = other.CollectEmails;
		}
		
		internal AdBanner(int id, Storage storage, Dictionary<string,object> hash) : base(id) {
			this.Storage = storage;
			// String, id and bool keys are read through hashget with defaults of empty string, 0
			// or false, while startDate and endDate are read with no default argument. The int
			// settings go through JsonUtils.JsonGetInt with a default of 0.
			var hashget = new JsonUtils.GetValues(null, hash);
			hashget.Get(out this.Picture, "picture", string.Empty);
			hashget.Get(out this.Url, "url", string.Empty);
			hashget.Get(out this.UrlAndroid, "urlAndroid", string.Empty);
			this.Probability_countable_helper__.Val = JsonUtils.JsonGetInt("probability", hash, 0);
			this.MinVipLevel_countable_helper__.Val = JsonUtils.JsonGetInt("minVipLevel", hash, 0);
			this.MaxVipLevel_countable_helper__.Val = JsonUtils.JsonGetInt("maxVipLevel", hash, 0);
			this.MinLevel_countable_helper__.Val = JsonUtils.JsonGetInt("minLevel", hash, 0);
			this.MaxLevel_countable_helper__.Val = JsonUtils.JsonGetInt("maxLevel", hash, 0);
			hashget.Get(out this.Info, "info", string.Empty);
			hashget.Get(out this.StartDate, "startDate");
			hashget.Get(out this.EndDate, "endDate");
			hashget.Get(out this._RewardItem, "rewardItem", 0);
			this.RewardCount_countable_helper__.Val = JsonUtils.JsonGetInt("rewardCount", hash, 0);
			hashget.Get(out this.CollectEmails, "collectEmails", false);
		}
		
		/// <summary>
		/// The int settings are assigned through the private property setters, which write into the
		/// IntEx helpers.
		/// </summary>
		internal AdBanner(Storage storage, int id, string Picture_, string Url_, string UrlAndroid_, int Probability_, int MinVipLevel_, int MaxVipLevel_, int MinLevel_, int MaxLevel_, string Info_, DateTime StartDate_, DateTime EndDate_, int RewardItem_, int RewardCount_, bool CollectEmails_) : base(id) {
			this.Storage = storage;
			this.Picture = Picture_;
			this.Url = Url_;
			this.UrlAndroid = UrlAndroid_;
			this.Probability = Probability_;
			this.MinVipLevel = MinVipLevel_;
			this.MaxVipLevel = MaxVipLevel_;
			this.MinLevel = MinLevel_;
			this.MaxLevel = MaxLevel_;
			this.Info = Info_;
			this.StartDate = StartDate_;
			this.EndDate = EndDate_;
			this._RewardItem = RewardItem_;
			this.RewardCount = RewardCount_;
			this.CollectEmails = CollectEmails_;
		}
		
		/// <summary>
		/// Appends Picture directly to ModelGame.Pathes.AdminUrl with no separator added, so an
		/// empty Picture yields the base URL alone.
		/// </summary>
		public string PictureUrl { get { return ModelGame.Pathes.AdminUrl + Picture; } }
		/// <summary>
		/// Returns UrlAndroid only; Url is not used here.
		/// </summary>
		public string GotoUrl { get { return UrlAndroid; } }
		internal int MaxLevel {
			get { return MaxLevel_countable_helper__.Val; }
			private set { MaxLevel_countable_helper__.Val = value; }
		}
		
		internal int MaxVipLevel {
			get { return MaxVipLevel_countable_helper__.Val; }
			private set { MaxVipLevel_countable_helper__.Val = value; }
		}
		
		internal int MinLevel {
			get { return MinLevel_countable_helper__.Val; }
			private set { MinLevel_countable_helper__.Val = value; }
		}
		
		internal int MinVipLevel {
			get { return MinVipLevel_countable_helper__.Val; }
			private set { MinVipLevel_countable_helper__.Val = value; }
		}
		
		internal int Probability {
			get { return Probability_countable_helper__.Val; }
			private set { Probability_countable_helper__.Val = value; }
		}
		
		internal int RewardCount {
			get { return RewardCount_countable_helper__.Val; }
			private set { RewardCount_countable_helper__.Val = value; }
		}
		
		/// <summary>
		/// Resolves the id again on every read through Utils.GetFrom, passing this banner and the
		/// label RewardItem.
		/// </summary>
		internal Item RewardItem { get { return Utils.GetFrom<Item>(this, this.Storage.Items, _RewardItem, "RewardItem"); } }
		
		public override string ToString() {
			// Prints the raw reward item id rather than the resolved Item, so no Storage lookup
			// happens.
			return string.Format("Picture={0}, Url={1}, UrlAndroid={2}, Probability={3}, MinVipLevel={4}, MaxVipLevel={5}, MinLevel={6}, MaxLevel={7}, Info={8}, StartDate={9}, EndDate={10}, RewardItem={11}, RewardCount={12}, CollectEmails={13}", Utils.ToString(Picture), Utils.ToString(Url), Utils.ToString(UrlAndroid), Utils.ToString(Probability), Utils.ToString(MinVipLevel), Utils.ToString(MaxVipLevel), Utils.ToString(MinLevel), Utils.ToString(MaxLevel), Utils.ToString(Info), Utils.ToString(StartDate), Utils.ToString(EndDate), Utils.ToString(_RewardItem), Utils.ToString(RewardCount), Utils.ToString(CollectEmails));
		}
		
		/// <summary>
		/// Returns false when Storage.Items rejects the reward item id, with the label RewardItem
		/// passed to the check.
		/// </summary>
		internal bool IsAllLinksValid() {
			if( !this.Storage.Items.IsGetFromValid(_RewardItem, "RewardItem") ) return false;
			return true;
		}
	}
}
