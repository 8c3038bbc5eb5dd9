/*
 * Helpers for node parameters: picking a value from a min/max range, comparing numbers by
 * CompareType, and turning a CompareType into its operator text.
 */
using System;
using UnityEngine;

namespace PhantomBrigade.AI.BT {
    public static class BTUtils {
        public enum ConditionType : int {
            AllTrue,
            OneTrue,
        }

        public enum RangeType {
            Min,
            Avg,
            Max,
        }

        public enum CompareType : int {
            EqualTo,
            GreaterThan,
            LessThan,
            GreaterOrEqualTo,
            LessOrEqualTo,
        }

        /// <summary>
        /// Treats x as the minimum and y as the maximum.
        /// </summary>
        public static float GetRangeByType(Vector2 p_range, RangeType p_rangeType) {
            return GetRangeByType(p_range.x, p_range.y, p_rangeType);
        }

        public static float GetRangeByType(float p_min, float p_max, RangeType p_rangeType) {
            switch (p_rangeType) {
                case RangeType.Min:
                    return p_min;
                // Midpoint of the range; for (2, 10) this gives 6.
                case RangeType.Avg:
                    return (p_min + p_max) / 2.0f;
                case RangeType.Max:
                    return p_max;
                default:
                    // Any value outside the three defined ones throws instead of returning.
                    throw new ArgumentOutOfRangeException();
            }
        }

        public static bool Compare(float p_op1, CompareType p_type, float p_op2) {
            switch (p_type) {
                case CompareType.EqualTo:
                    // Float equality uses Mathf.Approximately, so values that differ only by tiny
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
            // An undefined CompareType yields false rather than throwing, unlike GetRangeByType.
            return false;
        }

        public static bool Compare(int p_op1, CompareType p_type, int p_op2) {
            switch (p_type) {
                case CompareType.EqualTo:
                    // Integer equality is exact.
                    return p_op1 == p_op2;
                case CompareType.GreaterThan:
                    return p_op1 > p_op2;
                case CompareType.LessThan:
                    return p_op1 < p_op2;
                case CompareType.GreaterOrEqualTo:
                    return p_op1 >= p_op2;
                case CompareType.LessOrEqualTo:
                    return p_op1 <= p_op2;
            }
            return false;
        }

        public static string ToStringSymbol(this CompareType p_type) {
            switch (p_type) {
                case CompareType.EqualTo:
                    return "==";
                case CompareType.GreaterThan:
                    return ">";
                case CompareType.LessThan:
                    return "<";
                case CompareType.GreaterOrEqualTo:
                    return ">=";
                case CompareType.LessOrEqualTo:
                    return "<=";
            }

            // An undefined value falls back to the enum's own string.
            return p_type.ToString();
        }
    }
}
