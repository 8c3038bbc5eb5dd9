/*
 * On a timer, may start the enemy recapturing one player-owned site. Each enabled simulation tick
 * counts a shared recapture timer down. When the timer expires, it is rearmed by one interval and
 * a random roll against the recapture rate decides whether to act. On a successful roll, Invaders
 * provinces that are not at war and do not have escalation disabled become raiding provinces.
 * Recapturable Phantoms sites originating in those provinces, other than the player base, become
 * candidates. One random candidate gets recapture progress set to the configured duration, with a
 * log message and a sound.
 */
using System.Collections.Generic;
using Entitas;
using UnityEngine;
using PhantomBrigade.Data;
using PhantomBrigade.Game;

namespace PhantomBrigade.Overworld.Systems
{
    public class OverworldStartRecapturingSystem : ReactiveSystem<OverworldEntity>
    {
        private readonly OverworldContext overworld;
        /// <summary>
        /// Scratch lists that are filled and then cleared within a single successful roll.
        /// </summary>
        readonly List<OverworldEntity> playerSitesInEnemyTerritory = new List<OverworldEntity>();
        readonly List<string> raidingProvinces = new List<string>();
        /// <summary>
        /// Excludes entities that already have recapture progress, so a site in progress cannot be
        /// picked again.
        /// </summary>
        private readonly IGroup<OverworldEntity> possibleTargets;
        private readonly IGroup<PersistentEntity> provinces;

        public OverworldStartRecapturingSystem(Contexts contexts) : base(contexts.overworld)
        {
            overworld = contexts.overworld;
            possibleTargets = contexts.overworld.GetGroup(OverworldMatcher.AllOf(OverworldMatcher.DataLinkOverworldEntityBlueprint,
                    OverworldMatcher.Position)
                .NoneOf(OverworldMatcher.RecaptureProgress, OverworldMatcher.Destroyed));
            provinces = contexts.persistent.GetGroup(PersistentMatcher.ProvinceTag);
        }

        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
        {
            return context.CreateCollector(OverworldMatcher.SimulationTime);
        }

        protected override bool Filter(OverworldEntity entity)
        {
            return entity.hasSimulationTime && entity.isEnabled;
        }

        protected override void Execute(List<OverworldEntity> entities)
        {
            // The first run starts a full interval, so no recapture is attempted on the first
            // tick.
            if (!overworld.hasRecaptureTimer) overworld.ReplaceRecaptureTimer(DataShortcuts.escalation.recaptureInterval);

            // The timer is not clamped and can go below zero before the check below.
            overworld.ReplaceRecaptureTimer(overworld.recaptureTimer.timerLeft - overworld.simulationDeltaTime.f);

            if (overworld.recaptureTimer.timerLeft <= 0f)
            {
                // Adding the interval rather than resetting keeps the overshoot: an interval of 30
                // with -0.4 left becomes 29.6.
                overworld.ReplaceRecaptureTimer(overworld.recaptureTimer.timerLeft + DataShortcuts.escalation.recaptureInterval);

                // A failed roll still uses up the interval, so the next attempt is a full interval
                // away.
                if (Random.Range(0f, 1f) < DataShortcuts.escalation.recaptureRate)
                {
                    foreach (var p in provinces)
                    {
                        bool provinceControllerByEnemy = p.faction.s == "Invaders";
                        bool provinceAtWar = overworld.hasProvinceAtWar && overworld.provinceAtWar.persistentID == p.id.id;
                        // A province with no linked overworld entity counts as not disabled.
                        bool disabled = OverworldUtility.TryGetOverworldEntity(p, out OverworldEntity provinceOverworld) &&
                                        provinceOverworld.dataLinkOverworldProvince.data.escalationDisabled;

                        // Ignore provinces that are not controlled by the enemy, the one currently at war and provinces where escalation is disabled
                        if (!provinceControllerByEnemy || provinceAtWar || disabled)
                            continue;

                        raidingProvinces.Add(p.nameInternal.s);
                    }

                    foreach (OverworldEntity e in possibleTargets)
                    {
                        // Ignore non recapturable entities, player base, entities not owned by player, entities outside raiding provinces
                        if (!e.dataLinkOverworldEntityBlueprint.data.coreProcessed.recapturable) continue;
                        if (e == IDUtility.playerBaseOverworld) continue;
                        if (!OverworldUtility.TryGetPersistentEntity(e, out PersistentEntity persistent)) continue;
                        if (persistent.faction.s != "Phantoms") continue;
                        // Sites are matched by their province of origin, not by where they
                        // currently stand.
                        if (!raidingProvinces.Contains(persistent.provinceOfOrigin.s)) continue;

                        playerSitesInEnemyTerritory.Add(e);
                    }

                    if (playerSitesInEnemyTerritory.Count > 0)
                    {
                        OverworldEntity eRecaptureTarget = playerSitesInEnemyTerritory.GetRandomEntry();
                        PersistentEntity p = eRecaptureTarget.GetLinkedPersistentEntity();

                        eRecaptureTarget.ReplaceRecaptureProgress(DataShortcuts.escalation.recaptureDuration);

                        string targetName = OverworldUIIntelService.GetEntityName(eRecaptureTarget);
                        // When the site has no province of origin or the blueprint has no name,
                        // the log message leaves out the province prefix.
                        DataContainerOverworldProvinceBlueprint provinceBlueprint = p.hasProvinceOfOrigin ? DataMultiLinker<DataContainerOverworldProvinceBlueprint>.GetEntry(p.provinceOfOrigin.s, true) : null;

                        if (!string.IsNullOrEmpty(provinceBlueprint?.textName))
                        {
                            CIViewOverworldLog.AddMessageNegative($"{provinceBlueprint.textName} | " + Txt.Get("ui_overworld", "log_ai_recapture_start") + $": {targetName}");
                        }
                        else
                        {
                            CIViewOverworldLog.AddMessageNegative($"{Txt.Get("ui_overworld", "log_ai_recapture_start")}: {targetName}");
                        }

                        AudioUtility.CreateAudioEvent(AudioEventUIOverworld.UIMapContestRecaptureStart);
                    }

                    playerSitesInEnemyTerritory.Clear();
                    raidingProvinces.Clear();
                }
            }
        }
    }
}
