/*
 * A MonoBehaviour that marks a waypoint in the scene, with flags for ground, bonus and respawn, a
 * team Side, and a list of outgoing edges to other points. OnDrawGizmos draws these in the editor:
 * a small cube coloured by ground state, a coloured sphere and icon for respawns, an icon for
 * bonuses, and a line with an arrowhead for each edge.
 */
using System.Collections.Generic;
using UnityEngine;

namespace DalriVex.FlatArmy.WaypointEngine
{
    /// <summary>
    /// What is a waypoint? - Just a node in a graph! This should not
    /// be any more complicated than necessary, so all we need is
    /// the node's position and an array of its children nodes.
    /// </summary>
    public class Point : MonoBehaviour
    {
        public int Id;
        public bool isGround;
        public bool isBonus;
        public bool isRespawn;

        [HideInInspector]
        public List<int> EdgesIndexes = new List<int>();
        public List<Point> Edges = new List<Point>();

        public SideEnum Side { get; set; }

        void OnDrawGizmos()
        {
            if (isGround)
            {
                Gizmos.color = Color.blue;
            }
            else
            {
                Gizmos.color = Color.white;
            }

            Gizmos.DrawCube(transform.position + Vector3.up * 0.3f, new Vector3(0.1f, 0.3f, 0.1f));

            if (isRespawn)
            {
                switch (Side)
                {
                    case SideEnum.Ally:
                        Gizmos.color = Color.blue;
                        break;
                    case SideEnum.Enemy:
                        Gizmos.color = Color.red;
                        break;
                    default:
                        Gizmos.color = Color.white;
                        break;
                }                

                Gizmos.DrawSphere(transform.position, 1f);
                Gizmos.color = Color.white;
                Gizmos.DrawIcon(transform.position + Vector3.up * 0.3f, "respawn");
            }

            if (isBonus)
            {
                Gizmos.DrawIcon(transform.position + Vector3.up * 0.6f, "bonus");
            }

            // A green wire sphere flags a point with no outgoing edges, which leaves the
            // pathfinder stuck in place once it arrives there.
            if (Edges.Count == 0)
            {
                Gizmos.color = Color.green;
                Gizmos.DrawWireSphere(transform.position, 0.2f);
            }

            // Iterates over a copy of the list, and the Unity truth test skips entries whose
            // objects are destroyed or missing.
            foreach (var point in Edges.ToArray())
            {
                Gizmos.color = Color.yellow;
                if(point)
                { 
                    Gizmos.DrawLine(transform.position, point.transform.position);

                    // Both rays start at the neighbour and point back toward this point, rotated
                    // 10 degrees either way about Z, so they form an arrowhead at the far end
                    // showing the edge direction.
                    Vector3 direction = (transform.position - point.transform.position).normalized;
                    Gizmos.DrawRay(
                        point.transform.position,
                        Quaternion.AngleAxis(-10, Vector3.forward) * direction * 0.2f);
                    Gizmos.DrawRay(
                        point.transform.position,
                        Quaternion.AngleAxis(10, Vector3.forward) * direction * 0.2f);

                    // Two points closer than 0.2 units are marked with a red sphere as
                    // overlapping.
                    if (Vector3.Distance(point.transform.position, transform.position) < 0.2f)
                    {
                        Gizmos.color = Color.red;
                        Gizmos.DrawSphere(transform.position, 0.22f);
                    }
                }
            }
        }
    }
}
