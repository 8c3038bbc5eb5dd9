/*
 * Scenario volume data: a volume provider, subchecks on integrity and destruction count, and a
 * world visibility flag defaulting to true.
 */
using UnityEngine;
using PhantomBrigade.Functions;

namespace PhantomBrigade.Data
{
    public class DataBlockScenarioVolume
    {
        public IDataBlockAreaVolumeProvider volumeProvider;
        public DataBlockOverworldEventSubcheckFloat integrity;
        public DataBlockOverworldEventSubcheckInt destructions;
        public bool visibleInWorld = true;
    }
}
