// Stands in for PlayMaker's standard actions (HutongGames.PlayMaker.Actions, not rebuilt) that the FSM
// assets use: SetBoolValue and SetFloatValue set a variable on entering the state and finish; DestroySelf destroys the
// FSM's game object.
namespace HutongGames.PlayMaker.Actions
{
	public class SetBoolValue : FsmStateAction
	{
		public FsmBool boolVariable;
		public FsmBool boolValue;

		public override void OnEnter()
		{
			boolVariable.Value = boolValue.Value;
			Finish();
		}
	}

	public class SetFloatValue : FsmStateAction
	{
		public FsmFloat floatVariable;
		public FsmFloat floatValue;

		public override void OnEnter()
		{
			floatVariable.Value = floatValue.Value;
			Finish();
		}
	}

	public class DestroySelf : FsmStateAction
	{
		public override void OnEnter()
		{
			UnityEngine.Object.Destroy(Owner);
			Finish();
		}
	}
}
