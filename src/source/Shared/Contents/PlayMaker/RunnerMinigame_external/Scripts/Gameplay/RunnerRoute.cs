/*
 * Turns a runner route's point arrays into CRSpline objects and hands them out by path type. Init
 * must run before GetSpline or CameraSpline, because both look up a spline in Splines by the index
 * of an array in Trajectories. Splines is kept parallel to Trajectories, with a null entry
 * wherever an array is empty. The three filtered floor lists are built and cached on first read.
 * In the editor, ticking Refresh rebuilds the splines the next time gizmos are drawn.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class RunnerRoute : MonoBehaviour
{
	/// <summary>
	/// These caches stay null until the matching property is first read and are never cleared, so
	/// later edits to the floor arrays are not reflected.
	/// </summary>
	private List<Transform> _filteredFloorTrajectory1;

	private List<Transform> _filteredFloorTrajectory2;

	private List<Transform> _filteredFloorTrajectory3;

	public Transform Joint1;

	public Transform Joint2;

	public Transform[] FloorTrajectory1;

	public Transform[] FloorTrajectory2;

	public Transform[] FloorTrajectory3;

	public Transform[] TopTrajectory;

	public Transform[] LeftUpTrajectory;

	public Transform[] LeftDownTrajectory;

	public Transform[] RightUpTrajectory;

	public Transform[] RightDownTrajectory;

	public Transform[] CameraTrajectory;

	public int PrefabIndex;

	public bool Refresh;

	public List<GameObject> Obstacles = new List<GameObject>();

	public List<GameObject> Bonuses = new List<GameObject>();

	public List<Transform[]> Trajectories { get; private set; }

	public List<CRSpline> Splines { get; private set; }

	public List<Transform> FilteredTrajectory1
	{
		get
		{
			// A point is kept if it has no RunnerRoutePoint in its children, or has one whose
			// DontSpawnObstacles is false.
			return _filteredFloorTrajectory1 ?? (_filteredFloorTrajectory1 = FloorTrajectory1.Where(delegate(Transform p)
			{
				RunnerRoutePoint componentInChildren = p.gameObject.GetComponentInChildren<RunnerRoutePoint>();
				return componentInChildren == null || !componentInChildren.DontSpawnObstacles;
			}).ToList());
		}
	}

	public List<Transform> FilteredTrajectory2
	{
		get
		{
			return _filteredFloorTrajectory2 ?? (_filteredFloorTrajectory2 = FloorTrajectory2.Where(delegate(Transform p)
			{
				RunnerRoutePoint componentInChildren = p.gameObject.GetComponentInChildren<RunnerRoutePoint>();
				return componentInChildren == null || !componentInChildren.DontSpawnObstacles;
			}).ToList());
		}
	}

	public List<Transform> FilteredTrajectory3
	{
		get
		{
			return _filteredFloorTrajectory3 ?? (_filteredFloorTrajectory3 = FloorTrajectory3.Where(delegate(Transform p)
			{
				RunnerRoutePoint componentInChildren = p.gameObject.GetComponentInChildren<RunnerRoutePoint>();
				return componentInChildren == null || !componentInChildren.DontSpawnObstacles;
			}).ToList());
		}
	}

	public CRSpline CameraSpline
	{
		get
		{
			// CameraTrajectory is added to Trajectories ninth, so this reads Splines[8].
			return Splines[Trajectories.IndexOf(CameraTrajectory)];
		}
	}

	public void Init()
	{
		// Trajectories is built only once, so later Init calls rebuild Splines from the arrays
		// already in the list.
		if (Trajectories == null)
		{
			Trajectories = new List<Transform[]>();
			Trajectories.Add(FloorTrajectory1);
			Trajectories.Add(FloorTrajectory2);
			Trajectories.Add(FloorTrajectory3);
			Trajectories.Add(TopTrajectory);
			Trajectories.Add(LeftUpTrajectory);
			Trajectories.Add(LeftDownTrajectory);
			Trajectories.Add(RightUpTrajectory);
			Trajectories.Add(RightDownTrajectory);
			Trajectories.Add(CameraTrajectory);
		}
		Splines = new List<CRSpline>();
		foreach (Transform[] trajectory in Trajectories)
		{
			// Empty arrays still get a null slot, which keeps indexes aligned. For example, an
			// empty TopTrajectory leaves Splines[3] null, and GetSpline(Up) then returns null.
			if (trajectory.Length > 0)
			{
				Splines.Add(new CRSpline(trajectory));
			}
			else
			{
				Splines.Add(null);
			}
		}
	}

	private void OnDrawGizmos()
	{
		// Refresh acts as a one-shot inspector toggle and is cleared right after use.
		if (Refresh)
		{
			Init();
			Refresh = false;
		}
		if (Splines == null)
		{
			return;
		}
		foreach (CRSpline spline in Splines)
		{
			if (spline != null)
			{
				spline.GizmoDraw(0f);
			}
		}
	}

	public CRSpline GetSpline(RunnerController.PathType pathType)
	{
		RunnerController.PathType pathType2 = pathType;
		switch (pathType2)
		{
		case RunnerController.PathType.Center:
			// Center, Left and Right map to floor trajectories 1, 2 and 3 in that order.
			return Splines[Trajectories.IndexOf(FloorTrajectory1)];
		case RunnerController.PathType.Left:
			return Splines[Trajectories.IndexOf(FloorTrajectory2)];
		case RunnerController.PathType.Right:
			return Splines[Trajectories.IndexOf(FloorTrajectory3)];
		case RunnerController.PathType.Up:
			return Splines[Trajectories.IndexOf(TopTrajectory)];
		case RunnerController.PathType.LeftUp:
			return Splines[Trajectories.IndexOf(LeftUpTrajectory)];
		case RunnerController.PathType.LeftDown:
			return Splines[Trajectories.IndexOf(LeftDownTrajectory)];
		case RunnerController.PathType.RightUp:
			return Splines[Trajectories.IndexOf(RightUpTrajectory)];
		case RunnerController.PathType.RightDown:
			return Splines[Trajectories.IndexOf(RightDownTrajectory)];
		default:
			// Any other path type falls back to the center floor spline.
			return Splines[Trajectories.IndexOf(FloorTrajectory1)];
		}
	}
}
