using System.Collections.Generic;
using PhantomBrigade.Data;
using UnityEngine;

/// <summary>
/// Finds item visual prefabs by key. Each is loaded once from the item visual folder in the
/// resources and kept; a key that fails to load is remembered and not tried again.
/// </summary>
public static class ItemHelper
{
    private const string visualsPath = "Content/Items/";

    private static readonly Dictionary<string, ItemVisual> visuals = new Dictionary<string, ItemVisual>();
    private static readonly HashSet<string> keysMissing = new HashSet<string>();

    public static ItemVisual GetVisual(string key)
    {
        if (string.IsNullOrEmpty(key))
            return null;

        if (visuals.TryGetValue(key, out var visual) && visual != null)
            return visual;

        if (keysMissing.Contains(key))
            return null;

        var prefab = Resources.Load<GameObject>(visualsPath + key);
        visual = prefab != null ? prefab.GetComponent<ItemVisual>() : null;
        if (visual == null)
        {
            keysMissing.Add(key);
            Debug.LogWarning($"Failed to load item visual {key} from {visualsPath}{key}");
            return null;
        }

        visuals[key] = visual;
        return visual;
    }

    /// <summary>
    /// Every visual the subsystems name, in their visual lists and their attachments, that can
    /// be loaded.
    /// </summary>
    public static Dictionary<string, ItemVisual> GetAllVisuals()
    {
        var subsystems = DataMultiLinker<DataContainerSubsystem>.data;
        if (subsystems != null)
        {
            foreach (var pair in subsystems)
            {
                var subsystem = pair.Value;
                if (subsystem == null)
                    continue;

                if (subsystem.visuals != null)
                {
                    foreach (var key in subsystem.visuals)
                        GetVisual(key);
                }

                if (subsystem.attachments != null)
                {
                    foreach (var attachment in subsystem.attachments.Values)
                    {
                        if (attachment != null)
                            GetVisual(attachment.key);
                    }
                }
            }
        }

        return visuals;
    }
}
