// Stand-in for Cinemachine's target group, smooth path and impulse source: keeps their data, shakes nothing.
using UnityEngine;

namespace Cinemachine
{
    public class CinemachineTargetGroup : MonoBehaviour
    {
        public struct Target
        {
            public Transform target;
            public float weight;
        }

        public Target[] m_Targets = new Target[0];
    }

    public class CinemachineSmoothPath : MonoBehaviour
    {
        public struct Waypoint
        {
            public Vector3 position;
        }

        public Waypoint[] m_Waypoints = new Waypoint[0];
    }

    public class CinemachineImpulseSource : MonoBehaviour
    {
        public void GenerateImpulse() { }
    }
}
