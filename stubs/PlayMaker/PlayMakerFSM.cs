// Stands in for PlayMaker's PlayMakerFSM and PlayMakerGUI components (PlayMaker, global namespace, not
// rebuilt). PlayMakerFSM owns an Fsm and runs it with the MonoBehaviour life cycle: Start enters the
// start state, Update/LateUpdate run the active state, a disable/enable restarts it (RestartOnEnable).
// An instantiated copy gets its own copy of the FSM. PlayMakerGUI draws nothing: it keeps its flag.
using System.Linq;
using HutongGames.PlayMaker;
using UnityEngine;

public class PlayMakerFSM : MonoBehaviour
{
	Fsm fsm;

	public PlayMakerFSM()
	{
		fsm = new Fsm();
		fsm.Owner = this;
	}

	public Fsm Fsm { get { return fsm; } }
	public string FsmName { get { return fsm.Name; } set { fsm.Name = value; } }
	public FsmVariables FsmVariables { get { return fsm.Variables; } }

	void Awake()
	{
		if (fsm.Owner != this)
			fsm = new Fsm(fsm);
		fsm.Init(this);
	}

	void OnEnable()
	{
		fsm.OnEnable();
	}

	void Start()
	{
		if (!fsm.Started)
			fsm.Start();
	}

	void Update()
	{
		fsm.Update();
	}

	void LateUpdate()
	{
		fsm.LateUpdate();
	}

	void OnDisable()
	{
		fsm.OnDisable();
	}

	public void SendEvent(string eventName)
	{
		fsm.Event(eventName);
	}

	/// <summary>Sends the event to every enabled FSM of the active objects.</summary>
	public static void BroadcastEvent(string eventName)
	{
		foreach (var fsm in FindObjectsOfType<PlayMakerFSM>().ToList())
			fsm.Fsm.Event(eventName);
	}
}

public class PlayMakerGUI : MonoBehaviour
{
	public static bool EnableStateLabels { get; set; }
}
