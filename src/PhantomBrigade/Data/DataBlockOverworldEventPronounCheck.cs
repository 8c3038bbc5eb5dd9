/*
 * Checks whether the pilot bound to an event actor key has a given pronoun in memory, and defines
 * text variants gated by that check. IsPassed maps the pronoun through TextVariantHelper's table
 * and the actor key through the event's pilot actor IDs. It then compares the pilot's rounded
 * "pronoun" memory value with the mapped value. DataBlockEventTextVariant pairs this pronoun check
 * and an event check with header and content text.
 */
using System;
using PhantomBrigade.Overworld;
using UnityEngine;
using YamlDotNet.Serialization;

namespace PhantomBrigade.Data
{
    public class DataBlockOverworldEventPronounCheck
    {
        public string actorKey = "pilot_0";
        public string pronoun = "she";
        
        /// <summary>
        /// Each missing piece returns false instead of throwing: an empty key or pronoun, an
        /// unknown pronoun, no actor table, an unbound actor, a missing or non-pilot entity, or no
        /// pronoun memory. For example, a pronoun "she" that is absent from the table gives false
        /// before any entity is looked up.
        /// </summary>
        public bool IsPassed()
        {
            if (string.IsNullOrEmpty(actorKey) || string.IsNullOrEmpty(pronoun))
            {
                return false;
            }

            if (!TextVariantHelper.pronounsToMemoryValues.ContainsKey(pronoun))
            {
                return false;
            }
            
            var actorPilotIDs = OverworldEventUtility.actorIDsPilots;

            if (actorPilotIDs == null)
            {
                return false;
            }
            
            if (!actorPilotIDs.ContainsKey(actorKey))
            {
                return false;
            }
            
            var pilot = IDUtility.GetPersistentEntity(actorPilotIDs[actorKey]);
            if (pilot == null || !pilot.isPilotTag)
            {
                return false;
            }

            if (!OverworldUtility.TryGetMemoryRounded(pilot, "pronoun", out var pronounValue))
            {
                return false;
            }
            
            var requiredPronounValue = TextVariantHelper.pronounsToMemoryValues[pronoun];

            return object.Equals(pronounValue, requiredPronounValue);
        }
    }
    
    public class DataBlockEventTextVariant
    {
        [HideInInspector]
        public bool generated;
        
        public DataBlockOverworldEventPronounCheck checkForActorPronouns;
        
        public DataBlockOverworldEventCheck check;

        /// <summary>
        /// Both texts are left out of YAML, so after loading they hold "PLACEHOLDER" unless filled
        /// elsewhere.
        /// </summary>
        [YamlIgnore]
        public string textHeader = "PLACEHOLDER";
        
        [YamlIgnore]
        [TextArea(1, 3)]
        public string textContent = "PLACEHOLDER";
    }
}
