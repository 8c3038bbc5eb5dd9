// Stand-in for the engine's AudioSource: keeps what is set; plays no sound.
namespace UnityEngine
{
    public class AudioSource : Behaviour
    {
        public float volume { get; set; } = 1f;
    }
}
