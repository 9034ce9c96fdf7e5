/*
 * While enabled, answers each BattleInputPause command on the main stream by sending the FSM its
 * ClickResume event and then publishing a resume BattleManagerOutputCommand.
 */
using System;
using Evolution;
using Evolution.Protocols;
using UnityEngine;
using Yarx;

public class BattleManagerController : MonoBehaviour
{
	private CompositeDisposable _subscriptions;
	private PlayMakerFSM _fsm;

	private void Awake()
	{}

	private void OnEnable()
	{
		_fsm = gameObject.GetComponent<PlayMakerFSM>();

		_subscriptions = new CompositeDisposable();
		_subscriptions.Add(CommandsStreams.Main.Subscribe<BattleInputPause>(PauseObserver));
	}

	private void PauseObserver(BattleInputPause command)
	{
		_fsm.SendEvent("ClickResume");
		CommandsStreams.Main.OnNext(new BattleManagerOutputCommand("resume"));
	}

	private void OnDisable()
	{
		// Disposing the subscriptions stops pause commands reaching an inactive object.
		_subscriptions.Dispose();
	}

	private void Start()
	{}
}
