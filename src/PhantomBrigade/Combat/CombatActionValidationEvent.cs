/*
 * Reports whether a combat unit may retreat, based only on the scenario-wide retreat check.
 */
namespace PhantomBrigade.Combat
{
	public static class CombatActionValidationEvent
	{
		public static bool IsRetreatAvailable(CombatEntity unitCombat)
		{
			if (!ScenarioUtility.IsRetreatAvailable())
				return false;

			return true;
		}
	}
}
