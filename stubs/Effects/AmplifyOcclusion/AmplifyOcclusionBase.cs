// Stand-in for Amplify Occlusion: keeps the quality settings; computes no ambient occlusion.
using UnityEngine;

namespace AmplifyOcclusion
{
    public enum SampleCountLevel { Low, Medium, High, VeryHigh }
}

public class AmplifyOcclusionBase : MonoBehaviour
{
    public bool Downsample;
    public AmplifyOcclusion.SampleCountLevel SampleCount = AmplifyOcclusion.SampleCountLevel.Medium;
}

public class AmplifyOcclusionEffect : AmplifyOcclusionBase { }
