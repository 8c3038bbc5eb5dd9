/*
 * Plain data holder pairing an integer stability bonus with a float concussion multiplier.
 */
namespace PhantomBrigade.Data
{
    public class DataBlockUnitWeightClass
    {
        public int stabilityBonus;
        public float concussionMultiplier = 1.5f;
    }
}
