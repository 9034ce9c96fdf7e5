namespace Yarx.Collections
{
	// A pair whose items can be changed in place.
	public class MutableTuple<T1, T2>
	{
		public T1 Item1;
		public T2 Item2;

		public MutableTuple(T1 item1, T2 item2)
		{
			Item1 = item1;
			Item2 = item2;
		}
	}

	public static class MutableTuple
	{
		public static MutableTuple<T1, T2> Create<T1, T2>(T1 item1, T2 item2)
		{
			return new MutableTuple<T1, T2>(item1, item2);
		}
	}
}
