/*
 * Shared mutable static values: a debug switch, a grid size, three layer indices, a layer bitmask
 * and a default Vector4 offset.
 */
using UnityEngine;

public static class Constants
{
    public static bool debugSaving = false;
    public static uint gridSize = 3u;
    public static int EnvironmentLayer = 8;
    public static int debrisLayer = 21;
    public static int propLayer = 24;
    public static int tileMask = 131072;
    public static Vector4 defaultHSBOffset = new Vector4(0f, 0.5f, 0.5f, 0f);
}
