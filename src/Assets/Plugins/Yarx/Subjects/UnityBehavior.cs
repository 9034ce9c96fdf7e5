using System;

namespace Yarx.Subjects
{
	// A subject that holds its last value: a new subscriber gets the current value at once.
	public class UnityBehavior<T> : IUnityReadonlyBehavior<T>
	{
		private readonly UnitySubject<T> _subject = new UnitySubject<T>();

		public UnityBehavior(T value)
		{
			CurrentValue = value;
		}

		public T CurrentValue { get; private set; }

		public void OnNext(T value)
		{
			CurrentValue = value;
			_subject.OnNext(value);
		}

		public IDisposable Subscribe(Action<T> onNext)
		{
			onNext(CurrentValue);
			return _subject.Subscribe(onNext);
		}
	}
}
