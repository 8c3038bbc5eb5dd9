/*
 * Keeps two static pathfinding seekers for open and restricted path requests, both null until
 * assigned. It also declares interfaces for copying state to ECS and for running a scenario
 * generation step with a seed.
 */
using UnityEngine;
using Entitas.CodeGeneration.Attributes;
using Pathfinding;

namespace PhantomBrigade
{
    public static class UtilityPathRequests
    {
        public static Seeker openPathSeeker;
        public static Seeker restrictedPathSeeker;
    }

    public interface IToECS
    {
        void ToECS();
    }

    public interface ICombatScenarioGenStep
    {
        void Run(PhantomBrigade.Data.DataContainerScenario scenario, int seed);
    }
}
