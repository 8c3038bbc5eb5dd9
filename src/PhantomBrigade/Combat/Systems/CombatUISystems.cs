/*
 * Groups the combat input and UI systems into one Entitas Feature, which runs its systems in the
 * order they are added. Player input systems come first, then selector and proximity syncing, then
 * input highlighting and the mode sync. World UI linking, combat UI linking and unit stat linking
 * follow. Because of this order, input changes made in a frame can be drawn by the later painting
 * and linking systems in that same frame. Actions that CombatUILinkSimulationStart creates are
 * picked up by CombatUILinkTimeline on a later run, since the timeline is added before it.
 */
using Entitas;
using PhantomBrigade.Input.Systems;

namespace PhantomBrigade.Combat.Systems
{
	public class CombatUISystems : Feature
	{
		/// <summary>
		/// Each system builds its collectors and groups here, when the feature is constructed.
		/// </summary>
		public CombatUISystems(Contexts contexts)
		{
            // Player input systems
            Add(new InputCombatShared(contexts));
            Add(new InputCombatExecution(contexts));
            Add(new InputCombatTargeting(contexts));
            Add(new InputCombatMelee(contexts));
            Add(new InputCombatDash(contexts));
            Add(new InputCombatPathDrawing(contexts));
            Add(new InputCombatWaitDrawing(contexts));
            Add(new InputCombatTimePlacement(contexts));
            Add(new InputCombatUnitSelection(contexts));

            // Other input
            Add(new UISelectorSyncSystem(contexts));
            Add(new UnitToSensorProximityCheckingSystem(contexts));
			Add(new UnitToFollowSelectionSystem(contexts));

            // Input highlighting
            Add(new InputUILinkPathPainting(contexts));
            Add(new InputUILinkWaitPainting(contexts));
            Add(new InputUILinkTimePlacement(contexts));
            Add(new InputUILinkTargetPainting(contexts));
            Add(new InputUILinkMeleePainting(contexts));
            Add(new InputUILinkDashPainting(contexts));
            Add(new InputUILinkStrikePainting(contexts));


			// Other UI linking
			Add(new InputUILinkModeSync(contexts));

            // World UI linking
            Add(new CombatUILinkInWorldMarkers(contexts));
            Add(new CombatUILinkOverlayMarkers(contexts));
            Add(new CombatUILinkInWorldScrubbing(contexts));

            // Combat UI linking
            Add(new CombatUILinkUnitSelection(contexts));
            Add(new CombatUILinkUnitTargeting(contexts));
            Add(new CombatUILinkTimeline(contexts));
            Add(new CombatUILinkSimulationStart(contexts));
            Add(new CombatUILinkSimulationEnd(contexts));
            Add(new CombatUILinkExecution(contexts));

            // Unit linking
            Add(new CombatUILinkUnitIntegrity(contexts));
            Add(new CombatUILinkUnitHeat(contexts));
            Add(new CombatUILinkUnitBarrierRegeneration(contexts));
            Add(new CombatUILinkUnitBarrierRepairCharges(contexts));
        }
	}
}
