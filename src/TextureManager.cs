using System.Collections.Generic;
using System.IO;
using UnityEngine;

/// <summary>
/// Textures kept as image files on disk, so they can be added without rebuilding: each folder
/// under the texture root is a group, and each image in it a key named after the file. Load
/// finds the keys; a texture is read from its file on first use and kept, along with whether
/// it is fully opaque.
/// </summary>
public static class TextureManager
{
    private static readonly string[] extensions = { ".png", ".jpg", ".jpeg" };

    private static readonly Dictionary<string, List<string>> keysByGroup = new Dictionary<string, List<string>>();
    private static readonly Dictionary<string, Dictionary<string, string>> pathsByGroup = new Dictionary<string, Dictionary<string, string>>();
    private static readonly Dictionary<string, Texture2D> texturesLoaded = new Dictionary<string, Texture2D>();
    private static readonly Dictionary<string, bool> texturesOpaque = new Dictionary<string, bool>();
    private static bool loaded;

    private static string GetRootPath()
    {
        return Path.Combine(Application.streamingAssetsPath, "Textures");
    }

    /// <summary>
    /// Finds every group and key under the texture root, dropping whatever was loaded before.
    /// </summary>
    public static void Load()
    {
        loaded = true;
        keysByGroup.Clear();
        pathsByGroup.Clear();
        ResetUIAtlas();

        string root = GetRootPath();
        if (!Directory.Exists(root))
            return;

        foreach (var folder in Directory.GetDirectories(root))
        {
            string group = Path.GetFileName(folder);
            var keys = new List<string>();
            var paths = new Dictionary<string, string>();
            foreach (var file in Directory.GetFiles(folder))
            {
                string extension = Path.GetExtension(file).ToLowerInvariant();
                if (System.Array.IndexOf(extensions, extension) < 0)
                    continue;

                string key = Path.GetFileNameWithoutExtension(file);
                if (paths.ContainsKey(key))
                    continue;
                paths.Add(key, file);
                keys.Add(key);
            }

            keys.Sort(System.StringComparer.Ordinal);
            keysByGroup[group] = keys;
            pathsByGroup[group] = paths;
        }
    }

    /// <summary>
    /// Drops the textures read so far; they are read again from disk when next asked for.
    /// </summary>
    public static void ResetUIAtlas()
    {
        foreach (var texture in texturesLoaded.Values)
        {
            if (texture != null)
                Object.Destroy(texture);
        }
        texturesLoaded.Clear();
        texturesOpaque.Clear();
    }

    /// <summary>
    /// The keys of a group in order, or null for a group that does not exist.
    /// </summary>
    public static List<string> GetExposedTextureKeys(string group)
    {
        if (!loaded)
            Load();
        return !string.IsNullOrEmpty(group) && keysByGroup.TryGetValue(group, out var keys) ? keys : null;
    }

    public static Texture2D GetTexture(string group, string key)
    {
        return GetTextureAndOpacity(group, key, out _);
    }

    public static Texture2D GetTextureAndOpacity(string group, string key, out bool opaque)
    {
        opaque = false;
        if (string.IsNullOrEmpty(group) || string.IsNullOrEmpty(key))
            return null;

        if (!loaded)
            Load();

        string id = group + "/" + key;
        if (texturesLoaded.TryGetValue(id, out var texture))
        {
            opaque = texturesOpaque[id];
            return texture;
        }

        if (!pathsByGroup.TryGetValue(group, out var paths) || !paths.TryGetValue(key, out var path))
            return null;

        texture = new Texture2D(2, 2);
        if (!texture.LoadImage(File.ReadAllBytes(path)))
        {
            Debug.LogWarning($"Failed to read texture {id} from {path}");
            Object.Destroy(texture);
            return null;
        }

        texture.name = key;
        opaque = true;
        foreach (var pixel in texture.GetPixels())
        {
            if (pixel.a < 1f)
            {
                opaque = false;
                break;
            }
        }

        texturesLoaded[id] = texture;
        texturesOpaque[id] = opaque;
        return texture;
    }
}
