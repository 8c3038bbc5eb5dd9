/*
 * Three enums name whose memory a change touches, one each for events, actions and scenarios. Only
 * the event variant can reach the acting unit, pilot or world.
 */
using Debug = UnityEngine.Debug;
using UnityEngine;

namespace PhantomBrigade.Data
{
    public enum MemoryChangeContextEvent
    {
        Source,
        SourceProvince,
        Target,
        TargetProvince,
        SpecificProvince,
        ActorUnit,
        ActorPilot,
        ActorWorld,
    }

    public enum MemoryChangeContextAction
    {
        Source,
        SourceProvince,
        Target,
        TargetProvince,
        SpecificProvince,
    }

    public enum MemoryChangeContextScenario
    {
        Source,
        Target,
        Province,
        SpecificProvince,
    }
}
