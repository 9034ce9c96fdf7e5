using System;

namespace Yarx.Subjects
{
	// A value that can be read and watched but not set: Subscribe hands the current value at once,
	// then every new one.
	public interface IUnityReadonlyBehavior<T>
	{
		T CurrentValue { get; }

		IDisposable Subscribe(Action<T> onNext);
	}
}
