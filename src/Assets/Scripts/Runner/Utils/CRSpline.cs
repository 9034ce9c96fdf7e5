/*
 * Evaluates a Catmull-Rom spline, where each section runs between two inner points and uses their
 * outer neighbours as tangents. At construction it samples the curve into cumulative-length
 * tables. GetConstPathPercFromTimePerc uses these tables to turn a fraction of distance into a
 * curve parameter for the constant-speed methods. Built from Transforms, it also pads mirrored end
 * points and keeps each pose for GetRotation.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;

public class CRSpline {
	#region Fields

	private float _pathLength;

	private float[] _timesTable;
	private float[] _lengthsTable;

	private Vector3[] _points;

	private List<Tuple<Vector3, Quaternion>> _rotations;

	#endregion

	#region Constructors

	/// <summary>
	/// Points are used as given, so the first and last act only as tangents and at least four are
	/// needed. No rotations are stored, so GetRotation needs the Transform constructor.
	/// </summary>
	public CRSpline(params Vector3[] points) {
		_points = new Vector3[points.Length];
		Array.Copy(points, _points, points.Length);

		StoreTimeToLenTables(_points.Length * 16);
	}

	public CRSpline(Transform[] points) {
		_points = points.Select(p => p.position).ToArray();
		_rotations = new List<Tuple<Vector3, Quaternion>>();
		for (int i = 0; i < points.Length; ++i) {
			_rotations.Add(new Tuple<Vector3, Quaternion>(points[i].position, points[i].rotation));
		}

		const int additionalPoints = 2;
		var newPoints = new Vector3[_points.Length + additionalPoints];

		Array.Copy(_points, 0, newPoints, 1, _points.Length);

		// Each end gets a phantom point mirrored through its neighbour so the curve passes through
		// every transform. Ends (0,0,0) and (1,0,0) give a phantom at (-1,0,0). At least two
		// transforms are needed.
		newPoints[0] = newPoints[1] + (newPoints[1] - newPoints[2]);
		newPoints[newPoints.Length - 1] = newPoints[newPoints.Length - 2] +
		                                  (newPoints[newPoints.Length - 2] - newPoints[newPoints.Length - 3]);

		_points = newPoints;

		StoreTimeToLenTables(_points.Length * 16);
	}

	#endregion

	#region Properties

	public float PathLength {
		get {
			return _pathLength;
		}
	}

	#endregion

	#region Public methods

	/// <summary>
	/// Vrací bod křivky
	/// </summary>
	/// <param name="t">Parametr Cat. Romové křivky (0.0 - 1.0)</param>
	public Vector3 Interp(float t) {
		// Six points give three sections: t 0.5 maps to section 1 with u 0.5, and t 1 stays in
		// section 2 with u 1 instead of indexing past the array.
		var numSections = _points.Length - 3;
		var currPt = Mathf.Min(Mathf.FloorToInt(t * numSections), numSections - 1);
		var u = t * numSections - currPt;

		var a = _points[currPt];
		var b = _points[currPt + 1];
		var c = _points[currPt + 2];
		var d = _points[currPt + 3];

		return 0.5f * ((-a + 3f * b - 3f * c + d) * (u * u * u) + (2f * a - 5f * b + 4f * c - d) * (u * u) + (-a + c) * u + 2f * b);
	}

	/// <summary>
	/// Nearness is straight-line distance to the recorded transform positions, not distance along
	/// the curve.
	/// </summary>
	public Quaternion GetRotation(Vector3 pos) {
		float min1 = float.MaxValue;
		int min1index = 0;
		float min2 = float.MaxValue;
		int min2index = 0;
		for (int i = 0; i < _rotations.Count; ++i) {
			var rot = _rotations[i];
			float distance = Vector3.Distance(rot.Item1, pos);
			if (distance < min1) {
				min1 = distance;
				min1index = i;
			}
		}

		for (int i = 0; i < _rotations.Count; ++i) {
			var rot = _rotations[i];
			float distance = Vector3.Distance(rot.Item1, pos);
			if (distance < min2 && min1index != i) {
				min2 = distance;
				min2index = i;
			}
		}

		int biggerIndex;

		// Ordering by index makes the blend always run from the earlier transform toward the later
		// one.
		if (min1index > min2index) {
			biggerIndex = min1index;
			min1index = min2index;
			min2index = biggerIndex;
		}

		var d1 = Vector3.Distance(pos, _rotations[min1index].Item1);
		var d2 = Vector3.Distance(pos, _rotations[min2index].Item1);

		// Distances 1 and 3 give 0.25, mostly the earlier rotation.
		var proportion1 = d1 / (d1 + d2);

		return Quaternion.Slerp(_rotations[min1index].Item2, _rotations[min2index].Item2, proportion1);
	}

	public Vector3 InterpConstantSpeed(float t) {
		var pathPercentage = GetConstPathPercFromTimePerc(t);
		return Interp(pathPercentage);
	}

	private float GetConstPathPercFromTimePerc(float t) {
		if (t > 0f && t < 1f) {
			var len = _pathLength * t;

			float t1 = 0, t2 = 0, len1 = 0, len2 = 0;
			for (int i = _lengthsTable.Length, j = 0; j < i; j++) {
				if (_lengthsTable[j] > len) {
					t2 = _timesTable[j];
					len2 = _lengthsTable[j];
					if (j > 0) {
						len1 = _lengthsTable[j - 1];
						break;
					}

					break;
				}

				t1 = _timesTable[j];
			}

			// With PathLength 10 and t 0.25 the target is 2.5. Between samples (0.1, 2) and (0.15,
			// 3) this gives 0.125.
			t = t1 + ((len - len1) / (len2 - len1)) * (t2 - t1);
		}

		if (t > 1f) {
			t = 1f;
		} else if (t < 0f) {
			t = 0f;
		}

		return t;
	}

	/// <summary>
	/// Entry i-1 holds parameter dt times i and the running chord length, so the last entry is t 1
	/// with the full PathLength. Four points sample 64 steps.
	/// </summary>
	internal void StoreTimeToLenTables(int p_subdivisions) {
		_pathLength = 0;
		float dt = 1f / p_subdivisions;

		_timesTable = new float[p_subdivisions];
		_lengthsTable = new float[p_subdivisions];

		// first point
		Vector3 pos = Interp(0);
		for (int i = 1; i < p_subdivisions + 1; i++) {
			var t = dt * i;
			var pt = Interp(t);
			_pathLength += Vector3.Distance(pt, pos);
			pos = pt;

			_timesTable[i - 1] = t;
			_lengthsTable[i - 1] = _pathLength;
		}
	}

	/// <summary>
	/// Vrací derivaci (rychlost) křivky
	/// </summary>
	/// <param name="t">Parametr Cat. Romové křivky (0.0 - 1.0)</param>
	public Vector3 Velocity(float t) {
		// Differentiates Interp with respect to the section parameter u, not t, so the result is
		// not scaled by the section count.
		var numSections = _points.Length - 3;
		var currPt = Mathf.Min(Mathf.FloorToInt(t * numSections), numSections - 1);
		var u = t * numSections - currPt;

		var a = _points[currPt];
		var b = _points[currPt + 1];
		var c = _points[currPt + 2];
		var d = _points[currPt + 3];

		return 1.5f * (-a + 3f * b - 3f * c + d) * (u * u) + (2f * a - 5f * b + 4f * c - d) * u + .5f * c - .5f * a;
	}

	public Vector3 VelocityConstantSpeed(float t) {
		var pathPercentage = GetConstPathPercFromTimePerc(t);
		return Velocity(pathPercentage);
	}

	public void GizmoDraw(float t) {
		Gizmos.color = Color.white;
		var prevPt = Interp(0);
		for (var i = 1; i <= 20; i++) {
			var pm = (float)i / 20;
			var currPt = Interp(pm);
			Gizmos.DrawLine(currPt, prevPt);
			prevPt = currPt;
		}

		// Draw line for velocity
		Gizmos.color = Color.blue;
		var pos = Interp(t);
		Gizmos.DrawLine(pos, pos + Velocity(t));
	}

	#endregion
}
