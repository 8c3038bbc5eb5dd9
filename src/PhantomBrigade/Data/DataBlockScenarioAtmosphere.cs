/*
 * Plain data: a fog target value and a fog speed, each with a default.
 */
namespace PhantomBrigade.Data
{
    public class DataBlockScenarioAtmosphere
    {
        public float fogTarget = 0.66f;
        public float fogSpeed = 0.25f;
    }
}
