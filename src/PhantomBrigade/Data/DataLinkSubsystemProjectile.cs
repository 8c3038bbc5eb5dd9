/*
 * Entitas component in the Combat context that gives an entity its projectile subsystem data,
 * hidden from the visual debugger.
 */
using Entitas;
using Entitas.VisualDebugging.Unity;
using PhantomBrigade.Data;
using PhantomBrigade.Functions;
using Sirenix.OdinInspector;
using UnityEngine.Scripting;

namespace PhantomBrigade.Data
{
    [DontDrawComponent]
    [Combat]
    public sealed class DataLinkSubsystemProjectile : IComponent
    {
        public DataBlockSubsystemProjectile_V2 data;
    }
}
