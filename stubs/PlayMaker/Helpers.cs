// Stands in for PlayMaker's ActionHelpers, FsmTime and FsmLog (HutongGames.PlayMaker, not rebuilt).
using UnityEngine;

namespace HutongGames.PlayMaker
{
	public static class ActionHelpers
	{
		/// <summary>The PlayMakerFSM on the object whose FSM has the given name.</summary>
		public static PlayMakerFSM GetGameObjectFsm(GameObject go, string fsmName)
		{
			if (go == null)
				return null;
			foreach (var fsm in go.GetComponents<PlayMakerFSM>())
				if (fsm.FsmName == fsmName)
					return fsm;
			return null;
		}

		public static bool IsLoopingWrapMode(WrapMode wrapMode)
		{
			return wrapMode == WrapMode.Loop || wrapMode == WrapMode.PingPong;
		}
	}

	public static class FsmTime
	{
		public static float RealtimeSinceStartup { get { return Time.realtimeSinceStartup; } }
	}

	/// <summary>PlayMaker's editor log of state changes; there is no editor here, the flag is only kept.</summary>
	public class FsmLog
	{
		public static bool LoggingEnabled { get; set; }
	}
}
