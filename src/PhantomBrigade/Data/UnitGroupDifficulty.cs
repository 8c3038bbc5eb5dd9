/*
 * Parallel tables for unit group difficulty grades 0 to 2: names, chevron strings, inspector tint
 * colors and tag strings. All of them are indexed by grade.
 */
using PhantomBrigade.Mods;
using UnityEngine;

namespace PhantomBrigade.Data
{
    public static class UnitGroupDifficulty
    {
        public const string tagPrefix = "grade_";

        public static string[] text =
        {
            "Easy",
            "Medium",
            "Hard"
        };

        public static string[] chevrons =
        {
            "›",
            "››",
            "›››"
        };

        public static Color[] inspectorColors =
        {
            new Color(1.00f, 1.00f, 1f),
            new Color(0.85f, 1f, 0.9760f),
            new Color(0.9550f, 1f, 0.85f)
        };
        
        /// <summary>
        /// Each tag is tagPrefix followed by the grade index, so grade 1 (Medium, two chevrons) is
        /// tagged grade_1.
        /// </summary>
        public static string[] tags =
        {
            "grade_0", 
            "grade_1",
            "grade_2"
        };
    }
}
