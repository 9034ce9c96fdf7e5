using System;
using System.Collections;
using System.Collections.Generic;

namespace Yarx.Subjects
{
	// A list that tells its subscribers each change, with the items concerned: a new subscriber
	// gets NewList with all the items at once, then Add, AddRange, Remove and Clear (with the items
	// that were removed).
	public class ReactiveList<T> : IEnumerable<T>
	{
		private readonly List<T> _items = new List<T>();
		private readonly List<Action<ReactiveListCommand, T[]>> _observers = new List<Action<ReactiveListCommand, T[]>>();

		public int Count
		{
			get { return _items.Count; }
		}

		public void Add(T item)
		{
			_items.Add(item);
			Notify(ReactiveListCommand.Add, new[] { item });
		}

		public void AddRange(IEnumerable<T> items)
		{
			var added = new List<T>(items).ToArray();
			_items.AddRange(added);
			Notify(ReactiveListCommand.AddRange, added);
		}

		public bool Remove(T item)
		{
			if (!_items.Remove(item))
				return false;
			Notify(ReactiveListCommand.Remove, new[] { item });
			return true;
		}

		public void Clear()
		{
			var removed = _items.ToArray();
			_items.Clear();
			Notify(ReactiveListCommand.Clear, removed);
		}

		public T Find(Predicate<T> match)
		{
			return _items.Find(match);
		}

		public IDisposable Subscribe(Action<ReactiveListCommand, T[]> observer)
		{
			observer(ReactiveListCommand.NewList, _items.ToArray());
			_observers.Add(observer);
			return new AnonymousDisposable(() => _observers.Remove(observer));
		}

		private void Notify(ReactiveListCommand command, T[] items)
		{
			foreach (var observer in _observers.ToArray())
				observer(command, items);
		}

		public IEnumerator<T> GetEnumerator()
		{
			return _items.GetEnumerator();
		}

		IEnumerator IEnumerable.GetEnumerator()
		{
			return GetEnumerator();
		}
	}
}
