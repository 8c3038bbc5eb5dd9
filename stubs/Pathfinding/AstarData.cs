// Stand-in for the pathfinding library's graph container: adds and lists graphs; saved graphs are read from a plain text list of nodes and their connections.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;
using UnityEngine;

namespace Pathfinding
{
    public class AstarData
    {
        public NavGraph[] graphs = Array.Empty<NavGraph>();

        /// <summary>The first navmesh graph, or null.</summary>
        public RecastGraph recastGraph => graphs.OfType<RecastGraph>().FirstOrDefault();

        public NavGraph AddGraph(Type type)
        {
            if (type == null || !typeof(NavGraph).IsAssignableFrom(type) || type.IsAbstract)
            {
                Debug.LogError($"Graph type {type} is not a graph type");
                return null;
            }
            NavGraph graph = (NavGraph)Activator.CreateInstance(type);
            graph.graphIndex = (uint)graphs.Length;
            graphs = graphs.Append(graph).ToArray();
            return graph;
        }

        /// <summary>
        /// Replaces the graphs with the one the text describes: a node a line, "x y z: i j ...", its
        /// position and the indexes (by line, from 0) of the nodes it connects to; blank lines and
        /// lines starting with # are skipped.
        /// </summary>
        public void DeserializeGraphs(byte[] bytes)
        {
            graphs = Array.Empty<NavGraph>();
            var nodes = new List<PointNode>();
            var links = new List<int[]>();
            foreach (string raw in Encoding.UTF8.GetString(bytes).Split('\n'))
            {
                string line = raw.Trim();
                if (line.Length == 0 || line.StartsWith("#"))
                    continue;
                string[] halves = line.Split(':');
                float[] xyz = halves[0].Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(x => float.Parse(x, CultureInfo.InvariantCulture)).ToArray();
                if (xyz.Length != 3)
                {
                    Debug.LogError($"Saved graph data line {line} holds no position x y z; no graphs loaded");
                    return;
                }
                nodes.Add(new PointNode { position = new Vector3(xyz[0], xyz[1], xyz[2]) });
                links.Add(halves.Length > 1 ? halves[1].Split(' ', StringSplitOptions.RemoveEmptyEntries).Select(x => int.Parse(x, CultureInfo.InvariantCulture)).ToArray() : Array.Empty<int>());
            }
            for (int i = 0; i < nodes.Count; i++)
                nodes[i].connections = links[i].Select(j => (GraphNode)nodes[j]).ToArray();
            var graph = (PointGraph)AddGraph(typeof(PointGraph));
            graph.nodes = nodes.ToArray();
        }
    }
}
