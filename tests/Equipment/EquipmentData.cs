using System.IO;
using PhantomBrigade;
using PhantomBrigade.Data;
using UnityEngine;

namespace Tests.Equipment
{
    /// <summary>
    /// These tests reload shared libraries and reset the shared contexts, so they run on their
    /// own, after the parallel collections.
    /// </summary>
    [Xunit.CollectionDefinition("Equipment", DisableParallelization = true)]
    public class EquipmentCollection
    {
    }

    /// <summary>Config files written into the test run's data folder, and fresh shared contexts.</summary>
    internal static class EquipmentData
    {
        private static Contexts subscribed;

        /// <summary>
        /// The shared contexts emptied, with ids given on creation as the game's start does, and
        /// the cached player base dropped.
        /// </summary>
        public static Contexts FreshContexts()
        {
            var contexts = Contexts.sharedInstance;
            if (subscribed != contexts)
            {
                contexts.SubscribeToId();
                subscribed = contexts;
            }
            contexts.Reset();
            IDUtility.ResetCache();
            return contexts;
        }

        /// <summary>A player base as a loaded save holds it: persistent and overworld sides linked.</summary>
        public static PersistentEntity PlayerBase(Contexts contexts)
        {
            contexts.persistent.ReplaceDataKeySave("eq_save");
            contexts.overworld.ReplaceSimulationTime(0f);
            var basePersistent = contexts.persistent.CreateEntity();
            var baseOverworld = contexts.overworld.CreateEntity();
            basePersistent.AddNameInternal("eq_base");
            basePersistent.isPlayerBase = true;
            basePersistent.isEquipmentInventory = true;
            basePersistent.ReplaceContextLinkOverworld(baseOverworld.id.id);
            baseOverworld.ReplaceContextLinkPersistent(basePersistent.id.id);
            return basePersistent;
        }

        /// <summary>
        /// A mech blueprint (speed 10, from 0 to 20) with a torso socket (a basic preset of
        /// ratings 1 to 3, and an armored one) and an arm socket, a frame hardpoint, a mass stat
        /// and a light (10, tagged eq_light) and a heavy (25, tagged eq_heavy) frame subsystem.
        /// </summary>
        public static void MechLibrary()
        {
            Write("part_socket", "eq_torso", "body: true\n");
            Write("part_socket", "eq_arm", "body: false\n");
            Write("subsystem_hardpoint", "eq_frame", "exposed: false\n");
            Write("unit_stat", "eq_mass", "derived: false\n");
            Write("subsystem", "eq_frame_light", "hardpoints: [eq_frame]\ntags: [eq_light]\nstats:\n  eq_mass: {value: 10}\n");
            Write("subsystem", "eq_frame_heavy", "hardpoints: [eq_frame]\ntags: [eq_heavy]\nstats:\n  eq_mass: {value: 25}\n");
            Write("part_preset", "eq_torso_basic", "sockets: [eq_torso]\nratingRange: {min: 1, max: 3}\n");
            Write("part_preset", "eq_torso_armored", "sockets: [eq_torso]\ntags: [eq_armored]\n");
            Write("part_preset", "eq_arm_basic", "sockets: [eq_arm]\n");
            Write("unit_blueprint", "eq_mech", "movementSpeedBase: 10\nmovementSpeedMin: 0\nmovementSpeedMax: 20\n" +
                "sockets:\n  eq_torso: {presetDefault: eq_torso_basic}\n  eq_arm: {presetDefault: eq_arm_basic}\n");
            DataMultiLinker<DataContainerPartSocket>.LoadData();
            DataMultiLinker<DataContainerSubsystemHardpoint>.LoadData();
            DataMultiLinker<DataContainerUnitStat>.LoadData();
            DataMultiLinker<DataContainerSubsystem>.LoadData();
            DataMultiLinker<DataContainerPartPreset>.LoadData();
            DataMultiLinker<DataContainerUnitBlueprint>.LoadData();
        }

        /// <summary>
        /// The simulation settings these tests rest on: parts gain 10% a level up to 10,
        /// dismantled parts yield 20 supplies when heavy, else 5, and each point of power lifts 2
        /// mass, each spare mass adding 0.1 speed; salvage takes 10 for an intact part (4 damaged),
        /// 2 for dismantling it; pilots heal 2 health a second.
        /// </summary>
        public static void Simulation()
        {
            Write("Settings", "simulation", "partLevelUsed: true\npartLevelIncrease: 0.1\npartLevelLimit: 10\ndismantlingRewardsUsed: true\n" +
                "dismantlingRewardsParts:\n- {tags: {eq_heavy: true}, resources: {eq_supplies: 20}}\n- {tags: {eq_heavy: false}, resources: {eq_supplies: 5}}\n" +
                "powerToMassRatio: 2\nmassToSpeedRatio: 0.1\ncostTakePartIntact: 10\ncostTakePartDamaged: 4\ncostDismantlePartIntact: 2\nhealthRecoveryRate: 2\n");
            DataLinker<DataContainerSettingsSimulation>.LoadData();
        }

        /// <summary>A mech of the library with the given frames in its torso and arm.</summary>
        public static PersistentEntity Mech(string name, string torsoFrame, string armFrame)
        {
            var unit = UnitUtilities.CreatePersistentUnit(name, "eq_mech", null, "Player", true, 1);
            EquipmentUtility.AttachSubsystemToPart(UnitUtilities.CreateSubsystemEntity(torsoFrame), unit.GetPartInUnit("eq_torso"), "eq_frame");
            EquipmentUtility.AttachSubsystemToPart(UnitUtilities.CreateSubsystemEntity(armFrame), unit.GetPartInUnit("eq_arm"), "eq_frame");
            return unit;
        }

        public static void Write(string folder, string name, string yaml)
        {
            string path = Path.Combine(Application.dataPath, "Configs", "Data", folder);
            Directory.CreateDirectory(path);
            File.WriteAllText(Path.Combine(path, name + ".yaml"), yaml);
        }
    }
}
