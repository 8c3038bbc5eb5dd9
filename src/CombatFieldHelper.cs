using System.Collections.Generic;
using PhantomBrigade;
using UnityEngine;

/// <summary>
/// The combat field's markers of scenario state locations. It keeps the point of each state's
/// location in the current area; drawing the markers belongs to the renderer.
/// </summary>
public class CombatFieldHelper : MonoBehaviour
{
    public readonly Dictionary<string, Vector3> stateLocationPoints = new Dictionary<string, Vector3>();

    /// <summary>
    /// Rebuilds the points from the states' location keys; keys the area does not hold are left out.
    /// </summary>
    public void RefreshStateLocations()
    {
        stateLocationPoints.Clear();
        var combat = Contexts.sharedInstance.combat;
        if (!combat.hasScenarioStateLocations || combat.scenarioStateLocations.s == null)
            return;

        foreach (var kvp in combat.scenarioStateLocations.s)
        {
            var location = ScenarioUtility.GetLocationFromCurrentArea(kvp.Value);
            if (location != null)
                stateLocationPoints[kvp.Key] = location.point;
        }
    }
}
