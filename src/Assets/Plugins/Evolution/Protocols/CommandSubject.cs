using System.Collections.Generic;
using Yarx.Subjects;

namespace Evolution.Protocols
{
	/// <summary>A stream of Commands: Subscribe&lt;T&gt; takes the messages of type T. While paused,
	/// the messages wait and are handed out in order when the last Pause is undone.</summary>
	public class CommandSubject : UnitySubject<Command>
	{
		private readonly Queue<Command> _held = new Queue<Command>();
		private int _pauses;

		public override void OnNext(Command value)
		{
			if (_pauses > 0)
			{
				_held.Enqueue(value);
				return;
			}
			base.OnNext(value);
		}

		public void Pause()
		{
			_pauses++;
		}

		public void Unpause()
		{
			if (_pauses == 0 || --_pauses > 0)
				return;
			while (_held.Count > 0 && _pauses == 0)
				base.OnNext(_held.Dequeue());
		}
	}
}
