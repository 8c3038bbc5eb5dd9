/*
 * Type-hinted function run against a combat entity and an action entity.
 */
using Content.Code.Utility;
using PhantomBrigade.Data;

namespace PhantomBrigade.Functions
{
    [TypeHinted]
    public interface ICombatActionExecutionFunction
    {
        void Run(CombatEntity unitCombat, ActionEntity action);
    }
}
