/*
 * Holds a rating range and tests values against it.
 */
namespace PhantomBrigade.Data {
    public class DataBlockFromRating {
        public int min;
        public int max;

        /// <summary>
        /// Both ends are inclusive: with min 2 and max 4, ratings 2, 3 and 4 pass. If min exceeds
        /// max, nothing passes.
        /// </summary>
        public bool IsPassed(int rating) {
            if (rating >= min && rating <= max) {
                return true;
            }

            return false;
        }
    }
}
