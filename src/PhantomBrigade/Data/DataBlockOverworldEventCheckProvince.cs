/*
 * Data holder grouping a province position provider with event memory, faction and access
 * subchecks; it has no behaviour.
 */
namespace PhantomBrigade.Data
{
    public class DataBlockOverworldEventCheckProvince
    {
        public ProvincePositionProvider positionProvider;
        public DataBlockOverworldMemoryCheckGroup eventMemory;
        public DataBlockOverworldEventSubcheckFaction faction;
        public DataBlockOverworldEventSubcheckProvinceAccess access;
    }
}
