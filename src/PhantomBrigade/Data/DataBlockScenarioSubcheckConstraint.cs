/*
 * Small constraint blocks: a unit internal name, a faction key defaulting to "Phantoms", and a
 * position with a radius.
 */
using UnityEngine;
using PhantomBrigade.Functions;

namespace PhantomBrigade.Data
{
    public class DataBlockScenarioSubcheckConstraintUnit
    {
        public string nameInternal;
    }

    public class DataBlockScenarioSubcheckConstraintFaction
    {
        public string key = "Phantoms";
    }

    public class DataBlockScenarioSubcheckConstraintPosition
    {
        public Vector3 position;
        public float radius;
    }
}
