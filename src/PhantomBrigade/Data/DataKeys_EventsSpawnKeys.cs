/*
 * Names where an overworld event's spawned entities come from and where they appear. Holds the
 * string keys an event uses to pass spawn settings, sorted into classes by value type: flag, int,
 * float, string and spawn data. Also lists overworld action keys. Any lookup compares the string
 * values, not the field names.
 */
using UnityEngine;
using PhantomBrigade.Overworld;
using PhantomBrigade.Overworld.Components;
using PhantomBrigade.Overworld.Systems;
using PhantomBrigade.Data;

namespace PhantomBrigade.Data
{
    public enum OverworldEntitySource
    {
        EventSelf,
        EventTarget,
    }

    public static class SpawnGroupKeys
    {
        public const string Player = "player";
    }

    public enum OverworldEventSpawnLocationProvider
    {
        SourceProvince,
        TargetProvince,
        SpecificProvince,
    }

  public static class OverworldEventFlagKeys
  {
    public const string Spawn_Hostile = "Spawn/Hostile";
  }

  public static class OverworldEventIntKeys
  {
    public const string Spawn_LevelDelta = "Spawn/LevelDelta";
  }

  public static class OverworldEventFloatKeys
  {
    public const string Spawn_Lifetime = "Spawn/Lifetime";
  }

  public static class OverworldEventStringKeys
  {
    public const string Spawn_Faction = "Spawn/Faction";
  }

  public static class OverworldEventSpawnDataKeys
  {
    public const string Spawn_Primary = "Spawn/Primary";
  }

  public static class OverworldActions
  {
    /// <summary>
    /// Action keys are lowercase with underscores, while the event keys above are slash-separated
    /// paths such as Spawn/Hostile.
    /// </summary>
    public const string Salvage = "salvage";
    public const string PilotRescue = "pilot_rescue";
    public const string UnitRepair = "unit_repair";
    public const string BuildUnitFrame = "build_unit_frame";
    public const string BuildUnitStarter = "build_unit_starter";
    public const string BuildPartPackStarter = "build_part_pack_starter";
  }
}
