/*
 * Declares a callback type that receives one PersistentEntity and returns no value.
 */
using Entitas;

namespace PhantomBrigade.Persistent
{
    public delegate void PersistentActionDelegate(PersistentEntity persistentEntity);
}
