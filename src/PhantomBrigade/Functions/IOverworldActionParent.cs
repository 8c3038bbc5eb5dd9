/*
 * Exposes a settable reference to a parent overworld action data container.
 */
using PhantomBrigade.Data;

namespace PhantomBrigade.Functions
{
    public interface IOverworldActionParent
    {
        DataContainerOverworldAction ParentAction { get; set; }
    }
}
