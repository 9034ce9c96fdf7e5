using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Поле мини-игры взлома лаборатории: пары точек одного цвета, которые надо соединить линиями,
/// не пересекая их. Поле строится из одного пути, проходящего все клетки (змейка, перемешанная
/// ходами "backbite"), разрезанного на отрезки по числу цветов: концы отрезков - точки,
/// сами отрезки - решение.
/// </summary>
public static class MiniGameGenerator
{
	/// <summary>Клетка без цвета</summary>
	public const int BlockColor = -1;

	private const int MinLineLength = 3;

	public class Point
	{
		public static readonly Point negative = new Point(-1, -1);

		public readonly int x;
		public readonly int y;

		public Point(int x, int y)
		{
			this.x = x;
			this.y = y;
		}

		/// <summary>
		/// Клетка из (столбец, строка)
		/// </summary>
		public Point(Vector2 colRow) : this((int)colRow.x, (int)colRow.y)
		{
		}

		public bool IsEqual(Point other)
		{
			return IsEqual(this, other);
		}

		public static bool IsEqual(Point a, Point b)
		{
			if (a == null || b == null)
			{
				return a == b;
			}
			return a.x == b.x && a.y == b.y;
		}

		public override string ToString()
		{
			return "(" + x + ", " + y + ")";
		}
	}

	/// <summary>
	/// Поле [строка][столбец]: WithLines - цвет каждой клетки в решении, OnlyHeads - только концы линий
	/// </summary>
	public class GeneratedTable
	{
		public readonly int[][] WithLines;
		public readonly int[][] OnlyHeads;

		internal GeneratedTable(int width, int height)
		{
			WithLines = NewBoard(width, height);
			OnlyHeads = NewBoard(width, height);
		}

		private static int[][] NewBoard(int width, int height)
		{
			int[][] board = new int[height][];
			for (int j = 0; j < height; j++)
			{
				board[j] = new int[width];
				for (int i = 0; i < width; i++)
				{
					board[j][i] = BlockColor;
				}
			}
			return board;
		}
	}

	public static GeneratedTable Generate(int width, int height, int colorsCount)
	{
		List<Point> path = SnakePath(width, height);
		int moves = width * height * 20;
		for (int k = 0; k < moves; k++)
		{
			Backbite(path, width, height);
		}
		GeneratedTable table = new GeneratedTable(width, height);
		int[] lengths = SplitLengths(path.Count, colorsCount);
		int start = 0;
		for (int color = 0; color < lengths.Length; color++)
		{
			int end = start + lengths[color] - 1;
			for (int n = start; n <= end; n++)
			{
				table.WithLines[path[n].y][path[n].x] = color;
			}
			table.OnlyHeads[path[start].y][path[start].x] = color;
			table.OnlyHeads[path[end].y][path[end].x] = color;
			start = end + 1;
		}
		return table;
	}

	private static List<Point> SnakePath(int width, int height)
	{
		List<Point> path = new List<Point>(width * height);
		for (int j = 0; j < height; j++)
		{
			for (int n = 0; n < width; n++)
			{
				path.Add(new Point(j % 2 == 0 ? n : width - 1 - n, j));
			}
		}
		return path;
	}

	/// <summary>
	/// Ход "backbite": конец пути шагает к соседней по полю клетке пути, кусок пути между ними
	/// разворачивается. Путь по-прежнему проходит все клетки по одному разу.
	/// </summary>
	private static void Backbite(List<Point> path, int width, int height)
	{
		if (Random.Range(0, 2) == 0)
		{
			path.Reverse();
		}
		Point end = path[path.Count - 1];
		List<Point> neighbours = new List<Point>(4);
		if (end.x > 0) neighbours.Add(new Point(end.x - 1, end.y));
		if (end.x < width - 1) neighbours.Add(new Point(end.x + 1, end.y));
		if (end.y > 0) neighbours.Add(new Point(end.x, end.y - 1));
		if (end.y < height - 1) neighbours.Add(new Point(end.x, end.y + 1));
		Point next = neighbours[Random.Range(0, neighbours.Count)];
		int index = path.FindIndex(p => Point.IsEqual(p, next));
		if (index == path.Count - 2)
		{
			return;
		}
		path.Reverse(index + 1, path.Count - index - 1);
	}

	/// <summary>
	/// Случайные длины отрезков (не короче MinLineLength, если поле позволяет), в сумме total
	/// </summary>
	private static int[] SplitLengths(int total, int count)
	{
		count = Mathf.Clamp(count, 1, Mathf.Max(1, total / 2));
		int min = total >= count * MinLineLength ? MinLineLength : 2;
		int[] lengths = new int[count];
		for (int i = 0; i < count; i++)
		{
			lengths[i] = min;
		}
		for (int rest = total - min * count; rest > 0; rest--)
		{
			lengths[Random.Range(0, count)]++;
		}
		return lengths;
	}
}
