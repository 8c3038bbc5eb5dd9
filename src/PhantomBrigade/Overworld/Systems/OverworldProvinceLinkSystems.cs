/*
 * Bundles four province link systems into one feature, added in order: level, faction, access,
 * then current province.
 */
using Entitas;
using UnityEngine;

namespace PhantomBrigade.Overworld.Systems
{
    public class OverworldProvinceLinkSystems : Feature
    {
        public OverworldProvinceLinkSystems(Contexts contexts)
        {
            Add(new ProvinceLevelLinkSystem(contexts));
            Add(new ProvinceFactionLinkSystem(contexts));
            Add(new ProvinceAccessLinkSystem(contexts));
            Add(new ProvinceCurrentLinkSystem(contexts));
        }
    }
}
