/*
 * Enums for how often overworld events are evaluated and which side's province supplies a
 * position.
 */
using UnityEngine;

namespace PhantomBrigade.Data
{
    public enum OverworldEventEvaluationInterval
    {
        Short,
        Medium,
        Long
    }

    public enum ProvincePositionProvider
    {
        Self,
        Target,
    }
}
