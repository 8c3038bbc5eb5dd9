// Stand-in for the NGSS soft-shadow component of a directional light: keeps its settings; casts no shadow.
using UnityEngine;

namespace PI.NGSS
{
    public class NGSS_Directional : MonoBehaviour
    {
        public enum ShadowMapResolution { VeryLow, Low, Med, High, Ultra }

        public ShadowMapResolution NGSS_SHADOWS_RESOLUTION = ShadowMapResolution.High;
        public float NGSS_SHADOWS_SOFTNESS = 1f;
    }
}
