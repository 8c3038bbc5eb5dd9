/*
 * Links an overlay object to the overworld and moves it with its target. OnLink checks that it was
 * given an overworld entity and that this entity has a linked persistent entity, and it logs and
 * returns if either is missing. OnPosition moves the object to each position it receives.
 */
using UnityEngine;
using PhantomBrigade;
using PhantomBrigade.Combat.Components;
using PhantomBrigade.Data;
using PhantomBrigade.Linking;

public class CIHelperOverworldOverlayView : MonoBehaviour, IPositionLink
{
    public void OnLink(OverworldEntity entity)
    {
        if (entity == null)
        {
            Debug.Log("Failed to link to OverworldOverlayView " + gameObject.name + ", no overworld entity reference input");
            return;
        }

        var persistentEntity = IDUtility.GetLinkedPersistentEntity(entity);
        if (persistentEntity == null)
        {
            Debug.Log("Failed to link to OverworldOverlayView " + gameObject.name + " to overworld entity " + IDUtility.ToLog(entity) + ", no persistent entity reference found");
            return;
        }
    }

    public void OnPosition(Vector3 newPosition)
    {
        transform.position = newPosition;
    }
}
