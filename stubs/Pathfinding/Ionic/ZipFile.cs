// Stand-in for the zip library shipped with the pathfinding library: collects files and writes them as a zip archive through System.IO.Compression.
using System;
using System.Collections.Generic;
using System.IO;
using System.IO.Compression;

namespace Pathfinding.Ionic.Zip
{
    public class ZipFile : IDisposable
    {
        /// <summary>Path inside the archive, and the file on disk it comes from.</summary>
        private readonly List<KeyValuePair<string, string>> entries = new List<KeyValuePair<string, string>>();

        /// <summary>Adds every file under the folder, kept below the given folder name inside the archive.</summary>
        public void AddDirectory(string directoryOnDisk, string directoryPathInArchive)
        {
            string root = System.IO.Path.GetFullPath(directoryOnDisk);
            string prefix = string.IsNullOrEmpty(directoryPathInArchive) ? string.Empty : directoryPathInArchive.Replace('\\', '/').TrimEnd('/') + "/";
            foreach (string file in Directory.GetFiles(root, "*", SearchOption.AllDirectories))
            {
                string relative = System.IO.Path.GetRelativePath(root, file).Replace('\\', '/');
                entries.Add(new KeyValuePair<string, string>(prefix + relative, file));
            }
        }

        /// <summary>Writes the archive to the stream, which stays open.</summary>
        public void Save(Stream outputStream)
        {
            using ZipArchive archive = new ZipArchive(outputStream, ZipArchiveMode.Create, true);
            foreach (KeyValuePair<string, string> entry in entries)
                archive.CreateEntryFromFile(entry.Value, entry.Key);
        }

        public void Dispose()
        {
            entries.Clear();
        }
    }
}
