using PhantomBrigade.AIOverworld.BT;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// A behaviour tree overworld AI entities run, cloned for each entity that is given it.
    /// </summary>
    public class DataContainerOverworldBehaviorTree : DataContainer
    {
        public BehaviorTree behaviorTree;
    }
}
