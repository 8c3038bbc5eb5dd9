/*
 * Static helpers over the shared overworld context that set, read and check the active movement
 * mode. Mode definitions come from the movement mode data entries looked up by key.
 */
using Entitas;

using PhantomBrigade;
using PhantomBrigade.Game.Systems;
using PhantomBrigade.Data;
using PhantomBrigade.Overworld;
using PhantomBrigade.Overworld.Systems;

public static class OverworldMovementModeUtil
{
    public static void SwitchMovementMode(string modeName)
    {
        Contexts.sharedInstance.overworld.ReplaceActiveMovementMode(modeName);
    }

    public static string GetCurrentMovementMode()
    {
        var overworld = Contexts.sharedInstance.overworld;
        if (!overworld.hasActiveMovementMode)
            return null;

        return overworld.activeMovementMode.key;
    }

    /// <summary>
    /// Returns false when the player entities or the mode data are missing. If either energy stat
    /// is negative, the battery must be above zero and the player not deployed. For example, a
    /// moving cost of -2 with an empty battery gives false.
    /// </summary>
    public static bool IsMovementModeAvailable(string modeKey)
    {
        var player = IDUtility.playerBaseOverworld;
        if (player == null)
            return false;

        var persistent = IDUtility.playerBasePersistent;
        if (persistent == null)
            return false;

        var modeData = DataMultiLinker<DataContainerMovementMode>.GetEntry(modeKey, false);
        if (modeData == null)
            return false;

        float currentEnergy = EquipmentUtility.GetResourceInInventory(persistent, "battery");
        float costStatic = BasePartUtility.GetBaseStat(modeData.statEnergyChangeStationary);
        float costDynamic = BasePartUtility.GetBaseStat(modeData.statEnergyChangeMoving);
        bool costStaticPositive = costStatic < 0f;

        if (costDynamic < 0  || costStaticPositive)
        {
            if (currentEnergy <= 0 || player.isDeployed)
                return false;
        }

        string currentMode = GetCurrentMovementMode();
        // Also false when no mode is active yet or when modeKey is already the active mode.
        return string.IsNullOrEmpty(currentMode) == false && currentMode != modeKey;
    }
}
