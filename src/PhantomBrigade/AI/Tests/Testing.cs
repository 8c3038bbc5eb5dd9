/*
 * Declares an internal test interface and a shared run count of three.
 */
namespace PhantomBrigade.AI.Tests
{
    internal interface ITest
    {
        void RunTest();
    }

    public static class Testing
    {
        public const int c_numRuns = 3;
    }
}
