namespace Assets.Plugins.Common
{
	/// <summary>
	/// A mutable int box: the "countable helper" behind the ServerData integer fields and the
	/// model's observable counters (health, level); reads as an int where an int is wanted.
	/// </summary>
	public sealed class IntEx
	{
		public int Val;

		public static IntEx Create()
		{
			return new IntEx();
		}

		public static IntEx Create(int value)
		{
			var res = new IntEx();
			res.Val = value;
			return res;
		}

		public static implicit operator int(IntEx value)
		{
			return value.Val;
		}

		/// <summary>Two boxes are equal when they hold the same value (as the game's code compares them).</summary>
		public static bool operator ==(IntEx a, IntEx b)
		{
			return ReferenceEquals(a, b) || (!ReferenceEquals(a, null) && !ReferenceEquals(b, null) && a.Val == b.Val);
		}

		public static bool operator !=(IntEx a, IntEx b)
		{
			return !(a == b);
		}

				public override string ToString()
		{
			return Val.ToString();
		}
	}
}
