/*
 * Field-less Persistent flag; [Unique] allows only one entity in the context to have it.
 */
using Entitas;
using Entitas.CodeGeneration.Attributes;

namespace PhantomBrigade.Game
{
    [Persistent]
    [Unique]
    public sealed class FeatureFlagChange : IComponent
    {

    }
}
