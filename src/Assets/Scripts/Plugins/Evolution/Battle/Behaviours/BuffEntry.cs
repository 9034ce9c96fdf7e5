/*
 * Wraps a buff icon whose show, move and death animations run in a PlayMaker FSM, driven through
 * the GoMove and GoDie events and its TargetPos variable. Init must run before the other members.
 */
using HutongGames.PlayMaker;
using UnityEngine;

public class BuffEntry : MonoBehaviour
{
	public UISprite Bg;
	public UISprite Icon;
	public UILabel CountLabel;
	
	public const float ICON_WIDTH = 126f;
	public const float ICON_HEIGHT = 97f;

	private PlayMakerFSM _fsm;
	private FsmVector3 _targetPos;
	public int Index;

	public Vector3 TargetPos
	{
		set { _targetPos.Value = value; }
		get { return _targetPos.Value; }
	}

	public void Die()
	{
		_fsm.Fsm.Event("GoDie");
	}

	internal void Move()
	{
		_fsm.Fsm.Event("GoMove");
	}

	internal void Init()
	{
		_fsm = GetComponent<PlayMakerFSM>();
		_targetPos = _fsm.Fsm.GetFsmVector3("TargetPos");
		
		// Scales the icon to fit 126×97 while keeping its aspect ratio: a 252×97 sprite gives 0.5,
		// so it becomes 126×48.5.
		float x = ICON_WIDTH / Icon.sprite.inner.width;
		float y = ICON_HEIGHT / Icon.sprite.inner.height;
		float curr = Mathf.Min(x, y);

		Icon.transform.localScale = new Vector3(Icon.sprite.inner.width * curr, Icon.sprite.inner.height * curr, 1);
	}
}
