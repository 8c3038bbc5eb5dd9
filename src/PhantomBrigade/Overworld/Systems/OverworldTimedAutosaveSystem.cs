using Entitas;
using PhantomBrigade.Data;
using UnityEngine;

namespace PhantomBrigade.Overworld.Systems
{
    public class OverworldTimedAutosaveSystem : IExecuteSystem
    {
		/// <summary>
		/// Counts unscaled real seconds. lastUsedSlot picks the suffix of the next timed save name.
		/// </summary>
		float runtime = 0f;
		int lastUsedSlot = 0;

		public OverworldTimedAutosaveSystem(Contexts contexts)
        {
            
        }

        public void Execute()
        {
			if (!DataShortcuts.overworld.autoSaveAtInterval)
				return;

			if (!IDUtility.IsGameLoaded() || IDUtility.IsGameState("combat"))
				return;

			OverworldContext co = Contexts.sharedInstance.overworld;
			// A missing scale counts as zero, i.e. not running.
			float timeScale = co.hasSimulationTimeScale ? co.simulationTimeScale.f : 0f;
			bool simRunning = !UtilityMath.RoughlyEqual(timeScale, 0f);
			// Outside the overworld state (and outside combat) the timer still counts even at zero
			// scale.
			if (!simRunning && IDUtility.IsGameState("overworld")) // Simulation isn't running while on overworld view; must be in cutscene or incoming combat
				return;

			runtime += TimeCustom.unscaledDeltaTime;
			float interval = DataShortcuts.overworld.autoSaveTimerSeconds;
			if (runtime > interval)
			{
				// Have our save conditions been met?
				if (AttemptSave())
				{
					runtime = 0f;
				}
				else // Hasn't been met, timer is decremented down by 60 seconds, can't save again for another 60 seconds
				{
					// For example, with a 300 s interval and a failure at 301 s, runtime drops to
					// 241, so the next attempt comes about 60 s later.
					runtime -= 60f;
				}
			}
        }

		// We return true or false for whether or not the save is successful
		private bool AttemptSave()
		{
			// Are our save conditions satisfied?
			bool saveable = DataManagerSave.CanSave(true);

			if (saveable)
			{
				// If so save and return true
				Debug.Log("Auto saving due to elapsed time");
				DataManagerSave.DoSave("autosave_timed_" + lastUsedSlot, DataManagerSave.SaveLocation.Normal, "save_name_timed", lastUsedSlot);
				lastUsedSlot++;

				// Make sure save slot is in bounds
				if (lastUsedSlot > DataShortcuts.overworld.autoSaveSlotCount)
				{
					lastUsedSlot = 0;
				}

				return true;
			}
			else
			{
				// If not don't save and return false so we can increase timer by 60 seconds and not try again for 60 seconds
				Debug.Log("Could not save due to elapsed time, waiting to try again");
				return false;
			}
		}
	}
}
