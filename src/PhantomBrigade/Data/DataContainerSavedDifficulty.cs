/*
 * Stores a saved set of string keys mapped to string values, sorted by key.
 */
using System;
using System.Collections.Generic;

using Entitas.CodeGeneration.Attributes;

namespace PhantomBrigade.Data
{
    [Serializable]
    public class DataContainerSavedDifficulty : DataContainerUnique
    {
        public SortedDictionary<string, string> data;
    }
}
