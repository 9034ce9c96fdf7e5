/*
 * Finds a tile path between two passable tiles of a mask, using a NodeGrid built once from that
 * mask and reused on every call. GetPath checks both endpoints and resets the grid. It then keeps
 * taking the node with the lowest total cost from an open list and marks each neighbour as visited
 * when it is first found, with the node that found it as its Visitor. Once the target is found, it
 * follows the Visitor links back to the source and reverses the result. The neighbour stack and
 * the open list are fields, so one call must finish before another call starts.
 */
using System;
using System.Collections.Generic;
using Assets.Plugins.Evolution.Util;
using UnityEngine;

namespace Assets.Plugins.TiledLocation
{
    public class Pathfinder
    {
        /// <summary>
        /// Every step costs 1, diagonal steps included.
        /// </summary>
        const int MovementCostStep = 1;
        readonly MaskData _maskData;
        readonly NodeGrid _nodeGrid;
        /// <summary>
        /// This buffer and the open list below are reused on each call to avoid allocating.
        /// </summary>
        readonly Stack<Node> _neighbors;
        readonly List<Node> _passableList;
        public Pathfinder(MaskData maskData, bool orthoMovement)
        {
            UnityAssert.AssertNotNull(maskData, "Fackup");
            _maskData = maskData;
            _nodeGrid = new NodeGrid(this.MaskData, orthoMovement);
            _neighbors = new Stack<Node>(16);
            _passableList = new List<Node>(16);
        }
        public MaskData MaskData { get { return _maskData; } }

        public void GetPath(List<System.Tuple<int, int>> resultOut, System.Tuple<int, int> sourceTilePoint, System.Tuple<int, int> targetTilePoint)
        {
            // The result is cleared first, so every early return leaves it empty.
            resultOut.Clear();
            if (! this.MaskData.GetTile(sourceTilePoint))
            {
                Debug.LogError(global::Evolution.Util.StringUtils.FmtEx("sourceTilePoint:{0} nos passable", new object[] { sourceTilePoint }));
                return;
            }
            if (! this.MaskData.GetTile(targetTilePoint))
            {
                Debug.LogError(global::Evolution.Util.StringUtils.FmtEx("targetTilePoint:{0} nos passable", new object[] { targetTilePoint }));
                return;
            }
            // When source and target are the same tile, the result is an empty list, not a
            // one-tile path.
            if (sourceTilePoint.Equals(targetTilePoint))
            {
                return;
            }

            // This must run before the source is marked, or Visited flags from the last search
            // would block nodes in this one.
            this._nodeGrid.ClearNodes();

            Node end = this._nodeGrid.GetNode(targetTilePoint);
            Node begin = this._nodeGrid.GetNode(sourceTilePoint);
            // Marking the source stops its neighbours from adding it again, and its Visitor stays
            // null after ClearNodes, which is what ends the walk back.
            begin.Visited = true;
            begin.MovementCost = 0; //Nullify source node movement cost.
            begin.HeuristicCost = Pathfinder.CalculateManhattanHeuristics(begin, end);

            _passableList.Clear();
            _passableList.Add(begin);
            
            //Lets compute!
            bool IsComplete = false;
            while (_passableList.Count > 0)
            {
                // A linear scan picks the node with the lowest total cost, and Remove then
                // searches the list again.
                Node currentNode = Pathfinder.FindLowestCostNode(_passableList);
                _passableList.Remove(currentNode);
                _nodeGrid.GetNodeNeighbors(_neighbors, currentNode); 
                while (_neighbors.Count > 0)
                {
                    //Lets see neighbors to find path
                    Node neighbor = _neighbors.Pop();
                    // The shared unpassable node has Passable false, so blocked cells and cells
                    // off the edge are both dropped here.
                    if ( ! neighbor.Passable || neighbor.Visited)
                    {
                        continue;
                    }
                    // A node is marked when first found, so its cost and Visitor are fixed by
                    // whichever node reaches it first and are never improved later.
                    neighbor.Visited = true;
                    neighbor.Visitor = currentNode;

                    // The search stops as soon as the target is found, before it is expanded, so
                    // the target's costs are never set.
                    if (ReferenceEquals(neighbor, end))
                    {
                        //Found path
                        IsComplete = true;
                        break;
                    }
                    neighbor.MovementCost = currentNode.MovementCost + MovementCostStep;
                    neighbor.HeuristicCost = Pathfinder.CalculateManhattanHeuristics(neighbor, end);
                    _passableList.Add(neighbor);
                }
                // The break above only leaves the neighbour loop; this one leaves the main loop.
                if (IsComplete)
                {
                    break;
                }
            }
            //Prepare Result
            if (IsComplete)
            {
                // Entries are collected from target back to source and then reversed, and both
                // endpoints are included; for example, (0,0) to (2,0) in a clear row gives (0,0),
                // (1,0), (2,0).
                resultOut.Add(end);
                Node cur = end;
                while (cur.Visitor != null)
                {
                    cur = cur.Visitor;
                    resultOut.Add(cur);
                }
            }
            // When no path is found, the list is still empty and reversing it changes nothing.
            resultOut.Reverse();
        }
        /// <summary>
        /// Manhattan distance: for (1,1) to (4,3) this gives 3 + 2 = 5.
        /// </summary>
        static float CalculateManhattanHeuristics(Node sourceNode, Node targetNode)
        {
            return Mathf.Abs(targetNode.X - sourceNode.X) + Mathf.Abs(targetNode.Y - sourceNode.Y);
        }
        /// <summary>
        /// Because the test is a strict less-than, a tie keeps the earlier index; GetPath only
        /// calls this with a non-empty list.
        /// </summary>
        static Node FindLowestCostNode(IList<Node> nodes)
        {
            int i_lowest = 0;
            int length = nodes.Count;
            for (int i = 0; i < length; i++)
            {
                if (nodes[i].TotalCost() < nodes[i_lowest].TotalCost())
                {
                    i_lowest = i;
                }
            }
            return nodes[i_lowest];
        }
    }
}
