using System.Collections.Generic;

namespace PhantomBrigade.Functions.Equipment
{
    /// <summary>
    /// Hands out pooled objects, creating new ones when the pool is empty. A returned object goes
    /// back on the pool unless the pool already holds limit objects; a limit below zero means no
    /// limit.
    /// </summary>
    public class ObjectPoolProvider<T> where T : IObjectPoolType, new()
    {
        public int limit = -1;

        private readonly Stack<T> pool = new Stack<T>();

        public T Get()
        {
            T item = pool.Count > 0 ? pool.Pop() : new T();
            item.OnRetrieval();
            return item;
        }

        public void Return(T item)
        {
            if (item == null)
                return;

            item.OnReturn();
            if (limit < 0 || pool.Count < limit)
                pool.Push(item);
        }
    }
}
