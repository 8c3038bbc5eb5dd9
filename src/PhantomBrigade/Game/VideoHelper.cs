using PhantomBrigade;
using PhantomBrigade.Data;
using PhantomBrigade.Game;
using PhantomBrigade.Overworld;
using UnityEngine;
using UnityEngine.Video;

namespace PhantomBrigade.Game
{
    /// <summary>
    /// This is a singleton reached through static methods. Every static member dereferences the
    /// instance without a null check, except UpdateVolume, so this component's Awake must have run
    /// before any of them are called.
    /// </summary>
    public class VideoHelper : MonoBehaviour
    {
        private static VideoHelper instance;

        public bool testOnStart = true;

        public bool allowSkip = true;

        public Camera gameCamera;

        public VideoPlayer videoPlayer;

        public VideoClip splashClip;

        public GameObject occluder;

        private System.Action callbackOnEnd;

        float lastSoundVolume = 1f;
        float lastVoiceVolume = 1f;
        float lastMainVolume = 1f;
        float volumeLast;

        private void Awake()
        {
            if (videoPlayer != null)
            {
                // The handler is subscribed once, here. It fires both at the natural end of a clip
                // and when the player skips through Update.
                videoPlayer.loopPointReached += VideoPlayerOnloopPointReached;
            }
            instance = this;
            // With testOnStart left at its default of true, the splash clip starts on Awake with
            // no end callback.
            if (testOnStart) TestPlayback();
        }

        private void Update()
        {
            // A skip must fire the same end handling as a natural finish. Otherwise the callback
            // would never run and the player would stay enabled. Blocking the input frame keeps
            // the same Space press from reaching gameplay input.
            if (allowSkip && UnityEngine.Input.GetKeyDown(KeyCode.Space) && instance.videoPlayer.isPlaying)
            {
                videoPlayer.Stop();
                VideoPlayerOnloopPointReached(videoPlayer);
                InputHelper.BlockFrame();
            }
        }

        private void TestPlayback()
        {
            PlayVideo(splashClip);
        }

        public static void SetOccluder(bool active)
        {
            instance.occluder.SetActive(active);
        }

        public static void PlaySplashScreen(System.Action callback = null)
        {
            PlayVideo(instance.splashClip, callback);
        }

        public static void PlayVideo(VideoClip clip, System.Action callback = null)
        {
            // A request made while something is already playing is ignored, along with its
            // callback. The callback for the current clip is kept.
            if (instance.videoPlayer.isPlaying) return;

            instance.videoPlayer.enabled = true;

            instance.callbackOnEnd = callback;

            instance.videoPlayer.clip = clip;

            // The volume must be set after the clip is assigned, because RefreshVolume reads the
            // clip's audio track count.
            instance.RefreshVolume();
            instance.videoPlayer.Play();
        }

        public static void Stop()
        {
            instance.videoPlayer.Stop();
        }

		public static void OnMainVolume(float newVolume)
        {
            instance.lastMainVolume = newVolume;
        }

		public static void OnVoiceVolume(float newVolume)
        {
            instance.lastVoiceVolume = newVolume;
		}

		public static void OnSoundVolume(float newVolume)
        {
            instance.lastSoundVolume = newVolume;
		}

        public static void UpdateVolume()
        {
            if (instance == null)
            {
                return;
            }
            // The result is the smallest of the stored volumes. For example, main 0.8 and sound
            // 0.5 give 0.5. The voice volume is stored but does not enter this minimum.
            var value = Mathf.Min(new float[] { 
                instance.lastMainVolume, 
                instance.lastSoundVolume, 
                instance.lastSoundVolume,
            });
            instance.volumeLast = value;
            instance.RefreshVolume();
        }

        /// <summary>
        /// Does nothing when there is no clip. The stored volume is applied by the next PlayVideo,
        /// which calls this method again.
        /// </summary>
        void RefreshVolume()
        {
            if (videoPlayer == null || videoPlayer.clip == null)
            {
                return;
            }

            // Set volume per clip track
            for (ushort i = 0; i < videoPlayer.clip.audioTrackCount; ++i)
            {
                if (videoPlayer.audioOutputMode == VideoAudioOutputMode.Direct)
                {
                    videoPlayer.SetDirectAudioVolume(i, volumeLast);
                }
                else if (videoPlayer.audioOutputMode == VideoAudioOutputMode.AudioSource)
                {
                    var audioSource = videoPlayer.GetTargetAudioSource(i);
                    if (audioSource != null)
                    {
                        audioSource.volume = volumeLast;
                    }
                }
            }
        }

        private void VideoPlayerOnloopPointReached(VideoPlayer source)
        {
            // The callback is cleared after it is invoked so that a later end of playback cannot
            // fire it a second time.
            this.callbackOnEnd?.Invoke();
            this.callbackOnEnd = null;
            instance.videoPlayer.enabled = false;
        }
    } 
}
