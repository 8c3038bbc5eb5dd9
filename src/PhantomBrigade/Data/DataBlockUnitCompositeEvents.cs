using PhantomBrigade.Functions;
using Sirenix.OdinInspector;
using System.Collections.Generic;
using YamlDotNet.Serialization;

namespace PhantomBrigade.Data
{
    // Collection of spatial and targeted events that can be activated from world via hitboxes or by other systems like core action effects
    public class DataBlockUnitCompositeEvents
    {
        // Spatial events that detonate when target hits the associated hitboxes
        public SortedDictionary<string, List<DataBlockUnitCompositeSpatialEffect>> eventsSpatial = null;

        // Generic event effects that can be assigned to chart elements and activated by core action effects
        public SortedDictionary<string, DataBlockUnitCompositeAssignedEvent> eventsAssignable = null;
    }
}
