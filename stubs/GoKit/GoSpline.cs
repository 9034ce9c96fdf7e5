// Stand-in for GoKit's GoSpline (Prime31's GoKit tween library, not rebuilt): a path through nodes, as
// GoKit solves it: two nodes a straight line, three a quadratic and four a cubic Bezier curve, more a
// Catmull-Rom curve through all of them.
using System.Collections.Generic;

using UnityEngine;

public class GoSpline
{
	readonly List<Vector3> _nodes;

	public GoSpline(Vector3[] nodes)
	{
		_nodes = new List<Vector3>(nodes);
	}

	/// <summary>The point at t (0..1) along the path.</summary>
	public Vector3 getPointOnPath(float t)
	{
		var n = _nodes;
		if (n.Count == 0)
			return Vector3.zero;
		if (n.Count == 1)
			return n[0];
		var u = 1f - t;
		switch (n.Count)
		{
			case 2:
				return n[0] + (n[1] - n[0]) * t;
			case 3:
				return u * u * n[0] + 2f * u * t * n[1] + t * t * n[2];
			case 4:
				return u * u * u * n[0] + 3f * u * u * t * n[1] + 3f * u * t * t * n[2] + t * t * t * n[3];
		}
		var sections = n.Count - 1;
		var section = Mathf.Min(Mathf.FloorToInt(t * sections), sections - 1);
		var s = t * sections - section;
		var p0 = n[Mathf.Max(section - 1, 0)];
		var p1 = n[section];
		var p2 = n[section + 1];
		var p3 = n[Mathf.Min(section + 2, n.Count - 1)];
		return 0.5f * ((2f * p1) + (p2 - p0) * s + (2f * p0 - 5f * p1 + 4f * p2 - p3) * s * s + (3f * p1 - p0 - 3f * p2 + p3) * s * s * s);
	}
}
