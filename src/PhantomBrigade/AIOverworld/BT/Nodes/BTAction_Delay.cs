/*
 * Behavior-tree action that waits by adding the overworld simulation delta time each tick,
 * returning Running until the total passes delayAmount and then Success.
 */
using UnityEngine;
using YamlDotNet.Serialization;

namespace PhantomBrigade.AIOverworld.BT.Nodes {
    [System.Serializable]
    public class BTAction_Delay : BTNodeWithoutState {
        [SerializeField]
        [YamlForce]
        float delayAmount;
        float currentDelay;

        public BTAction_Delay() {
        }

        public BTAction_Delay(float delayAmount) {
            this.delayAmount = delayAmount;
        }


        public override string DebugText => "Delay : " + delayAmount.ToString();



        protected override void OnInitialize(OverworldEntity self) {
            currentDelay = 0;
        }

        protected override BTStatus OnUpdate(OverworldEntity self) {
            float deltaTime = Contexts.sharedInstance.overworld.simulationDeltaTime.f;
            currentDelay += deltaTime;

            // The comparison is inclusive: with delayAmount 1 and a delta of 0.5, the totals 0.5
            // and 1.0 stay Running and the third tick (1.5) succeeds.
            if (currentDelay <= delayAmount) {
                return BTStatus.Running;
            } else {
                // Reset here as well as in OnInitialize, so a repeated run starts from zero.
                currentDelay = 0;
                return BTStatus.Success;
            }
        }
    }
}
