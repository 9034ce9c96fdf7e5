/*
 * Describes one trash point entry: a title, three asset name strings, three flags and a drop id,
 * with the entry's own id carried by the ServerDataEntry base. It is built from a JSON hash, from
 * explicit values, or by copying. The drop id is resolved against Storage.Bonus only when Drop is
 * read, and IsAllLinksValid checks the same link.
 */
namespace ServerData {
	public class TrashPoint : ServerDataEntry {
		internal readonly bool Detonate;

		internal readonly string Image;

		internal readonly bool Monster;

		internal readonly bool Organic;

		internal readonly string Sound;

		internal readonly Storage Storage;

		internal readonly string SwfName;

		internal readonly string Title;

		private readonly int _Drop;

		/// <summary>
		/// Passes the source's Id to the base, so the copy keeps the same entry id.
		/// </summary>
		internal TrashPoint(TrashPoint other) : base(other.Id) {
			this.Storage = other.Storage;
			this.Title = other.Title;
			this.Image = other.Image;
			this.SwfName = other.SwfName;
			this.Sound = other.Sound;
			this.Detonate = other.Detonate;
			this.Monster = other.Monster;
			this.Organic = other.Organic;
			this._Drop = other._Drop;
		}

		/// <summary>
		/// Takes the id before the storage, while the value constructor takes the storage first.
		/// Callers must match the order of the overload they use.
		/// </summary>
		internal TrashPoint(int id, Storage storage, System.Collections.Generic.Dictionary<string, object> hash) : base(id) {
			this.Storage = storage;
			JsonUtils.GetValues values = new JsonUtils.GetValues(null, hash);
			values.Get(out this.Title, "title", string.Empty);
			values.Get(out this.Image, "image", string.Empty);
			values.Get(out this.SwfName, "swfName", string.Empty);
			values.Get(out this.Sound, "sound", string.Empty);
			values.Get(out this.Detonate, "detonate", false);
			values.Get(out this.Monster, "monster", false);
			values.Get(out this.Organic, "organic", false);
			// A missing "drop" gives 0, which stays stored as the raw id until Drop or
			// IsAllLinksValid looks it up.
			values.Get(out this._Drop, "drop", 0);
		}

		internal TrashPoint(Storage storage, int id, string Title_, string Image_, string SwfName_, string Sound_, bool Detonate_, bool Monster_, bool Organic_, int Drop_) : base(id) {
			this.Storage = storage;
			this.Title = Title_;
			this.Image = Image_;
			this.SwfName = SwfName_;
			this.Sound = Sound_;
			this.Detonate = Detonate_;
			this.Monster = Monster_;
			this.Organic = Organic_;
			this._Drop = Drop_;
		}

		/// <summary>
		/// Reports true for every instance; the value depends on no field.
		/// </summary>
		public override bool IsHasMinMaxVersions { get {
			return true;
		} }

		internal Bonus Drop {
			get {
				// Unlike the link getters in the other classes, this GetFrom overload also
				// receives the entry itself, along with the table, the id and the field name.
				return Utils.GetFrom<Bonus>(this, this.Storage.Bonus, this._Drop, "Drop");
			}
		}

		public override string ToString() {
			// Prints the raw drop id, so formatting does no bonus lookup.
			return string.Format("Title={0}, Image={1}, SwfName={2}, Sound={3}, Detonate={4}, Monster={5}, Organic={6}, Drop={7}", Utils.ToString(this.Title), Utils.ToString(this.Image), Utils.ToString(this.SwfName), Utils.ToString(this.Sound), Utils.ToString(this.Detonate), Utils.ToString(this.Monster), Utils.ToString(this.Organic), Utils.ToString(this._Drop));
		}

		internal bool IsAllLinksValid() {
			if ( ! Utils.IsGetFromValid<Bonus>(this.Storage.Bonus, this._Drop, "Drop")) {
				return false;
			}
			return true;
		}
	} // class TrashPoint
} // namespace ServerData
