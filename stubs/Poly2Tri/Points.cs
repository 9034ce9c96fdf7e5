// Stand-in for Poly2Tri's points and bounds (the Poly2Tri polygon library, not served by NuGet here):
// Point2D, TriangulationPoint, PolygonPoint and Rect2D.
using System;

namespace Poly2Tri
{
	public class Point2D
	{
		public double X;
		public double Y;

		public Point2D(double x, double y)
		{
			X = x;
			Y = y;
		}

		public float Xf { get { return (float)X; } }
		public float Yf { get { return (float)Y; } }

		public override string ToString()
		{
			return "[" + X + "," + Y + "]";
		}
	}

	public class TriangulationPoint : Point2D
	{
		public TriangulationPoint(double x, double y) : base(x, y) { }
	}

	public class PolygonPoint : TriangulationPoint
	{
		public PolygonPoint(double x, double y) : base(x, y) { }
	}

	/// <summary>An axis-aligned box: MinX..MaxX, MinY..MaxY.</summary>
	public class Rect2D
	{
		public double MinX = double.MaxValue;
		public double MaxX = double.MinValue;
		public double MinY = double.MaxValue;
		public double MaxY = double.MinValue;

		public float Width { get { return (float)(MaxX - MinX); } }
		public float Height { get { return (float)(MaxY - MinY); } }

		internal void AddPoint(Point2D p)
		{
			MinX = Math.Min(MinX, p.X);
			MaxX = Math.Max(MaxX, p.X);
			MinY = Math.Min(MinY, p.Y);
			MaxY = Math.Max(MaxY, p.Y);
		}

		internal bool Intersects(Rect2D r, double epsilon)
		{
			return r.MinX <= MaxX + epsilon && r.MaxX >= MinX - epsilon && r.MinY <= MaxY + epsilon && r.MaxY >= MinY - epsilon;
		}

		internal bool Contains(Rect2D r, double epsilon)
		{
			return r.MinX >= MinX - epsilon && r.MaxX <= MaxX + epsilon && r.MinY >= MinY - epsilon && r.MaxY <= MaxY + epsilon;
		}
	}
}
