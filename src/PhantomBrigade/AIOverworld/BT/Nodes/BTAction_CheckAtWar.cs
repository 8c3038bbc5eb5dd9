/*
 * Condition node that succeeds when "the agent's province of origin is the province at war" equals
 * the configured value, and fails otherwise.
 */
using YamlDotNet.Serialization;
using UnityEngine;
using PhantomBrigade.Overworld;

namespace PhantomBrigade.AIOverworld.BT.Nodes {
    [System.Serializable]
    public class BTAction_CheckAtWar : BTNodeWithoutState {
        [SerializeField]
        [YamlForce]
        private bool value;

        public BTAction_CheckAtWar() {
        }

        public BTAction_CheckAtWar(bool value) {
            this.value = value;
        }

        protected override BTStatus OnUpdate(OverworldEntity self) {
            // All four checks must hold for the agent to count as at war: a province is at war,
            // the agent has a persistent entity, that entity records a province of origin, and
            // that origin matches the internal name of the warring province's persistent entity.
            if (Contexts.sharedInstance.overworld.hasProvinceAtWar && OverworldUtility.TryGetPersistentEntity(self, out var other) && other.hasProvinceOfOrigin && IDUtility.GetPersistentEntity(Contexts.sharedInstance.overworld.provinceAtWar.persistentID).nameInternal.s == other.provinceOfOrigin.s) {
                if (!value) {
                    return BTStatus.Failed;
                }
                return BTStatus.Success;
            }
            // With value false the result is inverted, so the node succeeds when the agent is not
            // at war.
            if (!value) {
                return BTStatus.Success;
            }
            return BTStatus.Failed;
        }
    }
}
