/*
 * Data holders for pooled visuals. DataBlockSubsystemPool hands out its prebuilt subsystem visuals
 * in round-robin order, and the static selected field holds one shared visual.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.SceneManagement;

[Serializable]
public class DataBlockSubsystemVisual
{
    public GameObject instance;
    public List<ItemVisual> children;
    public Bounds bounds;

    private void Select() {
        selected = this;
    }

    public static DataBlockSubsystemVisual selected;
}

[Serializable]
public class DataBlockSubsystemPool
{
    public int indexLast;
    public List<DataBlockSubsystemVisual> children;

    /// <summary>
    /// Returns null for an empty list. A valid indexOverride jumps to that index and becomes the
    /// new position. Otherwise the index advances and wraps, so with three children and indexLast
    /// at 2 it returns children[0].
    /// </summary>
    public DataBlockSubsystemVisual GetVisual(int indexOverride = -1) {
        if (children.Count == 0) { return null; }
        if (UtilityMath.IsValidIndex(indexOverride, children)) {
            indexLast = indexOverride;
        } else {
            indexLast += 1;
            if (indexLast >= children.Count) { indexLast = 0; }
        }
        return children[indexLast];
    }
}

public class DataBlockVisualPool
{
    public ItemVisual prefab;
    public Transform holder;
    public Bounds bounds;
    public List<ItemVisual> instances;
    public List<ItemVisual> instancesAvailable;
}
