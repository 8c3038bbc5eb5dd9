// Stand-in for the engine's VideoPlayer and VideoClip: keep what is set; decode and show nothing, so a clip reaches its end as soon as it is played.
namespace UnityEngine.Video
{
    public class VideoPlayer : Behaviour
    {
        public delegate void EventHandler(VideoPlayer source);

        public event EventHandler loopPointReached;

        public VideoClip clip { get; set; }
        public VideoAudioOutputMode audioOutputMode { get; set; } = VideoAudioOutputMode.Direct;
        /// <summary>Playback ends as soon as it starts, so the player is never found playing.</summary>
        public bool isPlaying => false;

        /// <summary>No frames are decoded here, so playback ends at once and the end is announced.</summary>
        public void Play()
        {
            if (clip != null) loopPointReached?.Invoke(this);
        }

        /// <summary>Nothing is playing, so there is nothing to stop.</summary>
        public void Stop() { }

        /// <summary>No audio is played, so the volume has nothing to act on.</summary>
        public void SetDirectAudioVolume(ushort trackIndex, float volume) { }

        /// <summary>No audio source is made a target here.</summary>
        public AudioSource GetTargetAudioSource(ushort trackIndex) => null;
    }

    public class VideoClip : Object
    {
        /// <summary>No video file is read, so a clip carries no audio tracks.</summary>
        public ushort audioTrackCount => 0;
    }

    public enum VideoAudioOutputMode { None, AudioSource, Direct, APIOnly }
}
