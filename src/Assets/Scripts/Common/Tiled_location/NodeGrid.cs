/*
 * Builds a row-major grid of nodes from a square mask, with one node for each passable tile. Every
 * blocked tile and every out-of-range lookup maps to a single shared unpassable node. GetNode
 * finds a cell by its index, and GetNodeNeighbors fills a stack the caller supplies with the four
 * or eight cells next to a node. ClearNodes resets the search markers between searches, because
 * Visited and Visitor stay on the nodes after a search ends.
 */
using System;
using System.Collections.Generic;

namespace Assets.Plugins.TiledLocation
{
    public class NodeGrid
    {
        /// <summary>
        /// One instance is shared by every blocked cell and by every lookup outside the grid, so
        /// ClearNodes recognises it by reference and skips it.
        /// </summary>
        static readonly Node UnpassableNode = new Node(-1, -1, false);
        readonly List<Node> _nodeArray;
        readonly bool _orthoMovement;

        public NodeGrid(MaskData sourceMask, bool orthoMovement)
        {
            _orthoMovement = orthoMovement;
            Evolution.Util.UnityAssert.AssertNotNull(sourceMask, "Fackup");
            // Both dimensions come from SizeInTiles, so the grid is always square.
            Width = sourceMask.SizeInTiles;
            Height = sourceMask.SizeInTiles;
            _nodeArray = new List<Node>(Width*Height);
            // Cells are added row by row, so cell (x, y) sits at index y*Width + x; for example,
            // with width 4, cell (1, 2) is at index 9.
            for (int y = 0; y < Height; y++)
            {
                for (int x = 0; x < Width; x++)
                {
                    bool tile = sourceMask.GetTile(x, y);
                    if (tile)
                    {
                        Node n = new Node(x, y, true);
                        _nodeArray.Add(n);
                    }
                    else
                    {
                        _nodeArray.Add(UnpassableNode);
                    }
                }
            }
        }
        public int Width { get; private set; }
        public int Height { get; private set; }
        public Node GetNode(System.Tuple<int, int> point)
        {
            return this.GetNode(point.Item1, point.Item2);
        }
        public Node GetNode(int x, int y)
        {
            // Coordinates outside the grid return the shared unpassable node instead of throwing.
            if (x < 0 || y < 0 || x >= this.Width || y >= this.Height)
            {
                return UnpassableNode;
            }
            return _nodeArray[y*Width + x];
        }
        public void GetNodeNeighbors(Stack<Node> neighbors, Node sourceNode)
        {
            // The stack is cleared first, so the caller can reuse one stack for every call.
            neighbors.Clear();
            //Directed Neighbor
            if (sourceNode.X > 0)
            {
                neighbors.Push(this.GetNode(sourceNode.X - 1, sourceNode.Y));
            }
            // These edge checks leave out positions outside the grid, but blocked cells are still
            // pushed as the shared unpassable node, so the caller must test Passable.
            if (sourceNode.X < this.Width - 1)
            {
                neighbors.Push(this.GetNode(sourceNode.X + 1, sourceNode.Y));
            }
            if (sourceNode.Y > 0)
            {
                neighbors.Push(this.GetNode(sourceNode.X, sourceNode.Y - 1));
            }
            if (sourceNode.Y < this.Height - 1)
            {
                neighbors.Push(this.GetNode(sourceNode.X, sourceNode.Y + 1));
            }
            //Diagonal Neighbor
            if (_orthoMovement == false)
            {
                // A diagonal is pushed only when both axes are in range; whether the two
                // orthogonal cells beside it are blocked is not checked.
                if (sourceNode.X > 0 && sourceNode.Y > 0)
                {
                    neighbors.Push(this.GetNode(sourceNode.X - 1, sourceNode.Y - 1));
                }
                if (sourceNode.X > 0 && sourceNode.Y < this.Height - 1)
                {
                    neighbors.Push(this.GetNode(sourceNode.X - 1, sourceNode.Y + 1));
                }
                if (sourceNode.X < this.Width - 1 && sourceNode.Y > 0)
                {
                    neighbors.Push(this.GetNode(sourceNode.X + 1, sourceNode.Y - 1));
                }
                if (sourceNode.X < this.Width - 1 && sourceNode.Y < this.Height - 1)
                {
                    neighbors.Push(this.GetNode(sourceNode.X + 1, sourceNode.Y + 1));
                }
            }
        }
        /// <summary>
        /// Only Visited and Visitor are reset; MovementCost and HeuristicCost keep old values until
        /// the next search overwrites them.
        /// </summary>
        public void ClearNodes()
        {
            int nCount = _nodeArray.Count;
            for (int i = 0; i < nCount; i++)
            {
                Node n = _nodeArray[i];
                if (ReferenceEquals(n, UnpassableNode))
                {
                    continue;
                }
                n.Visited = false;
                n.Visitor = null;
            }
        }
    }
}
