// Stand-in for SC Post Effects' fog settings: keeps the densities and height; draws no fog.
using UnityEngine.Rendering.PostProcessing;

namespace SCPE
{
    public sealed class Fog : PostProcessEffectSettings
    {
        public FloatParameter globalDensity = new FloatParameter();
        public FloatParameter distanceDensity = new FloatParameter();
        public FloatParameter heightDensity = new FloatParameter();
        public FloatParameter height = new FloatParameter();
    }
}
