/*
 * Callback taking a boolean for whether it is a war objective.
 */
namespace PhantomBrigade.Linking
{
    public interface IOverworldWarObjectiveLink
    {
        void OnWarObjectiveChange(bool isWarObjective);
    }
}
