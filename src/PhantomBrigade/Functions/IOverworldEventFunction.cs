/*
 * Type-hinted function run with a target overworld entity and the overworld event data container,
 * with that signature described in text by its InterfaceInfo attribute.
 */
using Content.Code.Utility;
using PhantomBrigade.Data;

namespace PhantomBrigade.Functions
{
    [TypeHinted]
    [InterfaceInfo("Used to execute arbitrary logic involving an overworld event. Signature `void Run (OverworldEntity target, DataContainerOverworldEvent eventData)`")]
    public interface IOverworldEventFunction
    {
        void Run(OverworldEntity target, DataContainerOverworldEvent eventData);
    }
}
