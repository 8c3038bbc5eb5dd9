// Stand-in for Unity.Collections: NativeArray<T> kept in a managed array.
using System;

namespace Unity.Collections
{
    public enum Allocator { Invalid, None, Temp, TempJob, Persistent }

    public enum NativeArrayOptions { UninitializedMemory, ClearMemory }

    public struct NativeArray<T> : IDisposable where T : struct
    {
        private T[] items;

        /// <summary>Managed memory is always cleared, whichever option is given.</summary>
        public NativeArray(int length, Allocator allocator, NativeArrayOptions options = NativeArrayOptions.ClearMemory) { items = new T[length]; }

        public bool IsCreated => items != null;
        public int Length => items.Length;
        public T this[int index] { get => items[index]; set => items[index] = value; }
        public T[] ToArray() => (T[])items.Clone();
        public void Dispose() { items = null; }
    }
}
