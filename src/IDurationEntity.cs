using System;

/// <summary>
/// Entity contract for a duration component set from a single-precision float.
/// </summary>
public interface IDurationEntity
{
    PhantomBrigade.Action.Components.Duration duration { get; }
    bool hasDuration { get; }

    void AddDuration(Single newF);
    void ReplaceDuration(Single newF);
    void RemoveDuration();
}
