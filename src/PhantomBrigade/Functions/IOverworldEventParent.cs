/*
 * Exposes a settable reference to a parent overworld event data container.
 */
using PhantomBrigade.Data;

namespace PhantomBrigade.Functions
{
    public interface IOverworldEventParent
    {
        DataContainerOverworldEvent ParentEvent { get; set; }
    }
}
