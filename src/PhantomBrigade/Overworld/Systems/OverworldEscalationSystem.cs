/*
 * Advances escalation once per simulation tick for every province that is hostile or has no
 * faction. The province the player base currently occupies grows at the settings' escalation rate,
 * every other one decays at the de-escalation rate, and the result is clamped and written back as
 * provinceEscalation. Both rates scale with the simulation delta time, the difficulty multipliers
 * and the static debugMultiplier. Provinces flagged escalationDisabled, those without a linked
 * persistent entity and those of a friendly faction are left untouched.
 */
using Entitas;
using System.Collections.Generic;
using UnityEngine;
using PhantomBrigade.Overworld.Components;
using PhantomBrigade.Game;
using PhantomBrigade.Data;
using PhantomBrigade.Combat.Systems;
using PhantomBrigade.Functions;

namespace PhantomBrigade.Overworld.Systems
{
    public class OverworldEscalationSystem : ReactiveSystem<OverworldEntity>
    {
        public static float debugMultiplier = 1;
        /// <summary>
        /// Reused each tick by GetEntities to collect the province group without allocating a new
        /// array.
        /// </summary>
        private List<OverworldEntity> provincesOverworldBuffer = new List<OverworldEntity>();
        private readonly IGroup<OverworldEntity> provincesGroup;

        public OverworldEscalationSystem(Contexts contexts) : base(contexts.overworld)
        {
            provincesGroup = contexts.overworld.GetGroup(OverworldMatcher.ProvinceEscalation);
        }
        
        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
        {
            return context.CreateCollector(OverworldMatcher.SimulationTime);
        }

        protected override bool Filter(OverworldEntity entity)
        {
            return entity.isEnabled;
        }

        protected override void Execute(List<OverworldEntity> entities)
        {
            OverworldEntity playerBase = IDUtility.playerBaseOverworld;
            OverworldContext overworld = Contexts.sharedInstance.overworld;
            int provinceIDCurrent = playerBase.hasProvinceCurrent ? playerBase.provinceCurrent.persistentID : IDUtility.invalidID;

            var settings = DataLinker<DataContainerSettingsEscalation>.data;
            bool reescalateOnTime = settings.escalationLevelsOverTime;
            var escalationThresholds = settings.escalationThresholds;
            float difGrowth = DifficultyUtility.GetMultiplier("overworld_rate_escalation_increase");
            float difDecay = DifficultyUtility.GetMultiplier("overworld_rate_escalation_decrease");

            float deltaTime = overworld.simulationDeltaTime.f;
            // A zero or negative delta leaves every province unchanged, so the rates are never
            // applied backwards.
            if (deltaTime <= 0)
                return;

            // Per-tick change; for example, an escalation rate of 0.5 with a delta of 2 and both
            // multipliers at 1 adds 1.0 escalation.
            float escalationRateGrowth = settings.escalationRate * deltaTime * difGrowth * debugMultiplier;
            float escalationRateDecay = settings.deescalationRate * deltaTime * difDecay * debugMultiplier;

            var provinceEntities = provincesGroup.GetEntities(provincesOverworldBuffer);
            foreach (var overworldEntity in provinceEntities)
            {
                if (overworldEntity.dataLinkOverworldProvince.data.escalationDisabled)
                {
                    continue;
                }

                var linkedPersistent = IDUtility.GetLinkedPersistentEntity(overworldEntity);
                if(linkedPersistent == null)
                {
                    continue;
                }

                // Entities that don't belong to a faction should not be influenced because they cannot go to war
                if (!linkedPersistent.hasFaction || !CombatUIUtility.IsFactionFriendly(linkedPersistent.faction.s))
                {
                    float escalation = overworldEntity.provinceEscalation.escalation;
                    // A province at war cannot decay below the threshold at index warThreshold -
                    // 1, for example 20 with thresholds [10, 20, 30] and warThreshold 2, while
                    // others can fall to 0. The ceiling is the last threshold.
                    float escalationMin = overworld.hasProvinceAtWar && overworld.provinceAtWar.persistentID == linkedPersistent.id.id 
                        ? escalationThresholds[settings.warThreshold - 1] : 0f;
                    float escalationMax = escalationThresholds[settings.escalationThresholds.Count - 1];
                
                    bool isInConflict = provinceIDCurrent == linkedPersistent.id.id;

                    if (isInConflict)
                    {
                        // Without time-based re-escalation, growth stops one unit short of the
                        // next level's threshold: with thresholds [10, 20, 30] at level 1 the cap
                        // becomes 19. When IsValidIndex rejects the level, as at the top level,
                        // the last threshold stays the cap.
                        if (!reescalateOnTime)
                        {
                            int escalationLevel = overworldEntity.hasProvinceEscalationLevel ? overworldEntity.provinceEscalationLevel.level : 0;
                            if (escalationLevel.IsValidIndex(escalationThresholds))
                            {
                                escalationMax = escalationThresholds[escalationLevel] - 1f;
                            }
                        }
                      
                        escalation += escalationRateGrowth;
                    }
                    else
                    {
                        escalation -= escalationRateDecay;
                    }
                    
                    escalation = Mathf.Clamp(escalation, escalationMin, escalationMax);
                    overworldEntity.ReplaceProvinceEscalation(escalation);
                }
            }
        }
    }
}
