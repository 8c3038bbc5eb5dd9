/*
 * When simulation stops, unlocks every achievement queued on the combat context and then clears
 * the queue.
 */
using System.Collections.Generic;

using UnityEngine;
using Entitas;

namespace PhantomBrigade.Combat.Systems
{
	public class UnlockAchievementCombatSystem : ReactiveSystem<CombatEntity> 
	{
		private CombatContext combat;

        #region System Control

		public UnlockAchievementCombatSystem(Contexts contexts)
			: base(contexts.combat)
		{
			combat = contexts.combat;
		}

		protected override ICollector<CombatEntity> GetTrigger(IContext<CombatEntity> context) 
		{
			// Collects entities whose Simulating flag was removed; Filter then checks the flag is
			// still off when Execute runs.
			return context.CreateCollector(CombatMatcher.Simulating.Removed());
		}

        protected override bool Filter(CombatEntity entity) 
		{
			return !entity.Simulating;
		}

		protected override void Execute(List<CombatEntity> entities) 
		{
			// Runs once per pass however many entities triggered it; removing the component
			// afterwards means the next stop does not unlock the same achievements again.
			if (combat.hasUnlockAchievementCombat)
			{
				int achievementCount = combat.unlockAchievementCombat.unlockAchievements.Count;
				for (int i = 0; i < achievementCount; i++)
				{
					string record = combat.unlockAchievementCombat.unlockAchievements[i];
                    AchievementHelper.UnlockAchievement(record);
				}

                combat.RemoveUnlockAchievementCombat();
			}
		}

        #endregion System Control
	}
}
