using System.Collections.Generic;
using Poly2Tri;
using UnityEngine;

namespace DT
{
	/// <summary>
	/// Виджет NGUI - многоугольная фигура головоломки: закрашенная или её рамка (border). Вершины
	/// хранятся от левого верхнего угла фигуры, в клетках; клетка - CellSize пикселей при Scale 1.
	/// </summary>
	public class PuzzleWidget : UIWidget
	{
		public const float CellSize = 72f;

		/// <summary>Толщина рамки, пиксели</summary>
		public float BorderWidth = 3f;

		protected readonly List<Vector2> _vertices = new List<Vector2>();
		protected Vector2 _leftTop;
		private bool _border;
		private bool _borderInside;
		private float _scale = 1f;

		public float Scale
		{
			get { return _scale; }
			set
			{
				_scale = value;
				MarkAsChanged();
			}
		}

		/// <summary>
		/// Фигура в клетках поля; border - рисовать только рамку, borderInside - рамка внутри контура
		/// </summary>
		public void SetPolygon(List<PuzzleGameGenerator.Vertex> polygon, bool border = false, bool borderInside = false)
		{
			_border = border;
			_borderInside = borderInside;
			_vertices.Clear();
			// Vertices are shifted so the minimum x and y become 0. For example, (3,5),(5,5),(5,7)
			// becomes (0,0),(2,0),(2,2) with _leftTop (3,5). An empty polygon leaves _leftTop at
			// int.MaxValue.
			int minX = int.MaxValue, minY = int.MaxValue;
			foreach (PuzzleGameGenerator.Vertex v in polygon)
			{
				minX = Mathf.Min(minX, v.x);
				minY = Mathf.Min(minY, v.y);
			}
			_leftTop = new Vector2(minX, minY);
			foreach (PuzzleGameGenerator.Vertex v in polygon)
			{
				_vertices.Add(new Vector2(v.x - minX, v.y - minY));
			}
			MarkAsChanged();
		}

		/// <summary>
		/// Фигура в клетках от её угла (y вверх)
		/// </summary>
		public Polygon GetPolygon()
		{
			return MakePolygon(Vector2.zero);
		}

		/// <summary>
		/// Фигура на поле в клетках (y вверх): localPosition - где стоит фигура, leftTop - угол поля, step - клетка поля
		/// </summary>
		public Polygon GetPolygonOnBoard(Vector3 localPosition, Vector2 leftTop, float step)
		{
			// Offset in board cells. Pixel y grows upward while cell y grows downward, hence the
			// reversed subtraction. For example, localPosition (144,-72), leftTop (0,0) and step
			// 72 give (2,1).
			return MakePolygon(new Vector2((localPosition.x - leftTop.x) / step, (leftTop.y - localPosition.y) / step));
		}

		private Polygon MakePolygon(Vector2 offset)
		{
			List<PolygonPoint> points = new List<PolygonPoint>();
			foreach (Vector2 v in _vertices)
			{
				// Cell y points down. Negating it makes the Poly2Tri polygon y-up.
				points.Add(new PolygonPoint(offset.x + v.x, -(offset.y + v.y)));
			}
			return new Polygon(points);
		}

		/// <summary>
		/// Сетка закрашенной фигуры в пикселях виджета - для коллайдера
		/// </summary>
		public Mesh GetMeshForCollider()
		{
			List<Vector3> verts = new List<Vector3>();
			List<int> tris = new List<int>();
			foreach (Vector3[] t in Triangles())
			{
				// Each triangle gets its own three vertices with nothing shared, so index i always
				// refers to vertex i.
				tris.Add(verts.Count);
				verts.Add(t[0]);
				tris.Add(verts.Count);
				verts.Add(t[1]);
				tris.Add(verts.Count);
				verts.Add(t[2]);
			}
			Mesh mesh = new Mesh();
			mesh.vertices = verts.ToArray();
			mesh.triangles = tris.ToArray();
			return mesh;
		}

		/// <summary>Пикселей на клетку</summary>
		protected virtual float CellPixels
		{
			get { return CellSize * _scale; }
		}

		protected Vector3 ToPixels(Vector2 cell)
		{
			// Cell y grows down and pixel y grows up. For example, cell (1,2) at Scale 1 gives
			// (72,-144,0).
			return new Vector3(cell.x * CellPixels, -cell.y * CellPixels, 0f);
		}

		/// <summary>
		/// Треугольники закрашенной фигуры в пикселях виджета
		/// </summary>
		protected List<Vector3[]> Triangles()
		{
			List<Vector3[]> result = new List<Vector3[]>();
			// With fewer than 3 vertices there are no triangles, and Poly2Tri is not called.
			if (_vertices.Count < 3)
			{
				return result;
			}
			Polygon polygon = GetPolygon();
			P2T.Triangulate(polygon);
			foreach (DelaunayTriangle t in polygon.Triangles)
			{
				result.Add(new[]
				{
					ToPixels(new Vector2((float)t.Points[0].X, -(float)t.Points[0].Y)),
					ToPixels(new Vector2((float)t.Points[1].X, -(float)t.Points[1].Y)),
					ToPixels(new Vector2((float)t.Points[2].X, -(float)t.Points[2].Y))
				});
			}
			return result;
		}

		/// <summary>
		/// Четырёхугольники рамки: полоса BorderWidth вдоль каждой стороны (внутрь или по обе стороны контура)
		/// </summary>
		protected List<Vector3[]> BorderQuads()
		{
			List<Vector3[]> result = new List<Vector3[]>();
			// The normal is flipped by winding, so the strip lands on the same side of the contour
			// for either orientation.
			float sign = SignedArea() < 0f ? -1f : 1f;
			for (int i = 0; i < _vertices.Count; i++)
			{
				Vector3 a = ToPixels(_vertices[i]);
				Vector3 b = ToPixels(_vertices[(i + 1) % _vertices.Count]);
				Vector3 dir = (b - a).normalized;
				Vector3 normal = new Vector3(-dir.y, dir.x, 0f) * BorderWidth * sign;
				// With borderInside the strip runs one full width inward from the contour.
				// Otherwise it spans half a width on each side.
				Vector3 outer = _borderInside ? Vector3.zero : normal * -0.5f;
				Vector3 inner = _borderInside ? normal : normal * 0.5f;
				result.Add(new[] { a + outer, b + outer, b + inner, a + inner });
			}
			return result;
		}

		/// <summary>Ориентированная площадь контура в пикселях (больше нуля - против часовой стрелки)</summary>
		private float SignedArea()
		{
			float area = 0f;
			for (int i = 0; i < _vertices.Count; i++)
			{
				Vector3 a = ToPixels(_vertices[i]);
				Vector3 b = ToPixels(_vertices[(i + 1) % _vertices.Count]);
				area += a.x * b.y - b.x * a.y;
			}
			return area * 0.5f;
		}

		public override void OnFill(BetterList<Vector3> verts, BetterList<Vector2> uvs, BetterList<Color32> cols)
		{
			Color32 c = color;
			if (_border)
			{
				foreach (Vector3[] q in BorderQuads())
				{
					foreach (Vector3 v in q)
					{
						verts.Add(v);
						uvs.Add(Vector2.zero);
						cols.Add(c);
					}
				}
				// A border widget draws only the strips, with no fill.
				return;
			}
			foreach (Vector3[] t in Triangles())
			{
				// треугольник как вырожденный четырёхугольник (NGUI рисует четвёрки вершин)
				for (int k = 0; k < 4; k++)
				{
					// The fourth vertex repeats the third.
					Vector3 v = t[k < 3 ? k : 2];
					verts.Add(v);
					uvs.Add(UV(v));
					cols.Add(c);
				}
			}
		}

		/// <summary>
		/// Текстурная координата точки виджета (у закрашенной фигуры текстуры нет)
		/// </summary>
		protected virtual Vector2 UV(Vector3 pixel)
		{
			return Vector2.zero;
		}
	}
}
