// Stand-in for the glitch image effect script: keeps its intensity; distorts nothing.
using UnityEngine;

public class GlitchEffect : MonoBehaviour
{
    public float intensity;
}
