/*
 * Sets each target object's hide flags to editable or not editable, and skips this component's own
 * object so it stays editable.
 */
using System.Collections.Generic;
using UnityEngine;

public class FlagHelper : MonoBehaviour
{
    public bool editable = true;
    public List<GameObject> targets;

    public void UpdateFlags ()
    {
        for (int i = 0; i < targets.Count; i++)
        {
            if (targets[i] == gameObject)
            {
                Debug.LogWarning("Unable to set flags on the host object, this can potentially permanently lock you out of editing this object");
                continue;
            }

            targets[i].hideFlags = editable ? HideFlags.None : HideFlags.NotEditable;
        }
    }
}
