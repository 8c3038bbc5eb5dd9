/*
 * Callback receiving an input entity's painted path points, directions, links, time curve and
 * length.
 */
using System.Collections.Generic;

public interface IAnyPaintedPathListener {
    void OnAnyPaintedPath(InputEntity entity, List<UnityEngine.Vector3> points, List<UnityEngine.Vector3> directions, List<Area.AreaNavLink> links, UnityEngine.AnimationCurve timeRemapCurve, float length);
}
