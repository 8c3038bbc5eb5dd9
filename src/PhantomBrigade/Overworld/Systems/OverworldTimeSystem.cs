/*
 * Groups the overworld time systems into two features: one that advances the clock and runs the
 * simulation lock systems, and a permanent one of views that react to time changes.
 */
namespace PhantomBrigade.Overworld.Systems
{
	public class OverworldTimeSystem : Feature
	{
		public OverworldTimeSystem(Contexts contexts)
		{
			// Systems in a feature run in the order added, so the clock step runs before the two
			// lock systems each frame.
			Add(new OverworldSimulationTimeSystem(contexts));
			Add(new OverworldSimulationLockProgressSystem(contexts));
			Add(new OverworldSimulationLockActivationSystem(contexts));
		}
	}

	public class OverworldTimeSystemPermanent : Feature
	{
		public OverworldTimeSystemPermanent(Contexts contexts)
		{
			Add(new OverworldSimulationTimeUISystem(contexts));
			Add(new OverworldSimulationTimeScaleUISystem(contexts));
			Add(new OverworldTimeOfDaySystem(contexts));
			Add(new OverworldSkySystem(contexts));
			Add(new OverworldViewNightfallSystem(contexts));
			Add(new OverworldViewTimeSystem(contexts));
		}
	}
}
