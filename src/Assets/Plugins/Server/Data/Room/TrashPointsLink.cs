/*
 * Links a trash point, by id, to a zone name and to a facing taken from RotateE. The id is kept as
 * an int and resolved against Storage.TrashPoints only when TraspPoint is read. IsAllLinksValid
 * runs the same lookup as a check.
 */
namespace ServerData {
	public class TrashPointsLink {
		internal readonly TrashPointsLink.RotateE Rotate;

		internal readonly Storage Storage;

		internal readonly string Zone;

		private readonly int _TraspPoint;

		internal TrashPointsLink(TrashPointsLink other) {
			this.Storage = other.Storage;
			this._TraspPoint = other._TraspPoint;
			this.Zone = other.Zone;
			this.Rotate = other.Rotate;
		}

		internal TrashPointsLink(Storage storage, System.Collections.Generic.Dictionary<string, object> hash) {
			this.Storage = storage;
			JsonUtils.GetValues values = new JsonUtils.GetValues(null, hash);
			values.Get(out this._TraspPoint, "traspPoint", 0);
			values.Get(out this.Zone, "Zone", string.Empty);
			// Enum.ToObject does no range check, and RotateE has no member at 0. So a hash without
			// "rotate" gives a Rotate value that matches none of the names.
			this.Rotate = (TrashPointsLink.RotateE)System.Enum.ToObject(typeof(TrashPointsLink.RotateE), values.GetInt("rotate", 0));
		}

		internal TrashPointsLink(Storage storage, int TraspPoint_, string Zone_, TrashPointsLink.RotateE Rotate_) {
			this.Storage = storage;
			this._TraspPoint = TraspPoint_;
			this.Zone = Zone_;
			this.Rotate = Rotate_;
		}

		internal TrashPoint TraspPoint {
			get {
				// Looks the trash point up again on every read.
				return Utils.GetFrom<TrashPoint>(this.Storage.TrashPoints, this._TraspPoint, "TraspPoint");
			}
		}

		public override string ToString() {
			// Prints the raw id, so formatting needs no lookup.
			return string.Format("TraspPoint={0}, Zone={1}, Rotate={2}", Utils.ToString(this._TraspPoint), Utils.ToString(this.Zone), Utils.ToString(this.Rotate));
		}

		internal bool IsAllLinksValid() {
			if ( ! Utils.IsGetFromValid<TrashPoint>(this.Storage.TrashPoints, this._TraspPoint, "TraspPoint")) {
				return false;
			}
			return true;
		}

		public enum RotateE {
			North = 1,

			South = 2,

			West = 3,

			East = 4,

			None = 2147483647
		}
	} // class TrashPointsLink
} // namespace ServerData
