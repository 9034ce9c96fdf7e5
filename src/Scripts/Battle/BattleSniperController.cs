using Evolution.Protocols.Battle;
using UnityEngine;
using Yarx;

/// <summary>
/// Снайперский режим игрока на сцене боя: включён от успешного BeginSniperShotMode до FinishSniperShotMode
/// </summary>
public class BattleSniperController : MonoBehaviour
{
	internal static BattleSniperController I { get; private set; }

	internal bool IsSniperModeOn { get; private set; }

	private CompositeDisposable _subscriptions;

	private void Awake()
	{
		I = this;
	}

	private void OnEnable()
	{
		_subscriptions = new CompositeDisposable();
		// Only a Success begin turns the mode on; any other begin type turns it off.
		_subscriptions.Add(CommandsStreams.Main.Subscribe<BeginSniperShotMode>(x => IsSniperModeOn = x.Type == BeginSniperShotMode.TypeE.Success));
		_subscriptions.Add(CommandsStreams.Main.Subscribe<FinishSniperShotMode>(x => IsSniperModeOn = false));
		_subscriptions.Add(CommandsStreams.Main.Subscribe<FinishBattle>(x => IsSniperModeOn = false));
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
}
