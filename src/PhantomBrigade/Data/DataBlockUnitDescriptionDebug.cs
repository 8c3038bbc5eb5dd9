using System;
using System.Collections.Generic;

namespace PhantomBrigade.Data
{
    // Data container that can be added to units and stores a fully or partially assembled part description
    [Serializable]
    public class DataBlockUnitDescriptionDebug
    {
        // if non-empty, describes unit preset used for data source
        public string preset;

        // if non-empty, describes a faction to use as data source
        public string factionDataSource;

        // key of quality that is applied to the description
        public string qualityTableKey;

        // actual quality value
        public int quality;

        // standard part data map
        public Dictionary<string, DataBlockSavedPart> description;
    }
}
