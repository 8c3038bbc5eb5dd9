/*
 * Each frame, works out whether any registered hoverable is under the pointer, separately for
 * clicks and for the sensor. Both results are published as static flags and on the shared game
 * context. Registration, either direct or through a CIObstruction, adds a hoverable at most once
 * to each list.
 */
using System.Collections.Generic;
using UnityEngine;

public class CIInputHelper : MonoBehaviour
{
    public static bool isUIObstructingClicks = false;
    public static bool isUIObstructingSensor = false;
    public static List<CIHoverable> obstructionsForClicks = new List<CIHoverable>();
    public static List<CIHoverable> obstructionsForSensor = new List<CIHoverable>();

    public static void RegisterObstruction(CIObstruction obstruction)
    {
        if (obstruction == null)
        {
            Debug.LogWarning("Received null obstruction container, obstruction can't be registered");
            return;
        }

        RegisterObstruction(obstruction.hoverable, obstruction.obstructClicks, obstruction.obstructSensor);
    }

    /// <summary>
    /// The two flags choose which lists receive the hoverable, and the Contains checks keep out
    /// duplicates.
    /// </summary>
    public static void RegisterObstruction(CIHoverable hoverable, bool obstructClicks = true, bool obstructSensor = true)
    {
        if (hoverable == null)
        {
            Debug.LogWarning("Received null hoverable, obstruction can't be registered");
            return;
        }

        if (obstructClicks && !obstructionsForClicks.Contains(hoverable))
        {
            obstructionsForClicks.Add(hoverable);
        }

        if (obstructSensor && !obstructionsForSensor.Contains(hoverable))
        {
            obstructionsForSensor.Add(hoverable);
        }
    }
    /// <summary>
    /// Destroyed or inactive entries are skipped. A hoverable that updates itself is read from
    /// isHoveredOver; otherwise GetHoverStatus is called on it here. The first hovered entry ends
    /// each scan.
    /// </summary>
    private void Update()
    {
        isUIObstructingClicks = false;
        for (int i = 0; i < obstructionsForClicks.Count; i++)
        {
            CIHoverable hoverable = obstructionsForClicks[i];
            if (hoverable == null || !hoverable.gameObject.activeInHierarchy) continue;

            if (hoverable.statusUpdated)
            {
                if (!hoverable.isHoveredOver) continue;

                isUIObstructingClicks = true;
                break;
            }
            else
            {
                if (!hoverable.GetHoverStatus()) continue;

                isUIObstructingClicks = true;
                break;
            }
        }

        isUIObstructingSensor = false;
        for (int i = 0; i < obstructionsForSensor.Count; i++)
        {
            CIHoverable hoverable = obstructionsForSensor[i];
            if (hoverable == null || !hoverable.gameObject.activeInHierarchy) continue;

            if (hoverable.statusUpdated)
            {
                if (!hoverable.isHoveredOver) continue;

                isUIObstructingSensor = true;
                break;
            }
            else
            {
                if (!hoverable.GetHoverStatus()) continue;

                isUIObstructingSensor = true;
                break;
            }
        }

        // Copied into the game context so that systems there read the same result.
        Contexts.sharedInstance.game.isUIObstructingClicks = isUIObstructingClicks;
        Contexts.sharedInstance.game.isUIObstructingSensor = isUIObstructingSensor;
    }
}
