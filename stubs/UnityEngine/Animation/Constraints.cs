// Stand-in for UnityEngine.Animations constraints and UnityEngine.Animations.Rigging rigs: keep their weights and settings; move nothing.
namespace UnityEngine.Animations
{
    public class AimConstraint : Behaviour
    {
        public float weight { get; set; } = 1f;
        public bool constraintActive { get; set; }
        public Vector3 rotationAtRest { get; set; }
    }
}

namespace UnityEngine.Animations.Rigging
{
    public class Rig : MonoBehaviour
    {
        public float weight { get; set; } = 1f;
    }

    public class RigBuilder : MonoBehaviour { }
}
