using Assets.Plugins.Evolution.Protocols.Battle;
using Evolution.Protocols.BattleOut;
using UnityEngine;
using Yarx;

/// <summary>
/// Правый верхний угол HUD боя - пауза: знает, на паузе ли бой и можно ли его сейчас ставить на паузу
/// (от начала боя до его конца); ставит на паузу и снимает с неё, как кнопка паузы (PauseClicked)
/// </summary>
public class BattleTopRightController : MonoBehaviour
{
	internal static BattleTopRightController I { get; private set; }

	internal bool IsPause { get; private set; }

	internal bool IsReactOnPause { get; private set; }

	private CompositeDisposable _subscriptions;

	private void Awake()
	{
		I = this;
	}

	private void OnEnable()
	{
		_subscriptions = new CompositeDisposable();
		_subscriptions.Add(CommandsStreams.Main.Subscribe<PauseCommand>(x => IsPause = x.PauseOn));
		_subscriptions.Add(CommandsStreams.Main.Subscribe<Evolution.Protocols.Battle.StartBattle>(x => IsReactOnPause = true));
		_subscriptions.Add(CommandsStreams.Main.Subscribe<Evolution.Protocols.Battle.FinishBattle>(x =>
		{
			IsReactOnPause = false;
			IsPause = false;
		}));
	}

	private void OnDisable()
	{
		Utils.DisposeAndSetNull(ref _subscriptions);
	}

	private void OnDestroy()
	{
		if (I == this)
		{
			I = null;
		}
	}

	internal void PauseCommand()
	{
		if (!IsPause)
		{
			CommandsStreams.Main.OnNext(new PauseClicked(true));
		}
	}

	internal void ResumeCommand()
	{
		if (IsPause)
		{
			CommandsStreams.Main.OnNext(new PauseClicked(true));
		}
	}
}
