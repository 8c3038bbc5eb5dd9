/*
 * Checks achievement conditions when game events happen and unlocks any that are met through
 * AchievementHelper.UnlockAchievement. Each public method is a separate check that the caller runs
 * with that event's data. The checks read the shared persistent, overworld and combat contexts,
 * world memory values on the player base, and the escalation settings. The only game state they
 * change is the pilot survival streak memory in CheckCombatEndAchievement.
 */
using System.Collections.Generic;

using PhantomBrigade;
using PhantomBrigade.Data;
using PhantomBrigade.Overworld;
using PhantomBrigade.Game;

public static class AchievementChecks
{
    /// <summary>
    /// Unlocks only when at least four pilots are found and every one of them is aggressive. Slots
    /// whose pilot can't be resolved are skipped. The first pilot with any other personality, or
    /// with none, ends the method with no unlock. For example, four aggressive pilots plus one calm
    /// pilot return early, even though the count could reach four.
    /// </summary>
    public static void CheckAggressiveTeam()
    {
        PersistentContext context = Contexts.sharedInstance.persistent;
        int aggressiveCount = 0;
        if (!context.hasSquadComposition) return;
        List<SquadSlot> slots = context.squadComposition.slots;
        for (int i = 0; i < slots.Count; i++)
        {
            PersistentEntity pilot = IDUtility.GetPersistentEntity(slots[i].pilotNameInternal);
            if (pilot == null)
                continue;

            string personality = pilot.hasPilotPersonality ? pilot.pilotPersonality.key : null;
            if (string.IsNullOrEmpty(personality) || !string.Equals(personality, "pilot_personality_aggressive"))
                return;

            aggressiveCount++;

        }
        if (aggressiveCount >= 4)
            AchievementHelper.UnlockAchievement(Achievement.AgressiveTeam);
    }

    /// <summary>
    /// The solo check needs the blueprint key to contain "base" and exactly one friendly unit among
    /// the combat participants, so zero or two friendlies do not count. The storm check runs for
    /// every blueprint.
    /// </summary>
    public static void CheckCaptureBaseAchievement(DataContainerOverworldEntityBlueprint blueprint)
    {
        if(blueprint.key.Contains("base"))
        {
            List<PersistentEntity> combatParticipants = ScenarioUtility.GetCombatParticipantUnits();
            int friendlyCount = 0;
            foreach(PersistentEntity p in combatParticipants)
            {
                if (CombatUIUtility.IsUnitFriendly(p))
                    friendlyCount++;
            }
            if(friendlyCount == 1)
                AchievementHelper.UnlockAchievement(Achievement.SoloLiberation);
        }
        // The b component of the weather vector is scaled to a percentage and rounded before the
        // comparison. A value of 0.84 gives 84 and unlocks, while 0.83 gives 83 and does not. The
        // rounding also absorbs float results such as 83.99999.
        if (UnityEngine.Mathf.RoundToInt(WeatherManager.instance.GetWeatherAtCrawler().b * 100) >= 84f)
        {
            AchievementHelper.UnlockAchievement(Achievement.Storm);
        }
    }

    /// <summary>
    /// Every victory unlocks FirstProvinceLiberated. Hopeful and HomeguardWin are added when hope
    /// and the player war score reach the maxima set in the escalation settings. A loss only
    /// unlocks FirstWarLost.
    /// </summary>
    public static void CheckWarEndAchievement(bool victory)
    {
        OverworldContext context = Contexts.sharedInstance.overworld;
        if (victory)
        {
            if(context.hope.i >= DataLinker<PhantomBrigade.Data.DataContainerSettingsEscalation>.data.maxHope)
            {
                AchievementHelper.UnlockAchievement(Achievement.Hopeful);
            }
            if (context.warScores.playerWarScore >= DataLinker<PhantomBrigade.Data.DataContainerSettingsEscalation>.data.playerMaxWarScore)
            {
                AchievementHelper.UnlockAchievement(Achievement.HomeguardWin);
            }
            AchievementHelper.UnlockAchievement(Achievement.FirstProvinceLiberated);
        }
        else
        {
            AchievementHelper.UnlockAchievement(Achievement.FirstWarLost);
        }
    }

    public static void CheckCombatEndAchievement(bool victory)
    {
        PersistentContext context = Contexts.sharedInstance.persistent;
        string combatScenarioKey = context.hasCombatScenarioKey ? context.combatScenarioKey.s : null;
        // Combats without a scenario key, and the intro scenario, skip every check below,
        // including the survival streak.
        if (string.IsNullOrEmpty(combatScenarioKey) || string.Equals(combatScenarioKey, "unique_intro"))
            return;

        List<PersistentEntity> combatParticipants = ScenarioUtility.GetCombatParticipantPilots();
        List<PersistentEntity> allyParticipants = new List<PersistentEntity>();
        List<PersistentEntity> enemyParticipants = new List<PersistentEntity>();
        // Pilots with the exact faction "Phantoms" count as allies and all others as enemies. A
        // pilot whose parent unit has the turret class is left out, so turrets count for neither
        // side.
        foreach (PersistentEntity participant in combatParticipants)
        {
            PersistentEntity parent = IDUtility.GetPersistentParent(participant);
            bool participantIsTurret = false;
            if (parent != null && parent.hasDataKeyUnitClass)
                participantIsTurret = string.Equals(UnitClassKeys.turret, parent.dataKeyUnitClass.s);
            if (participantIsTurret)
                continue;

            if (string.CompareOrdinal(participant.faction.s, "Phantoms") == 0)
                allyParticipants.Add(participant);
            else
                enemyParticipants.Add(participant);
        }

        CombatContext combat = Contexts.sharedInstance.combat;

        if (victory)
        {
            bool AllEject = true;
            bool KO = true;
            // With no enemies, both flags would stay true, so this block is skipped entirely.
            // Otherwise AllEject needs every enemy ejected and Knockout needs every enemy knocked
            // out, and both can unlock in the same call.
            if (enemyParticipants.Count > 0)
            {
                foreach (PersistentEntity enemy in enemyParticipants)
                {
                    if (!enemy.isEjected)
                        AllEject = false;
                    if (!enemy.isKnockedOut)
                        KO = false;

                }
                if (AllEject) AchievementHelper.UnlockAchievement(Achievement.AllEject);
                if (KO) AchievementHelper.UnlockAchievement(Achievement.Knockout);
            }
            if (!combat.isAlliesOverheat)
                AchievementHelper.UnlockAchievement(Achievement.NoOverheat);
        }
        // The streak is updated after wins and losses alike. If any ally is ejected or deceased,
        // the streak resets. If all allies survive, the memory is incremented before it is read
        // back, so the fifth combat in a row where all allies survive reads 5 and unlocks. With no
        // allies, the streak is left unchanged.
        bool allyAlive = true;
        if (allyParticipants.Count > 0)
        {
            foreach (PersistentEntity ally in allyParticipants)
            {
                if (ally.isEjected || ally.isDeceased)
                    allyAlive = false;
            }
            if (allyAlive)
            {
                OverworldUtility.IncrementWorldMemory("world_auto_combat_pilot_survival_streak");
                OverworldUtility.TryGetMemoryRounded(IDUtility.playerBasePersistent, "world_auto_combat_pilot_survival_streak", out var pilotSurvivalStreak);
                if(pilotSurvivalStreak >= 5)
                {
                    AchievementHelper.UnlockAchievement(Achievement.SurvivalStreak);
                }
            }
            else
            {
                OverworldUtility.ResetWorldMemory("world_auto_combat_pilot_survival_streak");
            }
        }

    }

    /// <summary>
    /// Runs only for the capital scenario, where CapitalLiberated always unlocks. RushCapital needs
    /// at most one province war victory recorded in world memory. NoPilotLoss needs no recorded
    /// friendly pilot death.
    /// </summary>
    public static void CheckCapitalLiberationAchievement()
    {
        PersistentContext context = Contexts.sharedInstance.persistent;
        if (!string.Equals(context.hasCombatScenarioKey ? context.combatScenarioKey.s : null, "unique_capital_center"))
            return;

        AchievementHelper.UnlockAchievement(Achievement.CapitalLiberated);
        var capitalBase = IDUtility.playerBasePersistent;
        OverworldUtility.TryGetMemoryRounded(capitalBase, "world_auto_province_war_victory", out var worldAutoProvinceWarVictory);
        if (worldAutoProvinceWarVictory <= 1)
        {
            AchievementHelper.UnlockAchievement(Achievement.RushCapital);
        }
        OverworldUtility.TryGetMemoryRounded(capitalBase, "world_auto_combat_friendly_pilot_death", out var worldAutoCombatFriendlyPilotDeath);
        if (worldAutoCombatFriendlyPilotDeath <= 0)
        {
            AchievementHelper.UnlockAchievement(Achievement.NoPilotLoss);
        }
    }

    /// <summary>
    /// Looks at the unit selected in the loadout view and unlocks when it has at least one part
    /// each of rating 1, 2 and 3. A part without a rating counts as tier 1, and other ratings are
    /// ignored. For example, ratings {1, 3, 3, 4} set only t1 and t3, so nothing unlocks.
    /// </summary>
    public static void CheckPartAttachAchievement()
    {
        PersistentEntity unit = IDUtility.GetPersistentEntity(CIViewBaseLoadout.selectedUnitName);
        if (unit == null) return;
        HashSet<EquipmentEntity> parts = EquipmentUtility.GetPartsInUnit(unit);

        bool t1 = false, t2 = false, t3 = false;
        foreach (var part in parts)
        {
            int tier = part.hasRating ? part.rating.i : 1;
            if (tier == 1) t1 = true;
            else if (tier == 2) t2 = true;
            else if (tier == 3) t3 = true;
        }

        if (t1 && t2 && t3)
            AchievementHelper.UnlockAchievement(Achievement.Hodgepodge);
    }

    public static void CheckRicochetAchievement(CombatEntity source, CombatEntity victim)
    {
        bool FriendlyFire = CombatUIUtility.IsUnitFriendly(source);
        bool FriendlyVictim = CombatUIUtility.IsUnitFriendly(victim);
        if (FriendlyFire && !FriendlyVictim)
        {
            AchievementHelper.UnlockAchievement(Achievement.RicochetDamage);
        }
    }

    /// <summary>
    /// The bond and crime checks run at the end of every event, whatever the key. A bond of 5 or
    /// more unlocks the matching pet achievement, and a crime reputation of 0 or less unlocks
    /// LowCrime.
    /// </summary>
    public static void CheckEventEndAchievement(string eventKey)
    {
        PersistentEntity playerBase = IDUtility.playerBasePersistent;
        OverworldUtility.TryGetMemoryFloat(playerBase, "world_dog_bond", out var worldDogBond);
        if (worldDogBond >= 5f)
        {
            AchievementHelper.UnlockAchievement(Achievement.DoggoLover);
        }
        OverworldUtility.TryGetMemoryFloat(playerBase, "world_cat_bond", out var worldCatBond);
        if (worldCatBond >= 5f)
        {
            AchievementHelper.UnlockAchievement(Achievement.CatLover);
        }
        OverworldUtility.TryGetMemoryFloat(playerBase, "world_reputation_crime", out var worldReputationCrime);
        if (worldReputationCrime <= 0)
        {
            AchievementHelper.UnlockAchievement(Achievement.LowCrime);
        }
        if (string.Equals(eventKey, "cat_notification_activity") || string.Equals(eventKey, "dog_notification_found"))
        {
            // Only the return values matter here: PetsAll needs both the cat and the dog memory to
            // be present. petMemory only serves as a shared out target.
            bool catFound = OverworldUtility.TryGetMemoryRounded(playerBase, "world_cat", out int petMemory);
            bool dogFound = OverworldUtility.TryGetMemoryRounded(playerBase, "world_dog", out petMemory);
            if (catFound && dogFound)
            {
                AchievementHelper.UnlockAchievement(Achievement.PetsAll);
            }
            return;
        }
        // After any of the three liberation notifications, 33 or more recorded province war
        // victories unlock CountryLiberated.
        if (string.Equals(eventKey, "postwar_notification_liberated_standard") || string.Equals(eventKey, "postwar_notification_liberated_complete") || string.Equals(eventKey, "postwar_notification_liberated_close"))
        {
            OverworldUtility.TryGetMemoryRounded(playerBase, "world_auto_province_war_victory", out int provinceLiberated);
            if (provinceLiberated >= 33)
            {
                AchievementHelper.UnlockAchievement(Achievement.CountryLiberated);
            }
            return;
        }
    }
}
