/*
 * Groups the combat cleanup and event systems into a second feature, separate from CombatSystems,
 * with input cleanup added first and combat cleanup last.
 */
using Entitas;

namespace PhantomBrigade.Combat.Systems
{
	public sealed class CombatSystemsPermanent : Feature
	{
		public CombatSystemsPermanent(Contexts contexts)
		{
			Add(new InputCleanupSystems(contexts));
			Add(new AuthoritativeRigidbodyCleanupSystem(contexts));
			Add(new CombatAssetLinkCleanupSystem(contexts));
			Add(new DestructionLinkSystem(contexts));
			Add(new CombatEventSystems(contexts));
			Add(new ActionCleanupSystems(contexts));
			Add(new AICleanupSystems(contexts));
			Add(new CombatCleanupSystems(contexts));
		}
	}
}
