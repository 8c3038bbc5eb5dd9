// Stand-in for RootMotion PuppetMaster: keeps the puppet's mode, state and settings; simulates no ragdoll.
using UnityEngine;

namespace RootMotion.Dynamics
{
    public class PuppetMaster : MonoBehaviour
    {
        public enum Mode { Active, Kinematic }

        public enum State { Alive, Dead }

        [System.Serializable]
        public struct StateSettings
        {
            public bool enableAngularLimitsOnKill;
            public bool enableInternalCollisionsOnKill;
        }

        public Mode mode;
        public State state;
        public StateSettings stateSettings;
        public float blendTime = 0.1f;

        // No muscles are simulated, so there is nothing to switch off below the joint.
        public void DisableMuscleRecursive(ConfigurableJoint joint) { }
    }

    public class BehaviourPuppet : MonoBehaviour
    {
        public enum State { Puppet }

        public enum GetUpState { Standing, GettingUp, Unresponsive }

        public enum CrashState { onCrashStart, onCrashEnd }

        public State state;
        public GetUpState getUpState;
        public CrashState crashState;

        // Back to the puppet state, as when the behaviour is switched on again.
        public void OnReactivate()
        {
            state = State.Puppet;
        }

        public void SetState(State newState)
        {
            state = newState;
        }
    }
}
