// Stand-in for the NGSS screen-space frustum shadows effect: keeps which light it follows; casts no shadow.
using UnityEngine;

namespace PI.NGSS
{
    public class NGSS_FrustumShadows : MonoBehaviour
    {
        public Light mainShadowsLight;
    }
}
