using System;

namespace Assets.Plugins.TiledLocation
{
	/// <summary>A tile of a NodeGrid with the search state of the Pathfinder.</summary>
	public class Node
	{
		public Node(int x, int y, bool passable)
		{
			X = x;
			Y = y;
			Passable = passable;
		}

		public int X { get; private set; }
		public int Y { get; private set; }
		public bool Passable { get; private set; }

		public bool Visited;
		public Node Visitor;
		public float MovementCost;
		public float HeuristicCost;

		public float TotalCost()
		{
			return MovementCost + HeuristicCost;
		}

		/// <summary>A node stands for its tile coordinate in the paths.</summary>
		public static implicit operator Tuple<int, int>(Node node)
		{
			return node == null ? null : new Tuple<int, int>(node.X, node.Y);
		}
	}
}
