using Entitas;
using Entitas.CodeGeneration.Attributes;

namespace PhantomBrigade.Combat.Components
{
    /// <summary>
    /// A flag component whose empty FlagPrefix makes Entitas name its property without "is".
    /// </summary>
    [Combat]
    [FlagPrefix("")]
    public sealed class SimpleFaceMotion : IComponent { }
}
