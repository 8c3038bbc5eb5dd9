/*
 * Defines the string ids of the achievements and the gateway that passes unlocks and stat updates
 * to Steam through SteamHelper. Achievement holds the ids as constants along with a list of them.
 * AchievementHelper checks the debug enable flag before any platform call. It can also record ids
 * on the combat context instead of unlocking them right away.
 */
using System.Collections.Generic;
using UnityEngine;

using PhantomBrigade.Data;

public static class Achievement
{
    public const string NewGame = "new_game";
    public const string CapitalLiberated = "capital_liberated";
    public const string MeleeCombo = "melee_combo";
    public const string BeamCombo = "beam_combo";
    public const string CountryLiberated = "country_liberated";
    public const string RailgunCombo = "railgun_combo";
    public const string MissileMassacre = "missile_massacre";
    public const string BaseFinished = "base_finished";
    public const string ModInstalled = "mod_installed";
    public const string ComboEnvironmental = "combo_environmental";
    public const string PetsAll = "pets_all";
    public const string Knockout = "knockout";
    public const string NoOverheat = "no_overheat";
    public const string HomeguardWin = "homeguard_win";
    public const string NoPilotLoss = "no_pilot_loss";
    public const string RushCapital = "rush_capital";
    public const string ScrambleMissile = "scramble_missile";
    public const string AllEject = "all_eject";
    public const string HomegroundPatrol = "homeground_patrol";
    public const string SoloLiberation = "solo_liberation";
    public const string Color = "color";
    public const string AgressiveTeam = "agressive_team";
    public const string Storm = "storm";
    public const string FullHelp = "full_help";
    public const string Hopeful = "hopeful";
    public const string Replay = "replay";
    public const string LightStagger = "light_stagger";
    public const string FirstResupply = "first_resupply";
    public const string NoGel = "no_gel";
    public const string FirstProvinceLiberated = "first_province_liberated";
    public const string FirstWarLost = "first_war_lost";
    public const string FirstPilotLoss = "first_pilot_loss";
    public const string FirstMonth = "first_month";
    public const string HalfYear = "half_year";
    public const string Year = "year";
    public const string HostileFriendlyFire = "hostile_friendlyfire";
    public const string Hodgepodge = "hodgepodge";
    public const string SurvivalStreak = "survival_streak";
    public const string AllBlueprint = "all_blueprints";
    public const string RicochetDamage = "ricochet_damage";
    public const string MultiTakedown = "multi_takedown";
    public const string FirstBlackMarket = "first_black_market";
    public const string FirstCivilianMarket = "first_civilian_market";
    public const string DoggoLover = "doggo_lover";
    public const string CatLover = "cat_lover";
    public const string LowCrime = "low_crime";

    /// <summary>
    /// Holds all 46 ids once each, in declaration order. The list is static and mutable, so any
    /// change to it is seen by every caller of GetList and GetAchievement.
    /// </summary>
    public static List<string> achievements = new List<string>()
    {
        NewGame, CapitalLiberated, MeleeCombo, BeamCombo, CountryLiberated, RailgunCombo, MissileMassacre,
        BaseFinished, ModInstalled, ComboEnvironmental,
        PetsAll, Knockout, NoOverheat, HomeguardWin, NoPilotLoss, RushCapital, ScrambleMissile, AllEject, HomegroundPatrol,
        SoloLiberation, Color, AgressiveTeam, Storm, FullHelp, Hopeful, Replay, LightStagger, FirstResupply, NoGel,
        FirstProvinceLiberated, FirstWarLost, FirstPilotLoss, FirstMonth, HalfYear, Year, HostileFriendlyFire, Hodgepodge,
        SurvivalStreak,
        AllBlueprint, RicochetDamage, MultiTakedown, FirstBlackMarket, FirstCivilianMarket, DoggoLover, CatLover, LowCrime
    };

    /// <summary>
    /// Returns the shared list instance itself, not a copy.
    /// </summary>
    public static List<string> GetList()
    {
        return achievements;
    }

}

public static class AchievementHelper
{

    /// <summary>
    /// Does nothing when achievements are disabled in the debug data or the game is in demo mode.
    /// Exceptions from SteamHelper are logged and not rethrown, so a failed unlock never interrupts
    /// the gameplay code that ran the check.
    /// </summary>
    public static void UnlockAchievement(string achievement)
    {
        if (!DataShortcuts.debug.enableAchievement)
            return;

        if (SettingUtility.demoMode)
            return;

        try
        {
            SteamHelper.UnlockAchievement(achievement);
        }
        catch (System.Exception e)
        {
            Debug.LogException(e);
        }
    }

    /// <summary>
    /// Unlike UnlockAchievement, this has no demo-mode check and catches no exceptions, so a
    /// SteamHelper failure reaches the caller.
    /// </summary>
    public static void UpdateStats(string statName, int amount)
    {
        if (!DataShortcuts.debug.enableAchievement)
            return;

        SteamHelper.UpdateStats(statName, amount);
    }

    /// <summary>
    /// Records the id on the combat context instead of unlocking it. The first call creates the
    /// component with a one-element list. Later calls add to that list only if the id is not
    /// already present, so each id appears at most once.
    /// </summary>
    public static void UnlockAchievementEntity(CombatContext combat, string achievementName)
    {
        if (!DataShortcuts.debug.enableAchievement)
            return;

        if (combat.hasUnlockAchievementCombat)
        {
            if (!combat.unlockAchievementCombat.unlockAchievements.Contains(achievementName))
            {
                combat.unlockAchievementCombat.unlockAchievements.Add(achievementName);
            }
        }
        else
        {
            List<string> newList = new List<string>();
            newList.Add(achievementName);
            combat.ReplaceUnlockAchievementCombat(newList);
        }
    }

    public static List<string> GetAchievement()
    {
        return Achievement.GetList();
    }
}
