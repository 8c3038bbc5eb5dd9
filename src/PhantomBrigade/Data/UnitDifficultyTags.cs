/*
 * Maps a difficulty index to a tag and to display text through two parallel three-entry arrays.
 * Indices rejected by UtilityMath.IsValidIndex yield null.
 */
namespace PhantomBrigade.Data {
    public static class UnitDifficultyTags {
        /// <summary>
        /// For example, index 1 returns "difficulty_normal".
        /// </summary>
        public static string GetDifficultyTag(int index) {
            if (UtilityMath.IsValidIndex(index, tags)) {
                return tags[index];
            }

            return null;
        }

        public static string GetDifficultyText(int index) {
            if (UtilityMath.IsValidIndex(index, text)) {
                return text[index];
            }

            return null;
        }
        
        /// <summary>
        /// Keep this order in step with text, because both getters use the same index.
        /// </summary>
        public static string[] tags = {
            "difficulty_easy",
            "difficulty_normal",
            "difficulty_hard"
        };

        public static string[] text = {
            "Easy",
            "Normal",
            "Hard"
        };
    }
}
