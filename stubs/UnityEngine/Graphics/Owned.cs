// Stand-in helper for the engine's copies of objects: state that a copy made by Instantiate must not share with its original.
using System;

namespace UnityEngine
{
    /// <summary>
    /// Holds one object's state. A copy made field by field still points at its original's holder;
    /// on its first use the copy gets its own holder with a copy of the state.
    /// </summary>
    internal sealed class Owned<T> where T : class
    {
        private readonly object owner;
        private readonly T value;

        private Owned(object owner, T value)
        {
            this.owner = owner;
            this.value = value;
        }

        public static T Get(object who, ref Owned<T> slot, Func<T> make, Func<T, T> copy)
        {
            if (slot == null) slot = new Owned<T>(who, make());
            else if (!ReferenceEquals(slot.owner, who)) slot = new Owned<T>(who, copy(slot.value));
            return slot.value;
        }
    }
}
