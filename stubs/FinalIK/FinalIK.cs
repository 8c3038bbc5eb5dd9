// Stand-in for RootMotion Final IK: keeps the weights, targets and offsets the game sets; solves and moves no bone.
using UnityEngine;

namespace RootMotion
{
    [System.Serializable]
    public class BipedReferences
    {
        public Transform leftThigh;
        public Transform leftCalf;
        public Transform leftFoot;
        public Transform rightThigh;
        public Transform rightFoot;
    }
}

namespace RootMotion.FinalIK
{
    [System.Serializable]
    public class IKEffector
    {
        public Transform target;
        public float positionWeight;
        public float rotationWeight;
        /// <summary>
        /// Final IK resets an effector's positionOffset to zero after each solve, so callers add to
        /// it every frame. The Update here is empty and never resets it, so offsets added each
        /// frame keep piling up.
        /// </summary>
        public Vector3 positionOffset;
        public Vector3 positionOffsetCache;
    }

    [System.Serializable]
    public class IKConstraintBend
    {
        public Transform bendGoal;
        public float weight;
    }

    [System.Serializable]
    public class FBIKChain
    {
        public IKConstraintBend bendConstraint = new IKConstraintBend();
    }

    [System.Serializable]
    public class IKMappingLimb
    {
        public float weight = 1f;
        public float maintainRotationWeight;
    }

    [System.Serializable]
    public class IKSolverFullBodyBiped
    {
        public IKEffector bodyEffector = new IKEffector();
        public IKEffector leftShoulderEffector = new IKEffector();
        public IKEffector rightShoulderEffector = new IKEffector();
        public IKEffector leftThighEffector = new IKEffector();
        public IKEffector rightThighEffector = new IKEffector();
        public IKEffector leftHandEffector = new IKEffector();
        public IKEffector rightHandEffector = new IKEffector();
        public IKEffector leftFootEffector = new IKEffector();
        public IKEffector rightFootEffector = new IKEffector();
        public FBIKChain leftArmChain = new FBIKChain();
        public IKMappingLimb leftArmMapping = new IKMappingLimb();
        public IKMappingLimb rightArmMapping = new IKMappingLimb();
        public IKMappingLimb leftLegMapping = new IKMappingLimb();
        public IKMappingLimb rightLegMapping = new IKMappingLimb();

        // No solve: the bones keep the pose the animation gave them.
        public void Update() { }
    }

    [System.Serializable]
    public class IKSolverAim
    {
        public Transform transform;
        public float IKPositionWeight = 1f;
        public float poleWeight;

        // No solve: the aimed bone keeps its pose.
        public void Update() { }
    }

    public class FullBodyBipedIK : MonoBehaviour
    {
        public BipedReferences references = new BipedReferences();
        public IKSolverFullBodyBiped solver = new IKSolverFullBodyBiped();
    }

    public class AimIK : MonoBehaviour
    {
        public IKSolverAim solver = new IKSolverAim();
    }

    public class HitReaction : MonoBehaviour
    {
        public Collider[] hitColliders = new Collider[0];

        // The reaction only bends bones, which the stand-in does not do.
        public void Hit(Collider collider, Vector3 force, Vector3 point) { }
    }
}
