/*
 * Component holding one public velocity multiplier, defaulting to 1.0.
 */
using UnityEngine;

	public class VelocityOffsetData : MonoBehaviour
	{
		public float velocityMultiplier = 1.0f;
	}
