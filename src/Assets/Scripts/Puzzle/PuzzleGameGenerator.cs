using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Головоломка: поле-уголок (левый или правый) из клеток, разрезанное на фигуры. Фигуры растут из
/// случайных клеток-зародышей по соседним клеткам, пока не займут всё поле; контур каждой -
/// многоугольник в клетках поля (x вправо, y вниз от левого верхнего угла поля).
/// </summary>
public static class PuzzleGameGenerator
{
	/// <summary>Поле: прямоугольник Width x Height без выреза CutWidth x CutHeight в верхнем углу</summary>
	private const int Width = 6;
	private const int Height = 8;
	private const int CutWidth = 3;
	private const int CutHeight = 3;

	private const int MaxTries = 100;

	public class Vertex
	{
		public int x;
		public int y;

		public Vertex(int x, int y)
		{
			this.x = x;
			this.y = y;
		}

		public override string ToString()
		{
			return "(" + x + ", " + y + ")";
		}
	}

	public class VertexF
	{
		public float x;
		public float y;

		public VertexF(float x, float y)
		{
			this.x = x;
			this.y = y;
		}
	}

	public class Figure
	{
		/// <summary>Контур по часовой стрелке (на экране), вершины в клетках поля</summary>
		public readonly List<Vertex> Polygon;

		public Figure(List<Vertex> polygon)
		{
			Polygon = polygon;
		}

		/// <summary>
		/// Левый верхний угол охватывающего прямоугольника: место фигуры на поле
		/// </summary>
		public Vertex GetLeftTop()
		{
			int minX = int.MaxValue, minY = int.MaxValue;
			foreach (Vertex v in Polygon)
			{
				minX = Mathf.Min(minX, v.x);
				minY = Mathf.Min(minY, v.y);
			}
			return new Vertex(minX, minY);
		}
	}

	/// <summary>Поле с вырезом справа вверху: уголок слева</summary>
	public static Figure GetLeftCornerFigure()
	{
		return new Figure(Outline(CornerCells(true)));
	}

	/// <summary>Поле с вырезом слева вверху: уголок справа</summary>
	public static Figure GetRightCornerFigure()
	{
		return new Figure(Outline(CornerCells(false)));
	}

	/// <summary>
	/// Режет поле на figureCount фигур (без дыр и касаний углами внутри одной фигуры)
	/// </summary>
	public static List<Figure> Generate(bool isLeft, int figureCount)
	{
		List<Vector2> cells = CornerCells(isLeft);
		figureCount = Mathf.Clamp(figureCount, 1, cells.Count);
		for (int attempt = 0; attempt < MaxTries; attempt++)
		{
			List<List<Vector2>> parts = Split(cells, figureCount);
			List<Figure> figures = new List<Figure>();
			foreach (List<Vector2> part in parts)
			{
				List<Vertex> outline = Outline(part);
				if (outline == null)
				{
					break;
				}
				figures.Add(new Figure(outline));
			}
			if (figures.Count == parts.Count)
			{
				return figures;
			}
		}
		throw new System.InvalidOperationException("Puzzle: no partition of the field into " + figureCount + " figures");
	}

	private static List<Vector2> CornerCells(bool isLeft)
	{
		List<Vector2> cells = new List<Vector2>();
		for (int y = 0; y < Height; y++)
		{
			for (int x = 0; x < Width; x++)
			{
				bool cut = y < CutHeight && (isLeft ? x >= Width - CutWidth : x < CutWidth);
				if (!cut)
				{
					cells.Add(new Vector2(x, y));
				}
			}
		}
		return cells;
	}

	/// <summary>
	/// Зародыши в случайных клетках, затем каждая фигура по очереди берёт случайную свободную соседнюю клетку
	/// </summary>
	private static List<List<Vector2>> Split(List<Vector2> cells, int count)
	{
		Dictionary<Vector2, int> owner = new Dictionary<Vector2, int>();
		List<List<Vector2>> parts = new List<List<Vector2>>();
		List<Vector2> free = new List<Vector2>(cells);
		for (int i = 0; i < count; i++)
		{
			Vector2 seed = free[Random.Range(0, free.Count)];
			free.Remove(seed);
			owner[seed] = i;
			parts.Add(new List<Vector2> { seed });
		}
		while (free.Count > 0)
		{
			bool grown = false;
			for (int i = 0; i < count; i++)
			{
				List<Vector2> frontier = new List<Vector2>();
				foreach (Vector2 c in parts[i])
				{
					foreach (Vector2 n in Neighbours(c))
					{
						if (free.Contains(n) && !frontier.Contains(n))
						{
							frontier.Add(n);
						}
					}
				}
				if (frontier.Count == 0)
				{
					continue;
				}
				Vector2 take = frontier[Random.Range(0, frontier.Count)];
				free.Remove(take);
				owner[take] = i;
				parts[i].Add(take);
				grown = true;
			}
			if (!grown)
			{
				break;
			}
		}
		return parts;
	}

	private static IEnumerable<Vector2> Neighbours(Vector2 c)
	{
		yield return new Vector2(c.x + 1, c.y);
		yield return new Vector2(c.x - 1, c.y);
		yield return new Vector2(c.x, c.y + 1);
		yield return new Vector2(c.x, c.y - 1);
	}

	/// <summary>
	/// Контур набора клеток: рёбра клеток, не общие с соседней клеткой набора, сцепленные в один обход;
	/// null - если контур не один (дыра) или касается сам себя в вершине
	/// </summary>
	private static List<Vertex> Outline(List<Vector2> cells)
	{
		HashSet<Vector2> set = new HashSet<Vector2>(cells);
		Dictionary<Vector2, Vector2> next = new Dictionary<Vector2, Vector2>();
		int edges = 0;
		foreach (Vector2 c in cells)
		{
			Vector2 a = new Vector2(c.x, c.y), b = new Vector2(c.x + 1, c.y), d = new Vector2(c.x + 1, c.y + 1), e = new Vector2(c.x, c.y + 1);
			if (!AddEdge(next, set, new Vector2(c.x, c.y - 1), a, b, ref edges)) return null;
			if (!AddEdge(next, set, new Vector2(c.x + 1, c.y), b, d, ref edges)) return null;
			if (!AddEdge(next, set, new Vector2(c.x, c.y + 1), d, e, ref edges)) return null;
			if (!AddEdge(next, set, new Vector2(c.x - 1, c.y), e, a, ref edges)) return null;
		}
		Vector2 start = Vector2.zero;
		foreach (Vector2 v in next.Keys)
		{
			start = v;
			break;
		}
		List<Vertex> loop = new List<Vertex>();
		Vector2 p = start;
		int walked = 0;
		do
		{
			Vector2 prev = loop.Count == 0 ? p : new Vector2(loop[loop.Count - 1].x, loop[loop.Count - 1].y);
			Vector2 q = next[p];
			// вершины только на поворотах контура
			if (loop.Count == 0 || !IsStraight(prev, p, q))
			{
				loop.Add(new Vertex((int)p.x, (int)p.y));
			}
			p = q;
			walked++;
		}
		while (p != start && walked <= edges);
		if (walked != edges)
		{
			return null;
		}
		if (loop.Count > 2 && IsStraight(new Vector2(loop[loop.Count - 1].x, loop[loop.Count - 1].y), new Vector2(loop[0].x, loop[0].y), new Vector2(loop[1].x, loop[1].y)))
		{
			loop.RemoveAt(0);
		}
		return loop;
	}

	private static bool AddEdge(Dictionary<Vector2, Vector2> next, HashSet<Vector2> set, Vector2 neighbour, Vector2 from, Vector2 to, ref int edges)
	{
		if (set.Contains(neighbour))
		{
			return true;
		}
		if (next.ContainsKey(from))
		{
			return false;
		}
		next.Add(from, to);
		edges++;
		return true;
	}

	private static bool IsStraight(Vector2 a, Vector2 b, Vector2 c)
	{
		return (b.x - a.x) * (c.y - b.y) - (b.y - a.y) * (c.x - b.x) == 0f;
	}
}
