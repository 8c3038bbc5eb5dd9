// Stand-in for Kino's analog glitch image effect: keeps its strengths; distorts nothing.
using UnityEngine;

namespace Kino
{
    public class AnalogGlitch : MonoBehaviour
    {
        public float scanLineJitter;
        public float horizontalShake;
        public float colorDrift;
    }
}
