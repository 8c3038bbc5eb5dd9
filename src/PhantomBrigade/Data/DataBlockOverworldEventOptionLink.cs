/*
 * Links an event step to an option held either in the shared option table, when shared is true, or
 * in the parent event's own options. GetOption resolves key against the chosen source, and
 * textHeader and textContent read and write that option's text through it. Writing through these
 * properties marks the source linker as possibly having unsaved changes. parentEvent and
 * parentStep are not serialized, and local lookups return null until parentEvent is assigned.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using YamlDotNet.Serialization;

namespace PhantomBrigade.Data
{
    [System.Serializable]
    public class DataBlockOverworldEventOptionLink
    {
        public bool shared = false;
        public string key;

        [YamlIgnore]
        [HideInInspector]
        public DataContainerOverworldEvent parentEvent;

        [YamlIgnore]
        [HideInInspector]
        public DataBlockOverworldEventStep parentStep;
    
        [YamlIgnore]
        public string textHeader
        {
            // Reads without marking anything as modified, and yields null when the option cannot
            // be found.
            get
            {
                return GetOption(false)?.textHeader;
            }
            // Passes true so that a found option flags its linker as changed; if no option is
            // found, the value is dropped without error.
            set
            {
                var entry = GetOption(true);
                if (entry != null)
                {
                    entry.textHeader = value;
                }
            }
        }
    
        [YamlIgnore]
        public string textContent
        {
            get
            {
                return GetOption(false)?.textContent;
            }
            set
            {
                var entry = GetOption(true);
                if (entry != null)
                {
                    entry.textContent = value;
                }
            }
        }
    
        /// <summary>
        /// Returns the keys of the source GetOption would search, or null when the link is local
        /// and the parent event or its options are missing.
        /// </summary>
        private IEnumerable<string> GetKeys()
        {
            if (shared)
            {
                return DataMultiLinker<DataContainerOverworldEventOption>.data.Keys;
            }
            else if (parentEvent != null && parentEvent.options != null)
            {
                return parentEvent.options.Keys;
            }
            return null;
        }

        /// <summary>
        /// Shared lookups go through GetEntry with false as the second argument. Local lookups need
        /// a non-empty key that is present in parentEvent.options. For example, with shared false,
        /// key "a" and parentEvent null, the result is null and nothing is marked.
        /// </summary>
        public DataContainerOverworldEventOption GetOption(bool markModifiedIfFound = false)
        {
            if (shared)
            {
                var resultShared = DataMultiLinker<DataContainerOverworldEventOption>.GetEntry(key, false);
            
                if (markModifiedIfFound && resultShared != null)
                {
                    DataMultiLinker<DataContainerOverworldEventOption>.unsavedChangesPossible = true;
                }
            
                return resultShared;
            }
        
            var sourceLocal = parentEvent != null && parentEvent.options != null ? parentEvent.options : null;
            var resultLocal = !string.IsNullOrEmpty(key) && sourceLocal != null && sourceLocal.ContainsKey(key) ? sourceLocal[key] : null;
        
            if (markModifiedIfFound && resultLocal != null)
            {
                // Local options live inside the event, so the event linker is marked rather than
                // the option linker.
                DataMultiLinker<DataContainerOverworldEvent>.unsavedChangesPossible = true;
            }
        
            return resultLocal;
        }
    

        /// <summary>
        /// Reads only the presentation flag for showing step option text.
        /// </summary>
        private bool IsTextVisible
        {
            get
            {
                return DataMultiLinkerOverworldEvent.Presentation.showStepOptionsText;
            }
        }
    }
}
