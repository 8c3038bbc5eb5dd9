/*
 * Groups damage events by contact kind, splash and internal damage, and lists where a unit status
 * came from. It also records a status group's first state with its count, and a scenario step's
 * entry turn and times. A second namespace adds an action hit prediction made of a time and a
 * combat ID.
 */
namespace PhantomBrigade.Combat.Components
{
	public enum DamageEventGroup
    {
        /// <summary>
        /// Values are explicit and spaced (0 to 2, then 10, then 20), so new members can fill the
        /// gaps without renumbering existing ones.
        /// </summary>
        ContactStandard = 0,
        ContactCollision = 1,
        ContactBeam = 2,
        Splash = 10,
        Internal = 20
    }

	public enum UnitStatusSource
	{
		Unknown,
		Function,
		Equipment,
		Action,
        Overheat,
		Hit,
	}

	public struct UnitStatusStateGroup
	{
		public UnitStatusState stateFirst;
		public int count;
	}

	public struct ScenarioStateScopeMetadata
	{
		public string entryStepKey;
		public int entryTurn;
		public float entrySimulationTime;
		public float entryRealTime;
	}

}

namespace PhantomBrigade.Action.Components
{
	public struct ActionHitPrediction
	{
		public float time;
		public int combatID;
	}
}
