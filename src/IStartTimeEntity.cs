/*
 * Entity contract for a start time component set from a single-precision float, with add, replace
 * and remove.
 */
using System;

public interface IStartTimeEntity
{
    PhantomBrigade.Action.Components.StartTime startTime { get; }
    bool hasStartTime { get; }

    void AddStartTime(Single newF);
    void ReplaceStartTime(Single newF);
    void RemoveStartTime();
}
