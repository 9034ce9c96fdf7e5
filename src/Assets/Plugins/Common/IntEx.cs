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

		public override string ToString()
		{
			return Val.ToString();
		}
	}
}
