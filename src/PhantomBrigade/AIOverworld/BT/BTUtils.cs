/*
 * Small helpers for behavior tree conditions: a float comparison chosen by CompareType, and a
 * ConditionType enum naming the all-true and one-true ways to combine results.
 */
using UnityEngine;

namespace PhantomBrigade.AIOverworld.BT
{
    public static class BTUtils
    {
        public enum CompareType
        {
            EqualTo,
            GreaterThan,
            LessThan,
            GreaterOrEqualTo,
            LessOrEqualTo
        }

        public static bool Compare(float p_op1, CompareType p_type, float p_op2)
        {
            switch (p_type)
            {
                case CompareType.EqualTo:
                    // Equality uses Mathf.Approximately, so values that differ only by float
                    // rounding count as equal.
                    return Mathf.Approximately(p_op1, p_op2);
                case CompareType.GreaterThan:
                    return p_op1 > p_op2;
                case CompareType.LessThan:
                    return p_op1 < p_op2;
                case CompareType.GreaterOrEqualTo:
                    return p_op1 >= p_op2;
                case CompareType.LessOrEqualTo:
                    return p_op1 <= p_op2;
            }

            // A CompareType value outside the declared members falls through to false.
            return false;
        }

        public enum ConditionType
        {
            AllTrue,
            OneTrue
        }
    }
}
