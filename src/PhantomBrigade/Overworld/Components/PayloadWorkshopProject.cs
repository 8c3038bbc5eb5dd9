/*
 * Declares an action payload naming a workshop project and its primary and secondary variant keys.
 */
using Entitas;
using Entitas.CodeGeneration.Attributes;

namespace PhantomBrigade.Overworld.Components
{
    [OverworldAction]
    public sealed class PayloadWorkshopProject : IComponent
    {
        public string projectKey;
        public string variantPrimaryKey;
        public string variantSecondaryKey;
    }
}
