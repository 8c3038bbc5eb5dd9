/*
 * Entity contract for a tag cache built from a string hash set, so duplicate tags collapse into
 * one.
 */
using System;
using System.Collections.Generic;

public interface ITagCacheEntity
{
    PhantomBrigade.Game.TagCache tagCache { get; }
    bool hasTagCache { get; }

    void AddTagCache(HashSet<String> newTags);
    void ReplaceTagCache(HashSet<String> newTags);
    void RemoveTagCache();
}
