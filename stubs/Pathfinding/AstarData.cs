// Stand-in for the pathfinding library's graph container: adds and lists graphs; saved graph archives are opened but their node format is not decoded.
using System;
using System.IO;
using System.IO.Compression;
using System.Linq;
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
        /// Replaces the graphs with those saved in the archive. The archive is read, but the
        /// library's own node encoding inside it is not decoded, so the graphs are left empty and a
        /// warning names what the archive held.
        /// </summary>
        public void DeserializeGraphs(byte[] bytes)
        {
            graphs = Array.Empty<NavGraph>();
            try
            {
                using ZipArchive archive = new ZipArchive(new MemoryStream(bytes), ZipArchiveMode.Read);
                string entries = string.Join(", ", archive.Entries.Select(x => x.FullName));
                Debug.LogWarning($"Saved graph data ({bytes.Length} bytes: {entries}) is not decoded by this pathfinder; no graphs loaded");
            }
            catch (InvalidDataException e)
            {
                Debug.LogError("Saved graph data is not a graph archive: " + e.Message);
            }
        }
    }
}
