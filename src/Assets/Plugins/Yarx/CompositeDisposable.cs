using System;
using System.Collections;
using System.Collections.Generic;

namespace Yarx
{
	// A group of subscriptions disposed together. Once disposed, it stays disposed:
	// whatever is added afterwards is disposed at once.
	public class CompositeDisposable : IDisposable, IEnumerable<IDisposable>
	{
		private readonly List<IDisposable> _items = new List<IDisposable>();

		public bool IsDisposed { get; private set; }

		public void Add(IDisposable item)
		{
			if (item == null)
				return;
			if (IsDisposed)
			{
				item.Dispose();
				return;
			}
			_items.Add(item);
		}

		// Takes the item out of the group and disposes it.
		public bool Remove(IDisposable item)
		{
			if (item == null || !_items.Remove(item))
				return false;
			item.Dispose();
			return true;
		}

		public void Dispose()
		{
			if (IsDisposed)
				return;
			IsDisposed = true;
			var items = _items.ToArray();
			_items.Clear();
			foreach (var item in items)
				item.Dispose();
		}

		public IEnumerator<IDisposable> GetEnumerator()
		{
			return _items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
