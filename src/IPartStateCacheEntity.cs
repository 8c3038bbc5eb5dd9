/*
 * Entity contract for a part state cache built from a dictionary that maps each socket string key
 * to a float state, with a presence check, add, replace and remove.
 */
using System;
using System.Collections.Generic;
using PhantomBrigade.Data;

public interface IPartStateCacheEntity
{
    PhantomBrigade.Game.PartStateCache partStateCache { get; }
    bool hasPartStateCache { get; }

    void AddPartStateCache(Dictionary<String, Single> newStatePerSocket);
    void ReplacePartStateCache(Dictionary<String, Single> newStatePerSocket);
    void RemovePartStateCache();
}
