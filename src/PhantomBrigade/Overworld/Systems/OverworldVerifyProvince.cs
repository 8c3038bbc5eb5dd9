/*
 * For each overworld entity whose position changed and which links to an existing persistent
 * entity, finds the province at that position and records it as the entity's current province. For
 * the player base, it also marks the province visited once and counts the visit in world memory.
 * It then moves a shared music state toward 0 for a friendly province faction or 1 for a hostile
 * one, at 0.2 per second of unscaled time. An audio update is sent whenever the value moves.
 */
using System.Collections.Generic;
using UnityEngine;
using Entitas;
using PhantomBrigade.Data;

namespace PhantomBrigade.Overworld.Systems
{
    public class OverworldVerifyProvince : ReactiveSystem<OverworldEntity>
    {
        private OverworldContext overworld;

        /// <summary>
        /// Static, so the music state and its clock are shared across instances and across every
        /// entity handled in a batch.
        /// </summary>
        public static float musicStateLast;
        public static float timeLast;

        public OverworldVerifyProvince(Contexts context) : base(context.overworld)
        {
            overworld = context.overworld;
        }

        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
        {
            return context.CreateCollector(OverworldMatcher.Position);
        }

        protected override bool Filter(OverworldEntity entity)
        {
            return entity.hasPosition;
        }

        protected override void Execute(List<OverworldEntity> entities)
        {
            for (int i = 0; i < entities.Count; i++)
            {
                var entity = entities[i];

                if (entity.hasContextLinkPersistent)
                {
                    PersistentEntity saveLinked = IDUtility.GetPersistentEntity(entity.contextLinkPersistent.id);

                    if (saveLinked != null)
                    {
                        // The province key found at the position serves as the persistent entity
                        // ID of the province.
                        PersistentEntity saveEntity = IDUtility.GetPersistentEntity(DataHelperProvince.GetProvinceKeyAtPositionExpensive(entity.position.v));
                        OverworldEntity overworldEntity = IDUtility.GetLinkedOverworldEntity(saveEntity);

                        if (saveEntity != null && overworldEntity != null)
                        {
                            // ==== Linking to save data 

                            int provinceKeyIDSave = saveEntity.id.id;

                            var provinceCurrentPersistentID = entity.hasProvinceCurrent ? entity.provinceCurrent.persistentID : IDUtility.invalidID;

                            // Replaced only on a change, so listeners to the current province fire
                            // only when the entity crosses into another province.
                            if (provinceCurrentPersistentID != provinceKeyIDSave)
                            {
                                entity.ReplaceProvinceCurrent(provinceKeyIDSave);
                            }

                            if (entity == IDUtility.playerBaseOverworld)
                            {
                                // The memory entry marks the province as visited, so the world
                                // counter rises once per province.
                                bool provinceVisitTracked = OverworldUtility.IsMemoryPresent(saveEntity, "province_auto_visited");

                                if (!provinceVisitTracked)
                                {
                                    OverworldUtility.SetMemoryFloat(saveEntity, "province_auto_visited", 1f);
                                    OverworldUtility.IncrementWorldMemory("world_auto_province_visited");
                                }
                            }


                            float timeNow = Time.unscaledTime;
                            // Time is measured per processed entity, so later entities in the same
                            // batch see a near-zero delta. For example, 0.5 s moves the state by
                            // 0.1, taking 0.3 toward 1 to 0.4.
                            float timeDelta = timeNow - timeLast;
                            timeLast = timeNow;
                            float musicStateTarget = CombatUIUtility.IsFactionFriendly(saveEntity.faction.s) ? 0f : 1f;
                            float musicStateSpeedChange = 0.2f * timeDelta;
                            float musicStateMoved = Mathf.MoveTowards(musicStateLast, musicStateTarget, musicStateSpeedChange);

                            // No audio update is sent when the state did not move, for example
                            // once it sits at its target.
                            if (!UtilityMath.RoughlyEqual(musicStateMoved, musicStateLast))
                            {
                                AudioUtility.CreateAudioSyncUpdate("state", musicStateMoved);
                                musicStateLast = musicStateMoved;
                            }
                        }
                    }
                }
            }
        }
    }
}
