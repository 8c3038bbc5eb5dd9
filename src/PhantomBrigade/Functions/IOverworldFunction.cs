/*
 * Type-hinted overworld function that takes no arguments and no target entity, as its
 * InterfaceInfo text states.
 */
using Content.Code.Utility;
using PhantomBrigade.Data;

namespace PhantomBrigade.Functions
{
    [TypeHinted]
    [InterfaceInfo("Used to execute arbitrary logic not requiring a target entity in the overworld context. Signature `void Run ()`")]
    public interface IOverworldFunction
    {
        void Run();
    }
}
