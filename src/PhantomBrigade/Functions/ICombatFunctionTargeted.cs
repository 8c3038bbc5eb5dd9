/*
 * Type-hinted function that runs logic for one persistent unit entity, with its InterfaceInfo
 * attribute describing that signature in text.
 */
using Content.Code.Utility;
using PhantomBrigade.Data;

namespace PhantomBrigade.Functions
{
    [TypeHinted]
    [InterfaceInfo("Used to execute arbitrary logic involving a specific unit in combat. Signature `void Run (PersistentEntity unitPersistent)`")]
    public interface ICombatFunctionTargeted
    {
        void Run(PersistentEntity unitPersistent);
    }
}
