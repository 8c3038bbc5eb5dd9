/*
 * Links combat music to the balance of power. CalcBalanceOfPower totals the current health of
 * active, piloted combat participants per side and takes the friendly-to-enemy ratio.
 * GetProgressFromBalanceOfPower maps that ratio to a progress value through the music settings'
 * thresholds. SetProgress clamps a progress to a configured threshold, stores it on the combat
 * context and sends that threshold's mood as the linear music audio state.
 */
using System;
using System.Linq;
using Entitas;
using PhantomBrigade.AI;
using PhantomBrigade.Data;
using UnityEngine;

namespace PhantomBrigade
{
    public static class ReactiveMusicUtility
    {
        public struct BalanceOfPowerInfo
        {
            public int numFriendlies;
            public int numEnemies;
            public float friendlyHealth;
            public float enemyHealth;
            public float ratio;
        }
        
        public static bool GetProgressFromBalanceOfPower(BalanceOfPowerInfo balanceOnPower, out int result)
        {
            // Stays int.MinValue whenever false is returned.
            result = int.MinValue;
            var thresholds = DataShortcuts.music.reactiveMusicThresholds;

            if (thresholds == null || thresholds.Count <= 0)
                return false;

            // Takes the first threshold, in list order, whose powerBalanceThreshold is at or below
            // the ratio, so the result depends on list order: with 2.0, 1.0, 0.5 a ratio of 1.2
            // picks index 1, and 0.3 matches none and falls back to the last entry.
            int thresholdIndex = thresholds.FindIndex
            (
                0, 
                t => balanceOnPower.ratio >= t.powerBalanceThreshold
            );
            if (thresholdIndex < 0)
                thresholdIndex = thresholds.Count - 1;

            result = thresholds[thresholdIndex].progress;
            return true;
        }

        public static DataContainerSettingsMusic.MusicReactThreshold GetThresholdByProgress(int progress)
        {
            var thresholds = DataShortcuts.music.reactiveMusicThresholds;

            if (thresholds == null || thresholds.Count <= 0)
                return default;

            int maxProgress = thresholds.Max(t => t.progress);
            int minProgress = thresholds.Min(t => t.progress);
            // Out-of-range values are clamped, but an in-range value with no exact match returns
            // default: with progresses -2, 0, 2, a request of 5 gives 2 and a request of 1 gives
            // default.
            progress = Mathf.Clamp(progress, minProgress, maxProgress);

            int index = thresholds.FindIndex(t => t.progress == progress);
            if (index < 0)
                return default;

            return thresholds[index];
        }
        
        public static bool SetProgress(int desiredProgress)
        {
            var combat = Contexts.sharedInstance.combat;
            
            var threshold = GetThresholdByProgress(desiredProgress);
            // On failure nothing is stored and no audio event is sent.
            if (!threshold.IsValid)
                return false;

            // An existing status only has its progress overwritten; a missing one is created with
            // 0 as its first value.
            if (combat.hasMusicReactiveStatus)
                combat.musicReactiveStatus.progress = threshold.progress;
            else
                combat.ReplaceMusicReactiveStatus(0, threshold.progress);
            
            AudioUtility.CreateAudioStateEvent("music_linear_state", threshold.mood);
            
            return true;
        }
        
        public static BalanceOfPowerInfo CalcBalanceOfPower()
        {
            var persistent = Contexts.sharedInstance.persistent;
            var participantEntities = persistent.GetGroup(PersistentMatcher.AllOf(
                PersistentMatcher.UnitTag, PersistentMatcher.CombatParticipant));
            
            float friendlyHealth = 0f;
            float enemyHealth = 0f;

            int numFriendlies = 0;
            int numEnemies = 0;
            foreach (var persistentEntity in participantEntities)
            {
                // Skips non-functional units, units without a live visible combat entity, and
                // units whose pilot is missing, dead, knocked out or ejected.
                if (!persistentEntity.isFunctional)
                    continue;
                
                var combatEntity = IDUtility.GetLinkedCombatEntity(persistentEntity);
                if (combatEntity == null || !combatEntity.isUnitTag || combatEntity.isHidden || combatEntity.isDestroyed)
                    continue;
                
                var pilotEntity = IDUtility.GetLinkedPilot(persistentEntity);
                if (pilotEntity == null || pilotEntity.isDeceased || pilotEntity.isKnockedOut || pilotEntity.isEjected)
                    continue;
                    
                var health = AIUtility.GetHealthInfo(combatEntity);
                    
                // Every faction other than the player's counts as enemy.
                if (string.Equals(persistentEntity.faction.s, Factions.player))
                {
                    friendlyHealth += health.currentHealth;
                    numFriendlies++;
                }
                else
                {
                    enemyHealth += health.currentHealth;
                    numEnemies++;
                }
            }

            // With no enemy health the ratio is float.MaxValue, so the first threshold at or below
            // it is chosen; friendly 300 against enemy 200 gives 1.5.
            return new BalanceOfPowerInfo
            {
                friendlyHealth = friendlyHealth,
                enemyHealth = enemyHealth,
                numFriendlies = numFriendlies,
                numEnemies = numEnemies,
                ratio = enemyHealth > 0.0f ? friendlyHealth / enemyHealth : float.MaxValue
            };
        }
    }
}
