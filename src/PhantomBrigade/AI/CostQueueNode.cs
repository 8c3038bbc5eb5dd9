/*
 * A priority-queue node that carries an integer index and an unsigned cost, which Set assigns
 * together.
 */
using Priority_Queue;

namespace PhantomBrigade.AI
{
    public class CostQueueNode : FastPriorityQueueNode
    {
        public int m_index;
        public uint m_cost;

        public void Set(int p_index, uint p_cost)
        {
            m_index = p_index;
            m_cost = p_cost;
        }
    }
}
