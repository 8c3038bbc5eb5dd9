using UnityEngine;

namespace Ara {
	[RequireComponent(typeof(AraTrail))]
	public class TireTrack : MonoBehaviour {
		AraTrail trail;
		public float offset = 0.05f;
		//Max distance that the tire tread will be projected to the ground.
		public float maxDist = 0.1f;

		private void OnEnable() {
			trail = GetComponent<AraTrail>();

			//AraTrail can invoke an event onUpdatePoints to help implement a trail effect.
			//Here that event is used to project the trail points to the ground.
			trail.onUpdatePoints += ProjectToGround;
		}

		private void OnDisable() {
			trail.onUpdatePoints -= ProjectToGround;
		}

		private void ProjectToGround() {
			//Make a raycast from the car body and project it to the ground.
			if (Physics.Raycast(new Ray(transform.position, -Vector3.up), out RaycastHit hit, maxDist)) {
				//If there is a collision, set the newest point to the collision point.
				if (trail.emit && trail.points.Count > 0) {
					var p = trail.points[trail.points.Count - 1];
					// Discontinuous points keep their own position and normal.
					if (!p.discontinuous) {
						p.normal = hit.normal;
						// The offset lifts the point along the surface normal, so with the default
						// 0.05 it sits 0.05 units above the hit.
						p.position = hit.point + (hit.normal) * offset;
						trail.points[trail.points.Count - 1] = p;
					}
				}
				// Emission restarts only once ground is hit again. The newest point is snapped on
				// later updates, not in this one.
				trail.emit = true;
			}
			//If there is no collision, stop emitting and delete the latest trail point.
			else {
				// The newest point is removed only on the switch from emitting to not emitting, so
				// lift-off drops one point.
				if (trail.emit) {
					trail.emit = false;
					if (trail.points.Count > 0)
						trail.points.RemoveAt(trail.points.Count - 1);
				}
			}
		}
	}
}
