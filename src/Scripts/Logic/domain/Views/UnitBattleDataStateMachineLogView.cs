/*
 * Component holding a unit name, its battle state machine data, a log toggle, a view object and a
 * scroll position. It defines no behaviour of its own.
 */
using Evolution.Battle.LocalServer;
using UnityEngine;

internal class UnitBattleDataStateMachineLogView : MonoBehaviour
{
	public string UnitName;
	public UnitBattleData.StateMachineData StateMachine;
	public bool ShowLog;

	public GameObject _viewGameObject;

	private Vector2 _scrollPosition = Vector2.zero;
}
