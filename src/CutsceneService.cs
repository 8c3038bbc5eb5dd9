/*
 * Plays video cutscenes that are looked up by key, with timed subtitles and a developer timer for
 * measuring moments in playback. TryPlayingCutsceneVideo checks the config, stores the subtitles,
 * callback and key in static fields, raises the game's cutscene-in-progress flag and fades to
 * black. It then calls StartCutsceneVideo at once or after one second. StartCutsceneVideo hides
 * the UI, mutes audio, switches the input context and starts a coroutine that plays the clip two
 * frames later. While the flag is raised, Update pushes each subtitle once its time has passed.
 * OnCutsceneVideoEnd, passed to VideoHelper.PlayVideo as its end callback, undoes those changes
 * and runs the stored callback.
 */
using PhantomBrigade;
using PhantomBrigade.Data;
using PhantomBrigade.Functions;
using PhantomBrigade.Game;
using PhantomBrigade.Overworld;
using PhantomBrigade.Overworld.Systems;
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using UnityEngine.Video;
using Object = UnityEngine.Object;

public class CutsceneService : MonoBehaviour
{
    /// <summary>
    /// Set by CheckInitialization, and every static entry point returns early while it is null, so
    /// nothing plays until an instance has run Start.
    /// </summary>
    private static CutsceneService ins;
    public Transform holder;
    [NonSerialized] private bool initialized;
    public bool instantiationBlocked = true;

    private static List<PersistentEntity> actorUnitEntities = new List<PersistentEntity>();
    private static string requestedCutscene = string.Empty;
    private delegate void CutsceneCallback(string value);

    private bool timerActive;
    /// <summary>
    /// Counts timers started: it goes up on each start, so a stop log reports timerIndex - 1, the
    /// timer that was just started.
    /// </summary>
    private int timerIndex;
    private double timerStartTime;

    private static PersistentEntity actorUnitPick;
    /// <summary>
    /// startDelay holds the pending one-second start, so a newer non-instant request stops it
    /// before scheduling its own.
    /// </summary>
    private static Coroutine startDelay = null, endDelay = null;
    private static bool endFadeTriggered;
    private static bool loadingCutscene;

    private Dictionary<string, CutsceneCallback> cutsceneCallbacks = new Dictionary<string, CutsceneCallback>();

    // Video

    private static Coroutine delayedStart, delayedStop;

    private static Action callbackOnEnd;
    /// <summary>
    /// Subtitles of the current video; Update walks them by index and checks each index against
    /// playbackSubtitleLookup.
    /// </summary>
    private static List<DataBlockCutsceneSubtitle> subtitlesLast = null;
    /// <summary>
    /// Indices into subtitlesLast that have already been pushed; StartCutsceneVideo clears it so
    /// each subtitle shows once per playback.
    /// </summary>
    private HashSet<int> playbackSubtitleLookup = new HashSet<int>();

    /// <summary>
    /// Read back by StartCutsceneVideo, which takes no parameters so that it can be passed straight
    /// to Co.Delay.
    /// </summary>
    private static string cutsceneVideoKeyLast = null;
    /// <summary>
    /// Subtitle times and debug timers are measured from this unscaled time; it is moved 1000 s
    /// ahead at request time and reset when the clip actually starts.
    /// </summary>
    private static double timeAtStart = 0f;
    private static Coroutine start;

    public bool playing => Contexts.sharedInstance.game.isCutsceneInProgress;

    void Start()
    {
        CheckInitialization();
    }

    /// <summary>
    /// A per-instance flag makes repeat calls on the same instance do nothing; the first call on an
    /// instance makes it the static ins.
    /// </summary>
    public void CheckInitialization()
    {
        if (initialized)
            return;

        initialized = true;
        ins = this;
    }

    void Update()
    {
        if (!Contexts.sharedInstance.game.isCutsceneInProgress)
            return;

        // Until the clip starts, timeAtStart is 1000 s ahead, so timePlayback is about -1000 and
        // no subtitle timed at or after that fires early.
        double timePlayback = (Time.unscaledTimeAsDouble - timeAtStart);

        if (subtitlesLast != null)
        {
            for (int s = 0, sCount = subtitlesLast.Count; s < sCount; s++)
            {
                var subtitle = subtitlesLast[s];
                if (playbackSubtitleLookup.Contains(s))
                    continue;

                // A subtitle fires on the first frame when playback is strictly past its time: one
                // timed at 3.5 fires once playback exceeds 3.5 s.
                if (timePlayback <= subtitle.time)
                    continue;

                playbackSubtitleLookup.Add(s);

                string subtitleText = subtitle.textContent;
                CIViewSubtitleBottom.PushSubtitle(subtitle.duration, subtitleText);
            }
        }

        // Debug timestamping

        bool checkInCutscene = InputHelper.CheckAndConsumeAction(InputAction.Confirm);
        // Confirm is consumed here and toggles one timer: the first press starts it and the next
        // press stops it and logs the elapsed time.
        if (checkInCutscene)
        {
            if (!timerActive)
            {
                Debug.Log($"Starting timer {timerIndex} | Time in cutscene: {timePlayback:F2}");
                timerStartTime = timePlayback;
                timerIndex += 1;
                timerActive = true;
            }
            else
            {
                timerActive = false;
                double duration = timePlayback - timerStartTime;
                Debug.Log($"Stopping timer {(timerIndex - 1)} | Time in cutscene: {timePlayback:F2} | Duration: {duration:F2}");
            }
        }

        // The keypad keys start and stop a timer without touching timerActive, so they can be
        // mixed freely with the Confirm toggle.
        if (DataShortcuts.debug.developerMode)
        {
            if (Input.GetKeyDown(KeyCode.Keypad4))
            {
                Debug.Log($"Starting timer {timerIndex} | Time in cutscene: {timePlayback:F2}");
                timerStartTime = timePlayback;
                timerIndex += 1;
            }

            if (Input.GetKeyDown(KeyCode.Keypad5))
            {
                double duration = timePlayback - timerStartTime;
                Debug.Log($"Stopping timer {(timerIndex - 1)} | Time in cutscene: {timePlayback:F2} | Duration: {duration:F2}");
            }
        }
    }

    /// <summary>
    /// Does nothing when the application is not playing, when there is no instance, when a cutscene
    /// is in progress, or when the key has no entry or the entry has no clip. With instant, fade
    /// and blackout apply at once; otherwise they animate and the start is delayed.
    /// </summary>
    public static void TryPlayingCutsceneVideo(string key, bool instant = false, Action callback = null)
    {
        if (!Application.isPlaying || ins == null)
            return;

        var contextGame = Contexts.sharedInstance.game;

        if (contextGame.isCutsceneInProgress)
        {
            Debug.LogWarning("Cutscene is already playing");
            return;
        }

        var group = DataMultiLinker<DataContainerCutsceneVideo>.GetEntry(key, false);
        if (group == null)
        {
            Debug.LogWarning($"Failed to start video cutscene {key}, no config exists for such a key");
            return;
        }

        if (group.clip == null)
        {
            Debug.LogWarning($"Failed to start video cutscene {key}, no video clip reference found");
            return;
        }

        subtitlesLast = group.subtitles;
        callbackOnEnd = callback;
        cutsceneVideoKeyLast = key;

        // Delaying should prevent begin / end sequence enders from triggering immediately
        timeAtStart = Time.unscaledTimeAsDouble + 1000;
        // Raising the flag here, before any delay, makes later requests get refused and turns on
        // the subtitle loop in Update.
        contextGame.isCutsceneInProgress = true;
        CIViewLoader.RefreshGameplayUI();

        if (instant)
        {
            Debug.Log($"Starting playback for cutscene named {key}");
            PostprocessingHelper.SetFadeTarget(1f, true);
            PostprocessingHelper.SetBlackoutTarget(1f, true);
            StartCutsceneVideo();
        }
        else
        {
            Debug.Log($"Preparing to start cutscene {key}");
            PostprocessingHelper.SetFadeTarget(1f, false);
            PostprocessingHelper.SetBlackoutTarget(1f, false);

            Co.Stop(startDelay);
            startDelay = Co.Delay(1.0f, StartCutsceneVideo);
        }
    }

    public static void StartCutsceneVideo()
    {
        if (!Application.isPlaying || ins == null)
            return;

        string key = cutsceneVideoKeyLast;

        var group = DataMultiLinker<DataContainerCutsceneVideo>.GetEntry(key, false);
        if (group == null)
        {
            Debug.LogWarning($"Failed to start video cutscene {key}, no config exists for such a key");
            return;
        }

        InputHelper.EnterInputContext("Cutscene");
        CIViewSubtitleTop.PushSubtitle(0.5f, Txt.Get("ui_combat", "startup_hint_skip"));
        CIViewSubtitleTop.ins.TryExit();
        CIViewSubtitleBottom.ins.TryExit();

        // Disable UI
        CIViewLoader.SetGameplayUIVisible(false);
        GameCameraSystem.OnCutsceneState(true);

        // Mute main volume
        AudioUtility.CreateAudioSyncUpdate("volume_main", 0f);

        // Cleared so that every subtitle of the new playback can fire again from the beginning.
        ins.playbackSubtitleLookup.Clear();

        // Disable game visuals and such
        PostprocessingHelper.ins.gameObject.SetActive(false);
        WeatherManager.instance.SetOverrideWeather(true);
        WeatherManager.instance.SetPrecipitationIntensity(0f);
        VideoHelper.SetOccluder(true);

        // Stops an earlier start coroutine so that only one PlayVideo call is ever pending.
        if (start != null)
        {
            Co.Stop(start);
        }
        start = Co.Run(OnCutsceneVideoStartDelayed(group.clip));
    }

    /// <summary>
    /// Waits for two end-of-frame points, then plays the clip with OnCutsceneVideoEnd as its end
    /// callback and resets timeAtStart, so subtitle times count from real playback.
    /// </summary>
    private static IEnumerator OnCutsceneVideoStartDelayed(VideoClip clip)
    {
        WaitForEndOfFrame frameWait = new WaitForEndOfFrame();
        yield return frameWait;
        yield return frameWait;
        VideoHelper.PlayVideo(clip, OnCutsceneVideoEnd);
        timeAtStart = Time.unscaledTimeAsDouble;
        start = null;
    }

    /// <summary>
    /// Returns without changes if the flag is already lowered, so a second end call restores
    /// nothing and calls nothing.
    /// </summary>
    private static void OnCutsceneVideoEnd()
    {
        if (!Application.isPlaying || ins == null || !ins.initialized)
            return;

        var contextGame = Contexts.sharedInstance.game;
        if (!contextGame.isCutsceneInProgress)
        {
            Debug.LogWarning($"Failed to correctly respond to video cutscene end - playback flag is missing for some reason");
            return;
        }

        // Enable UI
        contextGame.isCutsceneInProgress = false;
        CIViewLoader.RefreshGameplayUI();
        CIViewSubtitleTop.ins.TryExit();
        CIViewSubtitleBottom.ins.TryExit();
        CIViewLoader.SetGameplayUIVisible(true);
        GameCameraSystem.OnCutsceneState(false);

        // Undo hack to mute, restore audio settings
        SettingUtility.ApplyOption("audio_volume_main", forceApply: false);
        InputHelper.ExitInputContext("Cutscene");

        // Enable game visuals
        PostprocessingHelper.ins.gameObject.SetActive(true);
        PostprocessingHelper.SetFadeTarget(0f);
        PostprocessingHelper.SetBlackoutTarget(0f);
        WeatherManager.instance.SetOverrideWeather(false);
        VideoHelper.SetOccluder(false);

        var callbackToInvoke = callbackOnEnd;
        // Cleared before invoking so the callback fires at most once.
        callbackOnEnd = null;
        // The callback runs after the flag is lowered and every state is restored, so it can start
        // another cutscene, and a callback it stores is not cleared.
        callbackToInvoke?.Invoke();
    }
}
