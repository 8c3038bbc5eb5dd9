/*
 * Behavior-tree action that queues msg for the agent through OverworldFSMUtil on every tick and
 * succeeds immediately.
 */
using UnityEngine;
using YamlDotNet.Serialization;

namespace PhantomBrigade.AIOverworld.BT.Nodes {
    [System.Serializable]
    public class BTAction_MessageFSM : BTNodeWithoutState {
        [SerializeField]
        [YamlForce]
        private string msg;

        public BTAction_MessageFSM() {
        }

        public BTAction_MessageFSM(string msg) {
            this.msg = msg;
        }
        public override string DebugText => "MessageFSM : " + msg;
        protected override BTStatus OnUpdate(OverworldEntity self) {

            OverworldFSMUtil.QueueMessage(self, msg, true);
            return BTStatus.Success;
        }
    }
}
