/*
 * Inspector colors for sensor, recognition, vision and interaction ranges, plus a static log flag;
 * the class holds only these fields.
 */
using UnityEngine;
using PhantomBrigade.Functions;
using PhantomBrigade.Overworld.Components;

#pragma warning disable 0649

public class OverworldRangeDebug : MonoBehaviour {
    public static bool log = false;
    public Color sensorRangeColor = Color.white, recognitionRangeColor = Color.white, visionRangeColor = Color.white, interactionRangeColor = Color.white;
}
