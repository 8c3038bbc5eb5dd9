/*
 * Pairs a float simulation time with a double real time.
 */
namespace PhantomBrigade.Game
{
    public struct TimeStamp
    {
        public float timeSimulation;
        public double timeReal;
    }
}
