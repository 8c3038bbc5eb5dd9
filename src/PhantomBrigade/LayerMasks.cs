using UnityEngine;

namespace PhantomBrigade
{
    /// <summary>
    /// Physics layer indexes and query masks, looked up by layer name from the project's layer
    /// table on each read, so they follow the names the host registers. A layer that is not
    /// registered has index -1 and adds nothing to a mask.
    /// </summary>
    public static class LayerMasks
    {
        public const string environmentLayerName = "Environment";
        public const string debrisLayerName = "Debris";
        public const string propLayerName = "Props";
        public const string unitLayerName = "Units";
        public const string groundLayerName = "Ground";
        public const string impactTriggersLayerName = "ImpactTriggers";
        public const string overlapTriggersLayerName = "OverlapTrigger";
        public const string simulationProxyLayerName = "SimulationProxy";
        public const string unitSelectionLayerName = "UnitSelection";
        public const string unitPathEndLayerName = "UnitPathEnd";
        public const string puppetRagdollLayerName = "PuppetRagdoll";

        public static int environmentLayerID => LayerMask.NameToLayer(environmentLayerName);
        public static int propLayerID => LayerMask.NameToLayer(propLayerName);
        public static int unitLayerID => LayerMask.NameToLayer(unitLayerName);
        public static int groundLayerID => LayerMask.NameToLayer(groundLayerName);
        public static int impactTriggersLayerID => LayerMask.NameToLayer(impactTriggersLayerName);
        public static int overlapTriggersID => LayerMask.NameToLayer(overlapTriggersLayerName);
        public static int puppetRagdollLayerID => LayerMask.NameToLayer(puppetRagdollLayerName);

        public static int environmentMask => LayerMask.GetMask(environmentLayerName);
        public static int environmentAndDebrisMask => LayerMask.GetMask(environmentLayerName, debrisLayerName);
        public static int propMask => LayerMask.GetMask(propLayerName);
        public static int impactTriggersMask => LayerMask.GetMask(impactTriggersLayerName);
        public static int simulationProxyMask => LayerMask.GetMask(simulationProxyLayerName);
        public static int simulationProxyAndEnvironmentMask => LayerMask.GetMask(simulationProxyLayerName, environmentLayerName);
        public static int unitSelectionMask => LayerMask.GetMask(unitSelectionLayerName);
        public static int unitPathEndMask => LayerMask.GetMask(unitPathEndLayerName);

        /// <summary>
        /// What a projectile can hit: the environment, props and the units' impact triggers.
        /// </summary>
        public static int projectileMask => LayerMask.GetMask(environmentLayerName, propLayerName, impactTriggersLayerName);

        /// <summary>
        /// What a beam can hit: the environment, props and the units' impact triggers.
        /// </summary>
        public static int beamMask => LayerMask.GetMask(environmentLayerName, propLayerName, impactTriggersLayerName);
    }
}
