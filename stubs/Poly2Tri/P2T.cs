// Stand-in for Poly2Tri's P2T.Triangulate and DelaunayTriangle (the Poly2Tri polygon library, not
// served by NuGet here): cuts a simple polygon into triangles by ear clipping (not a Delaunay
// triangulation, but the same triangles cover the same area), kept in the polygon's Triangles.
using System.Collections.Generic;

namespace Poly2Tri
{
	public class DelaunayTriangle
	{
		public readonly TriangulationPoint[] Points;

		public DelaunayTriangle(TriangulationPoint a, TriangulationPoint b, TriangulationPoint c)
		{
			Points = new[] { a, b, c };
		}
	}

	public static class P2T
	{
		public static void Triangulate(Polygon polygon)
		{
			var points = new List<TriangulationPoint>(polygon.Points);
			var area = 0.0;
			for (var i = 0; i < points.Count; i++)
			{
				var a = points[i];
				var b = points[(i + 1) % points.Count];
				area += a.X * b.Y - b.X * a.Y;
			}
			if (area < 0)
				points.Reverse();

			var triangles = new List<DelaunayTriangle>();
			var guard = points.Count * points.Count;
			while (points.Count > 3 && guard-- > 0)
			{
				for (var i = 0; i < points.Count; i++)
				{
					var prev = points[(i + points.Count - 1) % points.Count];
					var cur = points[i];
					var next = points[(i + 1) % points.Count];
					if (IsEar(points, prev, cur, next))
					{
						triangles.Add(new DelaunayTriangle(prev, cur, next));
						points.RemoveAt(i);
						break;
					}
				}
			}
			if (points.Count == 3)
				triangles.Add(new DelaunayTriangle(points[0], points[1], points[2]));
			polygon.SetTriangles(triangles);
		}

		/// <summary>A convex corner (counter-clockwise outline) with no other point inside its triangle.</summary>
		static bool IsEar(List<TriangulationPoint> points, TriangulationPoint a, TriangulationPoint b, TriangulationPoint c)
		{
			if (Polygon.Cross(a, b, c) <= 0)
				return false;
			foreach (var p in points)
			{
				if (p == a || p == b || p == c)
					continue;
				if (Polygon.Cross(a, b, p) >= 0 && Polygon.Cross(b, c, p) >= 0 && Polygon.Cross(c, a, p) >= 0)
					return false;
			}
			return true;
		}
	}
}
