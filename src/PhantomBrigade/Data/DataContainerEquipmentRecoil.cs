using UnityEngine;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// How a weapon kicks the arm of the unit firing it; the z of the rotations and the y of the
    /// offset are mirrored for the left hand.
    /// </summary>
    public class DataContainerEquipmentRecoil : DataContainer
    {
        public Vector3 rotationRandom = Vector3.zero;
        public Vector3 handRotationOffset = Vector3.zero;
        public Vector3 recoilOffset = Vector3.zero;

        public float blendTime;
        public float shotDuration;
        public float additivity;
        public float additiveOffsetGoal;
        public float recoilMag;

        /// <summary>
        /// Beam weapons recoil over the whole firing, with the per-action offset.
        /// </summary>
        public bool isBeamWeapon;
        public RecoilOffsetDataBlock perActionRecoilOffset;
        public RecoilOffsetDataBlock perShotRecoilOffset;
    }
}
