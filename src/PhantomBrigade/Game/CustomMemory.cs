/*
 * Persistent-context component mapping string keys to CustomMemoryValue entries; the
 * SortedDictionary keeps keys in order.
 */
using Entitas;
using PhantomBrigade.Data;
using System.Collections.Generic;
using UnityEngine;

namespace PhantomBrigade.Game
{
    [Persistent]
    public sealed class CustomMemory : IComponent
    {
        public SortedDictionary<string, CustomMemoryValue> s;
    }
}
