/*
 * Entitas component, hidden from visual debugging, that holds an action UI data block.
 */
using PhantomBrigade;
namespace PhantomBrigade.Data {
	[Action]
	[Entitas.VisualDebugging.Unity.DontDrawComponent]
	public sealed class DataLinkActionUI : Entitas.IComponent {
        public DataBlockActionUI data;
	}
}
