using UnityEngine;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// Where in the world a tutorial hint points: a position, replaced by the position of a named
    /// entity (its predicted position, with entityPrediction), replaced in combat by the location
    /// of a scenario state.
    /// </summary>
    public class DataBlockTutorialHintWorldAnchor
    {
        public Vector3 position;
        public string entityName;
        public bool entityPrediction;
        public string stateName;
    }
}
