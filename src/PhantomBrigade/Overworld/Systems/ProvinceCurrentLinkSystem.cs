/*
 * Reacts when the player base's current province changes. It refreshes the root view, the weather
 * manager's at-war flag, and the scene helper's province mask, faction and ping. ProvinceCurrent
 * changes on other overworld entities are collected but ignored.
 */
using System.Collections.Generic;
using Entitas;
using UnityEngine;

namespace PhantomBrigade.Overworld.Systems
{
    public class ProvinceCurrentLinkSystem : ReactiveSystem<OverworldEntity>
    {
        public ProvinceCurrentLinkSystem(Contexts contexts) : base(contexts.overworld) { }

        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
        {
            return context.CreateCollector(OverworldMatcher.ProvinceCurrent.Added());
        }

        protected override bool Filter(OverworldEntity entity)
        {
            return true;
        }

        protected override void Execute(List<OverworldEntity> entities)
        {
            // Read once per run. The player base overworld entity must exist, because this access
            // has no null check.
            int playerID = IDUtility.playerBaseOverworld.id.id;

            foreach (var e in entities)
            {
                if (e.id.id == playerID)
                {
                    // provinceCurrent holds a persistent ID. It is resolved to the persistent
                    // province, then to its linked overworld entity to reach the blueprint.
                    var persistent = IDUtility.GetPersistentEntity(e.provinceCurrent.persistentID);
                    var overworld = persistent.GetLinkedOverworldEntity();
                    var blueprint = overworld.dataLinkOverworldProvince.data;
                    string keyProvince = blueprint.key;

                    CIViewOverworldRoot.ins.OnProvinceCurrentChange(keyProvince, persistent, overworld, blueprint);

                    var contextOverworld = Contexts.sharedInstance.overworld;
                    // True only when the context has a province at war and that province is this
                    // one.
                    bool provinceAtWarIsCurrent = contextOverworld.hasProvinceAtWar && contextOverworld.provinceAtWar.persistentID == persistent.id.id;
                    WeatherManager.instance.OnProvinceCurrentChange(provinceAtWarIsCurrent);

                    // The mask color is sampled at the blueprint position. If no color is found,
                    // the scene helper is left entirely unchanged, including opacity and faction.
                    if (DataHelperProvince.GetProvinceColorAtPositionExpensive(blueprint.position, out var color))
                    {
                        // A province with no faction is shown as "Phantoms".
                        string faction = persistent.hasFaction ? persistent.faction.s : "Phantoms";
                        OverworldSceneHelper.ins.provinceOpacityCurrent = 1f;
                        OverworldSceneHelper.ins.SetProvinceCurrentFaction(faction);
                        OverworldSceneHelper.ins.SetProvinceMaskCurrent(color);
                        OverworldSceneHelper.ins.PingProvinceCurrent(false);
                    }
                }
            }
        }
    }
}
