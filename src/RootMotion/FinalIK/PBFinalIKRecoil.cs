using System;
using UnityEngine;

namespace RootMotion.FinalIK
{
	/// <summary>
	/// Weapon recoil for a unit's arms. The animation system fills in the shot settings and the
	/// offsets, then fires; each shot adds to the current recoil, up to each offset's limit, and
	/// the recoil settles back over the blend time. The IK reads the resulting offsets.
	/// </summary>
	public class PBFinalIKRecoil : MonoBehaviour
	{
		public enum Handedness
		{
			Left,
			Right
		}

		/// <summary>
		/// One offset recoil pushes its effector by: the full offset per unit of magnitude, how
		/// much of the previous recoil a new shot keeps, and the most the kept part may add up to.
		/// </summary>
		[Serializable]
		public class RecoilOffset
		{
			public Vector3 offset;

			[Range(0f, 1f)]
			public float additivity = 1f;

			public float maxAdditiveOffsetMag = 0.2f;

			[NonSerialized] public Vector3 offsetCurrent;
		}

		public Handedness handedness = Handedness.Right;
		public bool twoHanded;
		public bool hasShield;

		public RecoilOffset[] offsets = new RecoilOffset[] { new RecoilOffset() };

		public float blendTime = 0.1f;
		public float shotDuration = 0.1f;
		public float shotRotRecoveryDuration = 0.2f;
		public float magnitudeRandom = 0.1f;
		public Vector3 rotationRandom;
		public Vector3 handRotationOffset;
		public float braceRotMultiplier = 1f;
		public float recoilWeight = 1f;

		[NonSerialized] public float simulationTime;
		[NonSerialized] public float deltaTime;

		[NonSerialized] public float magnitudeCurrent;
		[NonSerialized] public bool braced;
		[NonSerialized] public Vector3 rotationCurrent;
		private float fireTime = -1f;

		/// <summary>
		/// Adds one shot of the given magnitude (randomised by magnitudeRandom). A braced shot
		/// turns the hand by braceRotMultiplier. Without fire, only the bracing is updated.
		/// </summary>
		public void Fire(float magnitude, bool fire, bool brace)
		{
			braced = brace;
			if (!fire)
				return;

			float magnitudeShot = magnitude * (1f + UnityEngine.Random.Range(-magnitudeRandom, magnitudeRandom)) * recoilWeight;
			magnitudeCurrent = magnitudeShot;
			fireTime = simulationTime;

			var randomRotation = new Vector3(
				UnityEngine.Random.Range(-rotationRandom.x, rotationRandom.x),
				UnityEngine.Random.Range(-rotationRandom.y, rotationRandom.y),
				UnityEngine.Random.Range(-rotationRandom.z, rotationRandom.z));
			rotationCurrent = (handRotationOffset + randomRotation) * magnitudeShot * (brace ? braceRotMultiplier : 1f);

			foreach (var recoilOffset in offsets)
			{
				if (recoilOffset == null)
					continue;
				Vector3 kept = Vector3.ClampMagnitude(recoilOffset.offsetCurrent * recoilOffset.additivity, recoilOffset.maxAdditiveOffsetMag);
				recoilOffset.offsetCurrent = kept + recoilOffset.offset * magnitudeShot;
			}
		}

		/// <summary>
		/// Once the shot is over the recoil settles: the offsets over blendTime, the hand rotation
		/// over the rotation recovery time.
		/// </summary>
		private void LateUpdate()
		{
			if (fireTime < 0f || simulationTime - fireTime < shotDuration)
				return;

			float dt = deltaTime > 0f ? deltaTime : Time.deltaTime;
			float offsetBlend = blendTime > 0f ? Mathf.Clamp01(dt / blendTime) : 1f;
			float rotationBlend = shotRotRecoveryDuration > 0f ? Mathf.Clamp01(dt / shotRotRecoveryDuration) : 1f;
			foreach (var recoilOffset in offsets)
			{
				if (recoilOffset != null)
					recoilOffset.offsetCurrent = Vector3.Lerp(recoilOffset.offsetCurrent, Vector3.zero, offsetBlend);
			}

			rotationCurrent = Vector3.Lerp(rotationCurrent, Vector3.zero, rotationBlend);
			magnitudeCurrent = Mathf.Lerp(magnitudeCurrent, 0f, offsetBlend);
		}
	}
}
