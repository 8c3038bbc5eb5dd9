/*
 * Describes how a unit part slot gets its contents through a resolver hierarchy: an empty base
 * type with variants for clearing, explicit preset keys or tag filters. An override block combines
 * one resolver with optional rating, subsystem and livery overrides.
 */
using System;
using System.Collections.Generic;
using Sirenix.OdinInspector;

namespace PhantomBrigade.Data
{
    public class DataBlockPartSlotResolver
    {
    }

    public class DataBlockPartSlotResolverClear : DataBlockPartSlotResolver
    {
    }

    public class DataBlockPartSlotResolverKeys : DataBlockPartSlotResolver
    {
        public List<string> keys = new List<string>();
    }
    
    public class DataBlockPartSlotResolverTags : DataBlockPartSlotResolver
    {
        /// <summary>
        /// A new tag resolver starts with one filter whose tag dictionary is empty rather than
        /// null, so tags can be added without first creating the dictionary.
        /// </summary>
        public List<DataBlockPartTagFilter> filters = new List<DataBlockPartTagFilter> { new DataBlockPartTagFilter { tags = new SortedDictionary<string, bool>() } };
    }

    [System.Serializable]
    public class DataBlockUnitPartOverride
    {
        public DataBlockPartSlotResolver preset;

        public DataBlockInt rating;

        public SortedDictionary<string, DataBlockPresetSubsystem> systems;

        public DataBlockUnitLiveryPresetNode livery;
    }
}
