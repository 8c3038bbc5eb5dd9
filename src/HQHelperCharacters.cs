/*
 * Applies one debug-visual flag to every listed character and skips null entries. Awake turns the
 * flag off, so characters start with their cached materials.
 */
using System;
using System.Collections.Generic;
using Random = UnityEngine.Random;
using UnityEngine;

public class HQHelperCharacters : MonoBehaviour
{
    public List<HQHelperCharacter> npcs;
    private bool debugVisuals = false;

    private void Awake()
    {
        SetDebugVisuals(false);
    }

    public void SetDebugVisuals(bool debugVisuals)
    {
        this.debugVisuals = debugVisuals;
        foreach (HQHelperCharacter npc in this.npcs)
        {
            if (npc != null)
            {
                npc.SetDebugMode(debugVisuals);
            }
        }
    }
}
