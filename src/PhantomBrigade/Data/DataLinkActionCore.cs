/*
 * Entitas component, hidden from visual debugging, that holds a core action data block.
 */
using PhantomBrigade;
namespace PhantomBrigade.Data {
	[Action]
	[Entitas.VisualDebugging.Unity.DontDrawComponent]
	public sealed class DataLinkActionCore : Entitas.IComponent {
        public DataBlockActionCore data;
	}
}
