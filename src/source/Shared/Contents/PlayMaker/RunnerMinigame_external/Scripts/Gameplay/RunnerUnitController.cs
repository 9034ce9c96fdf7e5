/*
 * Builds a runner unit's model from resource parts and wires its animations into a PlayMaker FSM.
 * Start caches the FSM variables, and InitModel then writes to them. The first part that loads
 * becomes the animated root. Each later part has its skinned meshes rebuilt onto the root's bones.
 * Animation clips named in a RunnerAnimationSet are copied onto the root and their names are
 * passed to the FSM.
 */
using HutongGames.PlayMaker;
using UnityEngine;

public class RunnerUnitController : MonoBehaviour
{
	/// <summary>
	/// Handles to the FSM variables; they must be fetched before InitModel assigns their values.
	/// </summary>
	private FsmGameObject _animationRoot;

	private FsmFloat _timeScale;

	private FsmString _animIdle;

	private FsmString _animRun;

	private FsmString _animDamage;

	private FsmString _animMoveLeft;

	private FsmString _animMoveRight;

	private FsmString _animJump;

	private FsmString _animDeath;

	private FsmString _animWin;

	public PlayMakerFSM Fsm;

	public string[] Parts;

	public RunnerRoute CurrentRouteSection;

	public RunnerController.PathType CurrentPath;

	public float Distance;

	public float SplineT;

	private void Start()
	{
		_animationRoot = Fsm.Fsm.GetFsmGameObject("AnimationRoot");
		_timeScale = Fsm.Fsm.GetFsmFloat("TimeScale");
		_animIdle = Fsm.Fsm.GetFsmString("AnimIdle");
		_animRun = Fsm.Fsm.GetFsmString("AnimRun");
		_animDamage = Fsm.Fsm.GetFsmString("AnimDamage");
		_animMoveLeft = Fsm.Fsm.GetFsmString("AnimMoveLeft");
		_animMoveRight = Fsm.Fsm.GetFsmString("AnimMoveRight");
		_animJump = Fsm.Fsm.GetFsmString("AnimJump");
		_animWin = Fsm.Fsm.GetFsmString("AnimWin");
		_animDeath = Fsm.Fsm.GetFsmString("AnimDeath");
		base.gameObject.AddComponent<UnitLightProbesExtender>();
		InitModel(1f, Parts);
	}

	/// <summary>
	/// Does nothing when parts is null. Parts that fail to load are logged and skipped, so the root
	/// is the first part that loads, not necessarily parts[0].
	/// </summary>
	public void InitModel(float scale, string[] parts)
	{
		if (parts == null)
		{
			return;
		}
		GameObject gameObject = null;
		HelmParams helmParams = null;
		for (int i = 0; i < parts.Length; i++)
		{
			string text = parts[i];
			GameObject gameObject2 = (GameObject)Utils.LoadResource(text);
			if (gameObject2 == null)
			{
				Utils.LogForce("CANT LOAD PART", text);
			}
			else if (gameObject == null)
			{
				// The root is parented at the unit's origin and published to the FSM as
				// AnimationRoot.
				gameObject = Utils.MakeGameObj(gameObject2, null);
				gameObject.transform.parent = base.transform;
				_animationRoot.Value = gameObject;
				gameObject.transform.localPosition = default(Vector3);
				gameObject.transform.localRotation = Quaternion.identity;
				helmParams = gameObject.GetComponent<HelmParams>();
			}
			else
			{
				// When the root's HelmParams hides the helmet, any later part whose path contains
				// "head" is skipped.
				if ((bool)helmParams && !helmParams.ShowHelmet && text.Contains("head"))
				{
					continue;
				}
				// The part is only a template: its renderers are copied onto the root skeleton and
				// the instance is then destroyed.
				GameObject gameObject3 = Utils.MakeGameObj(gameObject2, null);
				SkinnedMeshRenderer[] componentsInChildren = gameObject3.GetComponentsInChildren<SkinnedMeshRenderer>();
				SkinnedMeshRenderer[] array = componentsInChildren;
				foreach (SkinnedMeshRenderer thisRenderer in array)
				{
					ProcessBonedObject(thisRenderer, gameObject);
				}
				Object.Destroy(gameObject3);
			}
		}
		// The RunnerAnimationSet is searched for under this object, which at this point includes
		// the newly built model.
		RunnerAnimationSet componentInChildren = GetComponentInChildren<RunnerAnimationSet>();
		if (componentInChildren != null)
		{
			_animIdle.Value = GetAnimName(componentInChildren.Idle);
			_animRun.Value = GetAnimName(componentInChildren.Run);
			_animDamage.Value = GetAnimName(componentInChildren.Damage);
			_animMoveLeft.Value = GetAnimName(componentInChildren.MoveLeft);
			_animMoveRight.Value = GetAnimName(componentInChildren.MoveRight);
			_animJump.Value = GetAnimName(componentInChildren.Jump);
			_animDeath.Value = GetAnimName(componentInChildren.Death);
			_animWin.Value = GetAnimName(componentInChildren.Win);
			// Each listed path is loaded as a resource, and the clip named by its suffix is copied
			// onto the root's Animation under that name. Paths that fail to load are skipped.
			foreach (string item in componentInChildren.GetAnimationList())
			{
				string animName = GetAnimName(item);
				GameObject gameObject4 = (GameObject)Utils.LoadResource(item);
				if (gameObject4 != null)
				{
					AnimationClip clip = gameObject4.animation.GetClip(animName);
					gameObject.animation.AddClip(clip, animName);
				}
			}
		}
	}

	/// <summary>
	/// Returns the text after the first '@'. For "units/hero@Run" it returns "Run"; a path without
	/// '@', or a null or empty one, gives an empty string.
	/// </summary>
	private string GetAnimName(string animationPath)
	{
		if (!string.IsNullOrEmpty(animationPath))
		{
			string[] array = animationPath.Split('@');
			if (array.Length > 1)
			{
				return array[1];
			}
		}
		return string.Empty;
	}

	/// <summary>
	/// Recreates a skinned mesh under rootObj, binding each bone by name to the matching child of
	/// the root. This lets a separately loaded part animate with the root's skeleton.
	/// </summary>
	private void ProcessBonedObject(SkinnedMeshRenderer thisRenderer, GameObject rootObj)
	{
		if (rootObj == null)
		{
			return;
		}
		GameObject gameObject = new GameObject(thisRenderer.gameObject.name);
		gameObject.transform.parent = rootObj.transform;
		SkinnedMeshRenderer skinnedMeshRenderer = gameObject.AddComponent<SkinnedMeshRenderer>();
		// Objects whose names start with "Worm" keep updating while off-screen.
		if (gameObject.name.StartsWith("Worm"))
		{
			skinnedMeshRenderer.updateWhenOffscreen = true;
		}
		Transform[] array = new Transform[thisRenderer.bones.Length];
		for (int i = 0; i < thisRenderer.bones.Length; i++)
		{
			array[i] = Utils.FindChildByName(rootObj.transform, thisRenderer.bones[i].name);
		}
		skinnedMeshRenderer.bones = array;
		skinnedMeshRenderer.sharedMesh = thisRenderer.sharedMesh;
		skinnedMeshRenderer.sharedMaterials = thisRenderer.sharedMaterials;
		// The light probe anchor is matched by name; without one the root transform is used.
		if (thisRenderer.lightProbeAnchor != null)
		{
			skinnedMeshRenderer.lightProbeAnchor = Utils.FindChildByName(rootObj.transform, thisRenderer.lightProbeAnchor.name);
		}
		else
		{
			skinnedMeshRenderer.lightProbeAnchor = rootObj.transform;
		}
	}

	/// <summary>
	/// Returns the spline of the unit's current path on its current route section.
	/// </summary>
	public CRSpline GetUnitSpline()
	{
		return CurrentRouteSection.GetSpline(CurrentPath);
	}
}
