using UnityEngine;

namespace Assets.Plugins.Evolution.Util
{
	/// <summary>
	/// The countdown of a minigame: made for a period (onCreate), run by Tick each frame once started
	/// (onTick with the period and the seconds left), onComplete when the time is out.
	/// </summary>
	public class EggTimer
	{
		readonly float _period;
		readonly ActionD<float, float> _onTick;
		readonly ActionD _onComplete;
		float _startTime;

		public bool IsRunning { get; private set; }

		EggTimer(float period, ActionD<float, float> onTick, ActionD onComplete)
		{
			_period = period;
			_onTick = onTick;
			_onComplete = onComplete;
		}

		public static EggTimer Create(float period, ActionD<float> onCreate = null, ActionD<float, float> onTick = null, ActionD onComplete = null)
		{
			var timer = new EggTimer(period, onTick, onComplete);
			if (onCreate != null) onCreate(period);
			return timer;
		}

		public void Start()
		{
			_startTime = Time.time;
			IsRunning = true;
		}

		public void Stop()
		{
			IsRunning = false;
		}

		public void Tick()
		{
			if (!IsRunning) return;
			var left = Mathf.Max(0f, _period - (Time.time - _startTime));
			if (_onTick != null) _onTick(_period, left);
			if (left > 0f) return;
			IsRunning = false;
			if (_onComplete != null) _onComplete();
		}
	}
}
