// Stand-in for the engine's Pool: a real pool of reusable objects.
using System;
using System.Collections.Generic;

namespace UnityEngine.Pool
{
    public class ObjectPool<T> where T : class
    {
        readonly Stack<T> m_Stack = new Stack<T>();
        readonly Func<T> m_CreateFunc;
        readonly Action<T> m_ActionOnGet, m_ActionOnRelease, m_ActionOnDestroy;
        readonly int m_MaxSize;

        public ObjectPool(Func<T> createFunc, Action<T> actionOnGet = null, Action<T> actionOnRelease = null, Action<T> actionOnDestroy = null,
            bool collectionCheck = true, int defaultCapacity = 10, int maxSize = 10000)
        {
            m_CreateFunc = createFunc ?? throw new ArgumentNullException(nameof(createFunc));
            m_ActionOnGet = actionOnGet; m_ActionOnRelease = actionOnRelease; m_ActionOnDestroy = actionOnDestroy;
            m_MaxSize = maxSize;
        }

        public T Get()
        {
            T element = m_Stack.Count == 0 ? m_CreateFunc() : m_Stack.Pop();
            m_ActionOnGet?.Invoke(element);
            return element;
        }
        /// <summary>
        /// Nothing checks collectionCheck here. With it on, Unity's pool throws when an element
        /// already in the pool is released again.
        /// </summary>
        public void Release(T element)
        {
            m_ActionOnRelease?.Invoke(element);
            if (m_Stack.Count < m_MaxSize) m_Stack.Push(element);
            else m_ActionOnDestroy?.Invoke(element);
        }
    }
}
