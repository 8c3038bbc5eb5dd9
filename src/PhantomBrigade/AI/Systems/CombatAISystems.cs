/*
 * Registers the combat AI systems in one feature, in the order added: binding, tracker removal,
 * replanning, then behavior invocation.
 */
namespace PhantomBrigade.AI.Systems
{
	public class CombatAISystems : Feature
	{
		public CombatAISystems (Contexts contexts)
		{
			Add(new CombatAIBindingSystem(contexts));
			Add(new CombatAIRemoveTrackerSystem(contexts));
			Add(new CombatAIReplanSystem(contexts));
			Add(new CombatAIBehaviorInvokeSystem(contexts));
		}
	}
}
