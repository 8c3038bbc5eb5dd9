using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Props of the level (trees, poles, fences) sway when hit. Each impact sets a prop swaying away
/// from the hit, and the sway dies down over time.
/// </summary>
public static class AreaAnimationSystem
{
    public class PropSway
    {
        public Vector3 direction;
        public float magnitude;
        public float coefficient;
        public float timeStart = -1f;
        public float amount;
    }

    public static readonly Dictionary<int, PropSway> sways = new Dictionary<int, PropSway>();

    public static void AddPropImpact(int propID, Vector3 position, Vector3 direction, float swayCoefficient, float swayMagnitude)
    {
        if (!sways.TryGetValue(propID, out var sway))
            sways[propID] = sway = new PropSway();
        sway.direction = direction.normalized;
        sway.coefficient = swayCoefficient;
        sway.magnitude = Mathf.Max(sway.amount, swayMagnitude * swayCoefficient);
        sway.timeStart = -1f;
    }

    /// <summary>
    /// Advances every sway to the given time: it starts at its magnitude and halves every second.
    /// With timeCheck set, sways that started after the time (a replay seeking back) are dropped.
    /// </summary>
    public static void UpdatePropAnimation(float time, bool timeCheck)
    {
        var finished = new List<int>();
        foreach (var pair in sways)
        {
            var sway = pair.Value;
            if (sway.timeStart < 0f)
                sway.timeStart = time;
            float elapsed = time - sway.timeStart;
            if (timeCheck && elapsed < 0f)
            {
                finished.Add(pair.Key);
                continue;
            }
            sway.amount = sway.magnitude * Mathf.Pow(0.5f, elapsed);
            if (sway.amount < 0.001f)
                finished.Add(pair.Key);
        }
        foreach (int id in finished)
            sways.Remove(id);
    }
}
