// Stand-in for Poly2Tri's Polygon (the Poly2Tri polygon library, not served by NuGet here): a closed
// outline of points with its bounds, clean-up (duplicate neighbours, points on a straight edge),
// shrinking, the point-in-polygon test, and the triangles that P2T.Triangulate makes of it.
using System;
using System.Collections.Generic;

namespace Poly2Tri
{
	public class Polygon : List<Point2D>
	{
		const double Epsilon = 1e-12;

		readonly List<DelaunayTriangle> _triangles = new List<DelaunayTriangle>();

		public Polygon(IList<PolygonPoint> points)
		{
			foreach (var p in points)
				Add(p);
		}

		public new TriangulationPoint this[int index]
		{
			get { return (TriangulationPoint)base[index]; }
		}

		public IList<TriangulationPoint> Points
		{
			get { return ConvertAll(p => (TriangulationPoint)p); }
		}

		/// <summary>The triangles of the last P2T.Triangulate.</summary>
		public IList<DelaunayTriangle> Triangles
		{
			get { return _triangles; }
		}

		public Rect2D Bounds
		{
			get
			{
				var bounds = new Rect2D();
				foreach (var p in this)
					bounds.AddPoint(p);
				return bounds;
			}
		}

		/// <summary>Removes a point equal to the one before it (the last counts as before the first).</summary>
		public void RemoveDuplicateNeighborPoints()
		{
			for (var i = Count - 1; i >= 0 && Count > 1; i--)
			{
				var previous = base[(i + Count - 1) % Count];
				if (Math.Abs(base[i].X - previous.X) <= Epsilon && Math.Abs(base[i].Y - previous.Y) <= Epsilon)
					RemoveAt(i);
			}
		}

		/// <summary>Removes the points that lie on the straight line between their neighbours.</summary>
		public void Simplify()
		{
			for (var i = Count - 1; i >= 0 && Count > 3; i--)
			{
				var previous = base[(i + Count - 1) % Count];
				var next = base[(i + 1) % Count];
				if (Math.Abs(Cross(previous, base[i], next)) <= Epsilon)
					RemoveAt(i);
			}
		}

		/// <summary>Shrinks the outline toward its centroid by that share of its size (0.1: a tenth).</summary>
		public void Scale(double amount)
		{
			double cx = 0, cy = 0;
			foreach (var p in this)
			{
				cx += p.X;
				cy += p.Y;
			}
			cx /= Count;
			cy /= Count;
			var factor = 1.0 - amount;
			foreach (var p in this)
			{
				p.X = cx + (p.X - cx) * factor;
				p.Y = cy + (p.Y - cy) * factor;
			}
		}

		public bool IsPointInside(TriangulationPoint p)
		{
			return PolygonUtil.PolygonContainsPoint(this, p);
		}

		internal static double Cross(Point2D a, Point2D b, Point2D c)
		{
			return (b.X - a.X) * (c.Y - a.Y) - (b.Y - a.Y) * (c.X - a.X);
		}

		internal void SetTriangles(IEnumerable<DelaunayTriangle> triangles)
		{
			_triangles.Clear();
			_triangles.AddRange(triangles);
		}
	}
}
