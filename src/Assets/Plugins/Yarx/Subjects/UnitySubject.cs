using System;
using System.Collections.Generic;

namespace Yarx.Subjects
{
	// A stream of values: OnNext hands a value to every subscriber of the moment.
	public class UnitySubject<T>
	{
		private readonly List<Action<T>> _observers = new List<Action<T>>();

		public virtual void OnNext(T value)
		{
			foreach (var observer in _observers.ToArray())
				observer(value);
		}

		public IDisposable Subscribe(Action<T> onNext)
		{
			_observers.Add(onNext);
			return new AnonymousDisposable(() => _observers.Remove(onNext));
		}

		// Only the values of type TValue.
		public IDisposable Subscribe<TValue>(Action<TValue> onNext) where TValue : T
		{
			return Subscribe(value =>
			{
				if (value is TValue)
					onNext((TValue)(object)value);
			});
		}
	}
}
