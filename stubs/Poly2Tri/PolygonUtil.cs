// Stand-in for Poly2Tri's PolygonUtil (the Poly2Tri polygon library, not served by NuGet here): the
// polygon tests: a point inside a polygon, two polygons' edges crossing, one polygon inside another.
using System;
using System.Collections.Generic;

namespace Poly2Tri
{
	public static class PolygonUtil
	{
		/// <summary>Even-odd rule: a ray from the point crosses the outline an odd number of times.</summary>
		public static bool PolygonContainsPoint(IList<Point2D> polygon, Point2D p)
		{
			var inside = false;
			for (int i = 0, j = polygon.Count - 1; i < polygon.Count; j = i++)
			{
				var a = polygon[i];
				var b = polygon[j];
				if ((a.Y > p.Y) != (b.Y > p.Y) && p.X < (b.X - a.X) * (p.Y - a.Y) / (b.Y - a.Y) + a.X)
					inside = !inside;
			}
			return inside;
		}

		/// <summary>True when an edge of one polygon touches or crosses an edge of the other.</summary>
		public static bool PolygonsIntersect2D(IList<Point2D> poly1, Rect2D boundRect1, IList<Point2D> poly2, Rect2D boundRect2)
		{
			if (poly1 == null || poly1.Count < 3 || poly2 == null || poly2.Count < 3)
				return false;
			var epsilon = Math.Max(Math.Min(boundRect1.Width, boundRect2.Width) * 0.001, 1e-12);
			if (!boundRect1.Intersects(boundRect2, epsilon))
				return false;
			for (var i = 0; i < poly1.Count; i++)
			{
				var a = poly1[i];
				var b = poly1[(i + 1) % poly1.Count];
				for (var j = 0; j < poly2.Count; j++)
					if (SegmentsIntersect(a, b, poly2[j], poly2[(j + 1) % poly2.Count], epsilon))
						return true;
			}
			return false;
		}

		/// <summary>True when poly2 lies inside poly1 (with runIntersectionTest, no edges crossing either).</summary>
		public static bool PolygonContainsPolygon(IList<Point2D> poly1, Rect2D boundRect1, IList<Point2D> poly2, Rect2D boundRect2, bool runIntersectionTest)
		{
			if (poly1 == null || poly1.Count < 3 || poly2 == null || poly2.Count < 3)
				return false;
			var epsilon = Math.Max(Math.Min(boundRect1.Width, boundRect2.Width) * 0.001, 1e-12);
			if (!boundRect1.Contains(boundRect2, epsilon))
				return false;
			if (runIntersectionTest && PolygonsIntersect2D(poly1, boundRect1, poly2, boundRect2))
				return false;
			foreach (var p in poly2)
				if (!PolygonContainsPoint(poly1, p))
					return false;
			return true;
		}

		static bool SegmentsIntersect(Point2D a, Point2D b, Point2D c, Point2D d, double epsilon)
		{
			var d1 = Polygon.Cross(c, d, a);
			var d2 = Polygon.Cross(c, d, b);
			var d3 = Polygon.Cross(a, b, c);
			var d4 = Polygon.Cross(a, b, d);
			if (((d1 > epsilon && d2 < -epsilon) || (d1 < -epsilon && d2 > epsilon)) &&
				((d3 > epsilon && d4 < -epsilon) || (d3 < -epsilon && d4 > epsilon)))
				return true;
			return (Math.Abs(d1) <= epsilon && OnSegment(c, d, a, epsilon)) ||
				(Math.Abs(d2) <= epsilon && OnSegment(c, d, b, epsilon)) ||
				(Math.Abs(d3) <= epsilon && OnSegment(a, b, c, epsilon)) ||
				(Math.Abs(d4) <= epsilon && OnSegment(a, b, d, epsilon));
		}

		static bool OnSegment(Point2D a, Point2D b, Point2D p, double epsilon)
		{
			return p.X >= Math.Min(a.X, b.X) - epsilon && p.X <= Math.Max(a.X, b.X) + epsilon &&
				p.Y >= Math.Min(a.Y, b.Y) - epsilon && p.Y <= Math.Max(a.Y, b.Y) + epsilon;
		}
	}
}
