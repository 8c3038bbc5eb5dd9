using PhantomBrigade.Data;
using System;
using UnityEngine;

namespace PhantomBrigade.Functions
{
    /// <summary>
    /// Schedules the combat strike named by key at the point, facing the direction. It starts at
    /// the simulation time, or at the prediction time while the turn is being planned.
    /// </summary>
    [Serializable]
    public class CombatStrikeAdd : ICombatFunctionSpatial
    {
        public string key;

        public void Run(Vector3 position, Vector3 direction)
        {
            var blueprint = DataMultiLinker<DataContainerCombatStrike>.GetEntry(key, false);
            if (blueprint == null)
                return;

            var combat = Contexts.sharedInstance.combat;
            float startTime = combat.Simulating ? combat.simulationTime.f : combat.predictionTime.f;
            CombatStrikeHelper.AddStrike(blueprint, position, direction, startTime);
        }
    }
}
