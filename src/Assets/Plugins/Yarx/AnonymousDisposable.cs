using System;

namespace Yarx
{
	// Runs its action on the first Dispose only.
	public class AnonymousDisposable : IDisposable
	{
		public static readonly IDisposable Noop = new AnonymousDisposable(() => { });

		private Action _dispose;

		public AnonymousDisposable(Action dispose)
		{
			_dispose = dispose;
		}

		public void Dispose()
		{
			var dispose = _dispose;
			_dispose = null;
			if (dispose != null)
				dispose();
		}
	}
}
