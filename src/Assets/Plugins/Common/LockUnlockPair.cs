using System;

namespace Assets.Plugins.Common
{
	// A lock taken at most once (e.g. the input while a request runs): Unlock frees it once, Dispose frees it if held.
	public sealed class LockUnlockPair : IDisposable
	{
		private readonly Action _lock;
		private readonly Action _unlock;

		public LockUnlockPair(Action lockAction, Action unlockAction)
		{
			_lock = lockAction;
			_unlock = unlockAction;
		}

		public bool IsLocked { get; private set; }

		public void Lock()
		{
			if (IsLocked)
				return;
			IsLocked = true;
			_lock();
		}

		public void Unlock()
		{
			if (!IsLocked)
				return;
			IsLocked = false;
			_unlock();
		}

		public void Dispose()
		{
			Unlock();
		}
	}
}
