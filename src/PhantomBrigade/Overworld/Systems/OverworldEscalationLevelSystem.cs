/*
 * Converts each province's raw escalation value into a discrete level whenever provinceEscalation
 * is set on it. The level is stored on the entity and mirrored into the linked persistent entity's
 * memory under province_auto_escalation_level; provinces without a linked persistent entity are
 * skipped. A level change in the province the player base currently occupies also pings that
 * province on the overworld scene and posts a log message saying whether escalation went up or
 * down.
 */
using Entitas;
using PhantomBrigade.Data;
using PhantomBrigade.Overworld.Components;
using System.Collections.Generic;
using UnityEngine;

namespace PhantomBrigade.Overworld.Systems
{
    public class OverworldEscalationLevelSystem : ReactiveSystem<OverworldEntity>
    {
        OverworldContext overworld;

        public OverworldEscalationLevelSystem(Contexts contexts) : base(contexts.overworld)
        {
            overworld = contexts.overworld;
        }

        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
        {
            return context.CreateCollector(OverworldMatcher.ProvinceEscalation.Added());
        }

        protected override bool Filter(OverworldEntity entity)
        {
            return entity.hasProvinceEscalation;
        }

        protected override void Execute(List<OverworldEntity> entities)
        {
            foreach (var entity in entities)
            {
                if(!OverworldUtility.TryGetPersistentEntity(entity, out PersistentEntity persistent))
                {
                    continue;
                }

                float escalation = entity.provinceEscalation.escalation;
                var thresholds = DataLinker<DataContainerSettingsEscalation>.data.escalationThresholds;
                int levelMax = thresholds.Count;
                int level = entity.hasProvinceEscalationLevel ? entity.provinceEscalationLevel.level : 0;
                int levelNew = 0;
                // The level is one past the highest threshold index the escalation reaches, or 0
                // when it is below all of them. Example: thresholds [10, 20, 30] with escalation
                // 25 give level 2, and 30 or more gives 3.
                for (int i = 0; i < levelMax; i++)
                {   
                    if (escalation >= thresholds[i])
                    {
                        levelNew = i + 1;
                    }
                }
              
                if (!entity.hasProvinceEscalationLevel || level != levelNew)
                {
                    entity.ReplaceProvinceEscalationLevel(levelNew);

                    OverworldEntity playerBase = IDUtility.playerBaseOverworld;
                    if (playerBase.hasProvinceCurrent && playerBase.provinceCurrent.persistentID == persistent.id.id)
                    {
                        // The previous level counts as 0 when none was stored, so only a rise
                        // above it counts as up.
                        bool up = levelNew > level;
                        OverworldSceneHelper.ins.PingProvinceCurrent(!up);
                        
                        var provinceData = entity.dataLinkOverworldProvince.data;
                        if (up)
                        {
                            CIViewOverworldLog.AddMessage(provinceData.textName + ": " + Txt.Get("ui_overworld", "log_war_escalation_up", false), "faction_enemy", UIColorType.Hover);
                        }
                        else
                        {
                            CIViewOverworldLog.AddMessage(provinceData.textName + ": " + Txt.Get("ui_overworld", "log_war_escalation_down", false));
                        }
                    }
                }

                // The memory value is written only when it differs from the new level, which
                // includes the case where it has never been set.
                if (OverworldUtility.TryGetMemoryFloat(persistent, "province_auto_escalation_level", out float escalationLastMemory) && escalationLastMemory == levelNew)
                {
                    continue;
                }

                OverworldUtility.SetMemoryFloat(persistent, "province_auto_escalation_level", levelNew);
            }
        }
    }
}
