using System.Collections.Generic;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// An overworld entity an event spawns: where (by location provider and province), from which
    /// generation profile (a named one or one given in place), for which faction and spawn group,
    /// with its starting intel, memory and flags. spawnLookupKey names the spawn for later steps.
    /// </summary>
    public class DataBlockOverworldEventSpawnData
    {
        public string spawnLookupKey;
        public OverworldEventSpawnLocationProvider locationProvider;
        public string provinceKey;

        public bool generationProfileCustom;
        public string generationProfileKey;
        public DataContainerOverworldSiteGenerationSettings generationProfile;

        public string spawnGroupKey;
        public string faction;
        public DataBlockIntel intel;
        public List<DataBlockMemoryChangeFloat> memoryChanges;
        public DataBlockOverworldEventSpawnFlags flags;
    }
}
