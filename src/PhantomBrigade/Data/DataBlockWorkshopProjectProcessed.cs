using System.Collections.Generic;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// A workshop project as it will be built with the chosen variants: the final duration,
    /// rating, costs, requirements and outputs. One instance is refilled for each selection.
    /// </summary>
    public class DataBlockWorkshopProjectProcessed
    {
        public float duration;
        public int rating;
        public int inputCharges;
        public SortedDictionary<string, int> inputResources = new SortedDictionary<string, int> ();
        public SortedDictionary<string, int> basePartRequirements = new SortedDictionary<string, int> ();
        public SortedDictionary<string, DataBlockOverworldEventSubcheckFloat> baseStatRequirements = new SortedDictionary<string, DataBlockOverworldEventSubcheckFloat> ();

        public List<DataBlockWorkshopPart> outputParts = new List<DataBlockWorkshopPart> ();
        public List<DataBlockWorkshopSubsystem> outputSubsystems = new List<DataBlockWorkshopSubsystem> ();
        public List<DataBlockWorkshopUnit> outputUnits = new List<DataBlockWorkshopUnit> ();
    }
}
