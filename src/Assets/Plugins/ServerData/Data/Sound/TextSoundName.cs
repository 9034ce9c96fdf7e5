/*
 * Carries a single sound name and the Storage it belongs to. The name is read from the "soundName"
 * key of a JSON hash with an empty string as the fallback, passed in directly, or copied from
 * another instance.
 */
namespace ServerData {
	public class TextSoundName {
		internal readonly string SoundName;

		internal readonly Storage Storage;

		internal TextSoundName(TextSoundName other) {
			this.Storage = other.Storage;
			this.SoundName = other.SoundName;
		}

		internal TextSoundName(Storage storage, System.Collections.Generic.Dictionary<string, object> hash) {
			this.Storage = storage;
			JsonUtils.GetValues values = new JsonUtils.GetValues(null, hash);
			values.Get(out this.SoundName, "soundName", string.Empty);
		}

		internal TextSoundName(Storage storage, string SoundName_) {
			this.Storage = storage;
			this.SoundName = SoundName_;
		}

		public override string ToString() {
			return string.Format("SoundName={0}", Utils.ToString(this.SoundName));
		}
	} // class TextSoundName
} // namespace ServerData
