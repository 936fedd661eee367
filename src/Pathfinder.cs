/*
 * Moves a point along a graph of map waypoints. The position is interpolated by edgeProgress along
 * the edge from startNode to endNode, and when the edge is finished ChooseNextNode picks the next
 * node. That node is either the first hop of a best-first search toward desiredNode or, when no
 * destination is set, a random neighbour. Callers call Init, or let Service snap to the nearest
 * waypoint, optionally set a destination with SetDesiredPosition or SetDesiredAttackPosition, and
 * then call Service every frame. ShootingTarget only stores the target that the bot states share.
 */
using System;
using UnityEngine;
using System.Collections.Generic;
using System.Linq;
using Random = UnityEngine.Random;

namespace DalriVex.FlatArmy
{
    public class Pathfinder : TimersManager
    {
        #region Constructor/Destructor
        public Pathfinder(Map map, float speed)
        {
            this.map = map;

            Speed = speed;
        }
        #endregion Constructor/Destructor

        #region Fields
        private Map map;
        private Node startNode;
        private Node endNode;
        /// <summary>
        /// Fraction from 0 to 1 of the current edge already travelled.
        /// </summary>
        private float edgeProgress;
        /// <summary>
        /// Time.time value before which Service does not move, set after a sharp turn.
        /// </summary>
        private float waitForControlPause;
        /// <summary>
        /// Null means random patrol. Otherwise it is the waypoint that each ChooseNextNode call
        /// searches toward.
        /// </summary>
        private Node desiredNode;
        #endregion Fields

        #region Properties
        public float Speed { get; set; }

        public Vector2 Position { get; private set; }

        public Vector2 LastMovingVector { get; private set; }

        public BasePlayer ShootingTarget { get; set; }

        public bool IsDesiredNodeSet
        {
            get
            {
                return desiredNode != null;
            }
        }

        public bool IsGrounded
        {
            get
            {
                // True only when both ends of the current edge are ground waypoints.
                return startNode != null && startNode.isGround && endNode != null && endNode.isGround;
            }
        }
        #endregion Properties

        #region Methods
        public void Init(Vector2 position)
        {
            var node = GetNearestNode(position);
            startNode = node;
            endNode = node;
            Position = node.Position;
        }

        /// <summary>
        /// Linear scan over every waypoint. With a tie the earlier node wins because the comparison
        /// is strict, and an empty waypoint list returns null.
        /// </summary>
        private Node GetNearestNode(Vector2 position)
        {
            float dist = float.MaxValue;
            Node nearest = null;
            foreach (var node in map.WayPoints)
            {
                float d = Vector2.Distance(node.Position, position);
                if (d < dist)
                {
                    nearest = node;
                    dist = d;
                }
            }
            return nearest;
        }

        private Node GetOptimalAttackNode(BasePlayer target)
        {
            // Aims 3 units past the target on the side away from this pathfinder. Example:
            // pathfinder at (0,0) and target at (4,0) give desiredPos (7,0), and the nearest
            // waypoint to that point is returned.
            var distVect = (target.Position - Position).normalized * 3f;
            var desiredPos = target.Position + distVect;
            return GetNearestNode(desiredPos);
        }

        private IEnumerable<PathNode> GetAdjacentPathNodes(PathNode node)
        {
            var list = new List<PathNode>();
            foreach (var edge in node.node.Edges)
            {
                var pathNode = new PathNode();
                pathNode.node = edge;
                pathNode.parent = node;
                list.Add(pathNode);
            }
            return list;
        }

        /// <summary>
        /// Best-first search: the open list is re-sorted by F after each expansion, and a node
        /// whose waypoint is already closed is skipped. The search returns as soon as end appears
        /// as a neighbour, before costs are compared, so the path found is not necessarily the
        /// shortest. It returns null once every reachable node is expanded without meeting end. If
        /// start equals end, it succeeds only by reaching end again through an edge leading back,
        /// which gives an out-and-back path.
        /// </summary>
        private PathNode SearchPathNode(Node start, Node end)
        {
            var closed = new List<PathNode>();
            var open = new List<PathNode>();

            open.Add(new PathNode() { node = start });

            while (open.Count > 0)
            {
                var node = open[0];
                open.RemoveAt(0);

                closed.Add(node);

                var adjacentNodes = GetAdjacentPathNodes(node);

                foreach (var adjacentNode in adjacentNodes)
                {
                    if (adjacentNode.node == end)
                    {
                        // Search complete

                        return adjacentNode;
                    }
                    adjacentNode.G = node.G + Vector2.Distance(adjacentNode.node.Position, node.node.Position);
                    adjacentNode.H = Vector2.Distance(adjacentNode.node.Position, end.Position);
                    adjacentNode.CalcHash();

                    if (closed.Contains(adjacentNode))
                    {
                        continue;
                    }

                    // Equality is by waypoint only. A second route to a waypoint already in the
                    // open list replaces it only when its G is lower.
                    var openNodeEqualsToAdjacentNode = open.FirstOrDefault(n =>
                    {
                        return n.Equals(adjacentNode);
                    });

                    if (openNodeEqualsToAdjacentNode != null)
                    {
                        if (openNodeEqualsToAdjacentNode.G > adjacentNode.G)
                        {
                            open.Remove(openNodeEqualsToAdjacentNode);
                            open.Add(adjacentNode);
                        }
                    }
                    else
                    {
                        open.Add(adjacentNode);
                    }
                }

                open.Sort(new Comparison<PathNode>((node1, node2) =>
                {
                    return node1.F.CompareTo(node2.F);
                }));
            }

            return null;

        }

        /// <summary>
        /// Walks up the parent chain to the node whose parent is the root, that is, the first hop
        /// after start. Example: for start→A→B→end it returns A. A lone root returns its own node.
        /// </summary>
        private Node GetNextNodeFromPath(PathNode path)
        {
            var parent = path;
            while (parent.parent != null)
            {
                if (parent.parent.parent == null)
                {
                    return parent.node;
                }

                parent = parent.parent;
            }
            return parent.node;
        }

        private void ChooseNextNode()
        {
            // The finished edge's end becomes the new start, and the previous start is kept to
            // avoid turning straight back and to measure the turn angle.
            var prevStartNode = startNode;
            startNode = endNode;

            if (desiredNode != null)
            {
                var path = SearchPathNode(startNode, desiredNode);
                // With no path, endNode stays equal to startNode, so the next Service call snaps
                // to the node and tries again.
                if(path == null)
                {
                    return;
                }
                endNode = GetNextNodeFromPath(path);
            }
            else
            {
                // Picks a random neighbour other than the one just left. At a dead end the bot
                // waits on the node, and on the next call, with prevStartNode equal to startNode,
                // the way back becomes available.
                endNode = (from n in startNode.Edges
                    where n != prevStartNode
                    orderby Random.value
                    select n).FirstOrDefault();

                if (endNode == null)
                {
                    // если у нативной ноды всего 1 родительская нода, значит это тупик,
                    // начинаем патрулировать начальную ноду
                    endNode = startNode;
                }
            }

            Vector2 moveVec = (startNode.Position - prevStartNode.Position).normalized;
            Vector3 optimalVec = (endNode.Position - startNode.Position).normalized;

            // A ground turn sharper than 90 degrees pauses movement for a random 0 to 0.3 seconds.
            if (startNode.isGround &&
                Vector3.Angle(moveVec, optimalVec) > 90)
            {
                waitForControlPause = Time.time + Random.Range(0f, 0.3f);
            }

            edgeProgress = 0f;

        }

        /// <summary>
        /// Only checks that the destination can be reached from endNode, and clears it and returns
        /// false when it cannot. The route itself is searched again at every node in
        /// ChooseNextNode.
        /// </summary>
        public bool SetDesiredPosition(Vector2 position)
        {
            desiredNode = GetNearestNode(position);

            var path = SearchPathNode(endNode, desiredNode);

            if (path == null)
            {
                ClearDesiredPosition();
                return false;
            }

            return true;
        }

        public bool SetDesiredAttackPosition(BasePlayer target)
        {
            desiredNode = GetOptimalAttackNode(target);

            var path = SearchPathNode(endNode, desiredNode);

            if (path == null)
            {
                ClearDesiredPosition();
                return false;
            }

            return true;
        }

        public void ClearDesiredPosition()
        {
            desiredNode = null;
        }

        /// <summary>
        /// Order per frame: lazy snap to the nearest waypoint, idle once standing on the
        /// destination, choose an edge when sitting on a node, honour the turn pause, then advance.
        /// </summary>
        public override void Service()
        {
            base.Service();

            if (startNode == null)
            {
                startNode = GetNearestNode(Position);
                endNode = startNode;
            }

            if (desiredNode != null && desiredNode == startNode && Position == startNode.Position)
            {
                return;
            }

            if (startNode == endNode)
            {
                Position = startNode.Position;
                ChooseNextNode();
                return;
            }

            if (Time.time < waitForControlPause)
            {
                return;
            }

            var moveVector = endNode.Position - startNode.Position;

            var moveDirection = moveVector.normalized;
            LastMovingVector = moveDirection;

            // Speed is in units per second because it is scaled by Time.deltaTime.
            float step = Speed * Time.deltaTime;

            // On any edge touching a non-ground node the direction is stretched by 1.3
            // horizontally and 2 vertically, which raises the step length. A straight vertical
            // edge, for example, is climbed at double speed.
            if (!startNode.isGround || !endNode.isGround)
            {
                moveDirection = new Vector2(moveDirection.x * 1.3f,  moveDirection.y * 2f);
            }

            // Example: edge length 4, progress 0.5, Speed 2, delta 0.1. The step is 0.2, newPoint
            // has length 2.2, and progress becomes 0.55. The result is clamped, so overshooting
            // ends exactly on endNode.
            var newPoint = moveVector * edgeProgress + moveDirection * step;

            var requiredProgress = Mathf.Clamp01(newPoint.magnitude / moveVector.magnitude);

            Position = startNode.Position + moveVector * requiredProgress;

            edgeProgress = requiredProgress;

            if (requiredProgress >= 1f)
            {
                ChooseNextNode();
            }
        }
        #endregion Methods

        #region PathNode
        private class PathNode
        {
            public enum NodeState
            {
                Untested,
                Open,
                Closed
            }

            /// <summary>
            /// G is the travelled cost along the chain of parents, and H is the straight-line
            /// distance to the search goal. Their sum F orders the open list.
            /// </summary>
            public float G, H;

            public Node node;

            public PathNode parent;

            public float F
            {
                get
                {
                    return G + H;
                }
            }

            /// <summary>
            /// Two path nodes are equal when they refer to the same waypoint, whatever their cost
            /// or parent, which lets the open and closed lists hold one entry per waypoint.
            /// </summary>
            public override bool Equals(object obj)
            {
                return obj is PathNode && node == ((PathNode)obj).node;
            }

            private int hashCode;

            public override int GetHashCode()
            {
                return hashCode;
            }

            public void CalcHash()
            {
                hashCode = Mathf.CeilToInt(G) + parent.GetHashCode();
            }
        }
        #endregion PathNode
    }
}
