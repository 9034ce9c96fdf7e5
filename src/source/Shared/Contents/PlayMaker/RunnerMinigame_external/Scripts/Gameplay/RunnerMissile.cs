/*
 * Moves a missile along the route's spline sections toward the enemy, then homes straight at a
 * target point and explodes. Each frame Update advances through three states in order: following
 * the spline, flying directly at TargetPoint, and waiting as a hidden object before
 * self-destruction. It reads and reports through RunnerController.I: the next route section,
 * smoothing, the enemy's position on the route, and the damage call.
 */
using UnityEngine;

public class RunnerMissile : MonoBehaviour
{
	private enum RunnerMissileState
	{
		Default = 0,
		InExplosionRange = 1,
		Exploded = 2
	}

	private float _suicideTimer;

	private RunnerMissileState _currentState;

	public Transform TargetPoint;

	public RunnerRoute CurrentRoute;

	public RunnerController.PathType PathType;

	public float SplineT;

	public float Speed;

	private void Update()
	{
		switch (_currentState)
		{
		case RunnerMissileState.Default:
		{
			// SplineT is clamped to 1 below, so it reaches exactly 1 and restarts at 0 on the next
			// section.
			if (SplineT >= 1f)
			{
				SplineT -= 1f;
				CurrentRoute = RunnerController.I.GetNextSection(CurrentRoute);
			}
			CRSpline spline = CurrentRoute.GetSpline(PathType);
			// Converts distance into a change of the spline parameter. For example, Speed 20,
			// deltaTime 0.05 and PathLength 100 give 0.01.
			float num4 = Speed * Time.deltaTime / spline.PathLength;
			SplineT += num4;
			SplineT = Mathf.Clamp01(SplineT);
			Vector3 position4 = base.transform.position;
			base.transform.position = spline.InterpConstantSpeed(SplineT);
			// Lerping from the previous position makes the missile trail the exact spline point by
			// an amount set by EnemySmoothness.
			base.transform.position = Vector3.Lerp(position4, base.transform.position, Time.deltaTime * RunnerController.I.EnemySmoothness);
			Quaternion rotation = base.transform.rotation;
			base.transform.rotation = spline.GetRotation(base.transform.position);
			// The roll angle is saved before LookAt and restored afterwards, so only pitch and yaw
			// follow the spline velocity.
			float z = base.transform.localRotation.eulerAngles.z;
			base.transform.LookAt(base.transform.position + spline.VelocityConstantSpeed(SplineT));
			base.transform.localRotation = Quaternion.Euler(new Vector3(base.transform.localRotation.eulerAngles.x, base.transform.localRotation.eulerAngles.y, z));
			base.transform.rotation = Quaternion.Slerp(rotation, base.transform.rotation, Time.deltaTime * RunnerController.I.EnemySmoothness);
			// Homing starts once the missile is on the enemy's section and less than 0.1 of the
			// spline parameter behind it, or anywhere ahead of it.
			if (CurrentRoute == RunnerController.I.Enemy.CurrentRouteSection && RunnerController.I.Enemy.SplineT - SplineT < 0.1f)
			{
				_currentState = RunnerMissileState.InExplosionRange;
			}
			break;
		}
		case RunnerMissileState.InExplosionRange:
		{
			base.transform.LookAt(TargetPoint);
			base.transform.position += base.transform.forward * Speed * Time.deltaTime;
			// Explosion triggers within 0.5 units of the target.
			if (!(Vector3.Distance(TargetPoint.position, base.transform.position) < 0.5f))
			{
				break;
			}
			_currentState = RunnerMissileState.Exploded;
			// The object is hidden rather than destroyed, and the damage is applied once because
			// the state changes first. The Exploded state destroys the object after 3 seconds.
			Animation[] componentsInChildren2 = GetComponentsInChildren<Animation>();
			Animation[] array = componentsInChildren2;
			foreach (Animation animation in array)
			{
				animation.Stop();
			}
			MeshRenderer[] componentsInChildren3 = GetComponentsInChildren<MeshRenderer>();
			MeshRenderer[] array2 = componentsInChildren3;
			foreach (MeshRenderer meshRenderer in array2)
			{
				meshRenderer.enabled = false;
			}
			RunnerController.I.DamageMissile(this);
			break;
		}
		case RunnerMissileState.Exploded:
			_suicideTimer += Time.deltaTime;
			if (_suicideTimer > 3f)
			{
				Object.Destroy(base.gameObject);
			}
			break;
		}
	}
}
