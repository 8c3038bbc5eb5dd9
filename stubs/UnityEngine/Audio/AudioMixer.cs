// Stand-in for UnityEngine.Audio: the audio mixer asset, which mixes nothing here.
namespace UnityEngine.Audio
{
    public class AudioMixer : Object { }
}
