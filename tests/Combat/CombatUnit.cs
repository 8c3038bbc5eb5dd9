using System;
using System.Collections.Generic;
using System.IO;
using PhantomBrigade.Combat.Components;
using PhantomBrigade.Data;
using UnityEngine;

namespace Tests.Combat
{
    /// <summary>
    /// A unit in combat as the scenario setup leaves it in the shared contexts: the persistent unit
    /// (class, blueprint, hit table, stat cache), its combat twin linked by id, and its parts in
    /// sockets. Dispose destroys what it made and leaves the combat state.
    /// </summary>
    internal sealed class CombatUnit : IDisposable
    {
        static bool subscribed;
        bool simulationSet;
        public readonly PersistentEntity persistent;
        public readonly CombatEntity combat;
        public readonly Dictionary<string, EquipmentEntity> parts = new Dictionary<string, EquipmentEntity>();

        public static Contexts Contexts
        {
            get
            {
                var contexts = global::Contexts.sharedInstance;
                if (!subscribed)
                    contexts.SubscribeToId();
                subscribed = true;
                return contexts;
            }
        }

        /// <param name="sockets">socket, hp, barrier, hit weight from the front</param>
        public CombatUnit(string unitClass, Dictionary<string, float> unitStats, params (string socket, float hp, float barrier, int weight)[] sockets)
        {
            var contexts = Contexts;
            contexts.game.ReplaceGameControllerStateCurrent("combat");
            contexts.combat.ReplaceSimulationTime(0f);
            contexts.combat.ReplaceSimulationDeltaTime(0.1f);

            // The hit table the damage system reads, loaded from its YAML file.
            string table = "test_" + unitClass;
            string folder = Path.Combine(Application.dataPath, "Configs", "Data", "unit_hit_table");
            Directory.CreateDirectory(folder);
            string yaml = "directions:\n";
            foreach (var direction in new[] { "front", "back" })
            {
                yaml += "  " + direction + ":\n    socketScaling:\n";
                foreach (var s in sockets)
                    yaml += "      " + s.socket + ": " + s.weight + "\n";
            }
            File.WriteAllText(Path.Combine(folder, table + ".yaml"), yaml);
            DataMultiLinker<DataContainerUnitHitTable>.LoadData();
            // One weight class (stability 3), which a stat refresh after a part loss classes the unit by.
            folder = Path.Combine(Application.dataPath, "Configs", "Data", "unit_performance_class");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "test_weight.yaml"), "group: weight\nindex: 0\nthreshold: 0\nvaluesWeight:\n  stabilityBonus: 3\n");
            DataMultiLinker<DataContainerUnitPerformanceClass>.LoadData();
            // The crash action a crashing unit gets in place of its plans.
            folder = Path.Combine(Application.dataPath, "Configs", "Data", "action");
            Directory.CreateDirectory(folder);
            File.WriteAllText(Path.Combine(folder, "crash.yaml"), "dataUI: {}\ndataCore:\n  trackType: Double\n  locking: true\n  duration: 2\n");
            DataMultiLinker<DataContainerAction>.LoadData();

            var blueprint = new DataContainerUnitBlueprint { sockets = new Dictionary<string, DataBlockUnitBlueprintSocket>() };
            persistent = contexts.persistent.CreateEntity();
            persistent.isUnitTag = true;
            persistent.isFunctional = true;
            persistent.AddDataKeyUnitClass(unitClass);
            persistent.AddDataLinkUnitBlueprint(blueprint);
            persistent.AddDataLinkUnitHitTable(DataMultiLinker<DataContainerUnitHitTable>.GetEntry(table));
            persistent.AddStatCacheUnit(new Dictionary<string, float>(unitStats), new Dictionary<string, float>(unitStats));

            combat = contexts.combat.CreateEntity();
            combat.isUnitTag = true;
            combat.AddContextLinkPersistent(persistent.id.id);
            combat.AddPosition(Vector3.zero);
            combat.AddRotation(Quaternion.identity);
            combat.AddExecutionHistory(new ExecutionHistoryFlags(), new ExecutionHistoryValues());
            persistent.AddContextLinkCombat(combat.id.id);

            foreach (var s in sockets)
            {
                blueprint.sockets[s.socket] = new DataBlockUnitBlueprintSocket { socket = s.socket };
                var part = contexts.equipment.CreateEntity();
                part.isPart = true;
                part.isFunctional = true;
                part.AddPartParentUnit(persistent.id.id, s.socket);
                part.AddStatCache(new Dictionary<string, float> { ["hp"] = s.hp, ["barrier"] = s.barrier });
                part.AddIntegrityNormalized(1f);
                part.AddBarrierNormalized(1f);
                parts[s.socket] = part;
            }
        }

        /// <summary> A hit from the front as a weapon leaves it: a damage event aimed at this unit. </summary>
        public CombatEntity Hit(float damage)
        {
            var hit = PhantomBrigade.CombatUtilities.CreateDamageEvent(DamageEventGroup.ContactStandard, combat.id.id);
            hit.AddFacing(Vector3.forward); // towards where the shot came from
            hit.AddPosition(Vector3.forward);
            hit.AddInflictedDamage(damage);
            return hit;
        }

        /// <summary> Loads these simulation settings from their file; Dispose goes back to the defaults. </summary>
        public void Simulation(string yaml)
        {
            string path = Path.Combine(Application.dataPath, "Configs", "Data", "Settings", "simulation.yaml");
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, yaml);
            DataLinker<DataContainerSettingsSimulation>.LoadData();
            File.Delete(path);
            simulationSet = true;
        }

        public void Dispose()
        {
            if (simulationSet)
                DataLinker<DataContainerSettingsSimulation>.LoadData();
            foreach (var part in parts.Values)
                part.Destroy();
            combat.Destroy();
            persistent.Destroy();
            var contexts = Contexts;
            foreach (var e in contexts.combat.GetEntities())
                e.Destroy();
            foreach (var e in contexts.action.GetEntities())
                e.Destroy();
            contexts.game.RemoveGameControllerStateCurrent();
        }
    }
}
