using UnityEngine;

namespace Ara {
	[RequireComponent(typeof(AraTrail))]
	public class ColorFromSpeed : MonoBehaviour {
		AraTrail trail;
		[Tooltip("Maps trail speed to color. Control how much speed is transferred to the trail by setting inertia > 0. The trail will be colorized even if physics are disabled. ")]
		public Gradient colorFromSpeed = new Gradient();
		[Tooltip("Max speed used to map speed to color.")]
		public float maxSpeed = 5;
		[Tooltip("Min speed used to map speed to color.")]
		public float minSpeed;

		//Bind updating trail colors to onUpdatePoints.
		//We don't want the trail colors to update if the trail doesn't, for example if it's been deactivated.
		private void OnEnable() {
			trail = GetComponent<AraTrail>();
			trail.onUpdatePoints += SetColorFromSpeed;
		}

		private void OnDisable() {
			trail.onUpdatePoints -= SetColorFromSpeed;
		}

		//Update the color of trail points based speed.
		private void SetColorFromSpeed() {
			// The floor keeps the divisor positive even when maxSpeed is at or below minSpeed.
			// With min 1 and max 5, a speed of 3 maps to (3 - 1) / 4 = 0.5 on the gradient.
			float scale = Mathf.Max(1e-5f, maxSpeed - minSpeed);
			for (int i = 0; i < trail.points.Count; i++) {
				AraTrail.Point p = trail.points[i];
				p.color = colorFromSpeed.Evaluate((p.velocity.magnitude - minSpeed) / scale);
				trail.points[i] = p;
			}
		}
	}
}
