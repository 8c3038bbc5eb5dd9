/*
 * Holds a saved pilot's identity, status, home, attachment, appearance and memory, with custom
 * memory entries stored as either string or four-component vector values.
 */
using System;
using System.Collections.Generic;

using PhantomBrigade.Game;
using UnityEngine;

namespace PhantomBrigade.Data
{
    [Serializable]
    public class DataContainerSavedPilot : DataContainer
    {
        // Unit identification data - set by id construct call
        public PilotIdentification id;

        // Identity
        public string callsign;
        public string name;
        public string givenName;
        public string familyName;
        
        [TextArea]
        public string bio;

        // Status
        public float health = -1f;
        /// <summary>
        /// Health, its limit and the concussion offset start at -1 rather than 0 when a save does
        /// not set them.
        /// </summary>
        public float healthLimit = -1f;
        public float concussionOffset = -1f;
        public bool knockedOut = false;
        public bool ejected = false;
        public string faction;
        public string portraitOverride;
        public string personality;

        // Home info
        public string homeProvince;
        public string homeSettlement;
        
        // Attachment
        public string parentEntityName;

        public DataBlockPilotAppearance appearance;
        
        // Post-repair memory that needs to be persistent for other stuff
        public SortedDictionary<string, float> eventMemory;
        public SortedDictionary<string, CustomMemoryValue> customMemory;
    }
    
    /// <summary>
    /// Abstract base for customMemory entries; the two subclasses below carry either a string or a
    /// Vector4.
    /// </summary>
    [Content.Code.Utility.TypeHinted]
    public abstract class CustomMemoryValue
    {
    }

    public class CustomMemoryString : CustomMemoryValue
    {
        public string value;
    }
    
    public class CustomMemoryVector : CustomMemoryValue
    {
        public Vector4 value;
    }
}
