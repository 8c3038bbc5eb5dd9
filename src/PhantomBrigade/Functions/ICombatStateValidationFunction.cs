using Content.Code.Utility;

namespace PhantomBrigade.Functions
{
    /// <summary>
    /// A function a scenario state holds, evaluated when the state is allowed to evaluate and its context matches.
    /// </summary>
    [TypeHinted]
    public interface ICombatStateValidationFunction
    {
        /// <summary>
        /// Whether the state holds as far as this function is concerned; any false fails the state.
        /// </summary>
        bool IsValid(string stateKey, PhantomBrigade.Data.DataBlockScenarioState state);
    }
}
