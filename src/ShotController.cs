/*
 * Plays the main-menu camera sequence. ShotTween children are wrapped in CameraShot records,
 * shuffled into a pool and drawn one at a time, and each drawn shot's tween drives the Cinemachine
 * virtual camera's pose every frame. Shot lengths follow the music: Wwise user-cue callbacks give
 * the next shot the current cue's duration, while the first shot uses firstCueDuration. SetPlaying
 * starts playback with cut blends and a fade that jumps to full and then eases out. OnExit hides
 * the shot and restores the blend style captured in Start.
 */
using UnityEngine.Rendering.PostProcessing;
using System.Collections.Generic;
using System.Linq;
using Cinemachine;
using UnityEngine;
using PhantomBrigade;
using PhantomBrigade.Data.UI;
using PhantomBrigade.Data;
using AK.Wwise;

public class ShotController : MonoBehaviour
{
    // ref
    [Header("Controller")]
    public CinemachineVirtualCamera virtualCamera;
    public bool playing = false;

    [Header("Post")]
    public PostProcessVolume postMainVolume;
    public PostProcessVolume postFadeVolume;

    [Header("Music")]
    public AK.Wwise.Event AudioSyncEvent;
    public string currentMusicTrackName;

    [Header("Debug")]
    public bool previewMode = false;
    public Camera previewCamera;
    public GameObject currentShotGO;

    // state
    private List<CameraShot> shotList = new List<CameraShot>();
    /// <summary>
    /// Null until the first played frame. Its id is compared against the next draw to avoid
    /// repeats.
    /// </summary>
    private CameraShot currentShot;

    // fade
    public float fadeSpeed = 1f;
    private float fadeCurrent;
    private float fadeTarget;

    /// <summary>
    /// Counts consecutive rejections caused by dontShowBeside; reset when a shot is accepted.
    /// </summary>
    private int skipCounter;
    /// <summary>
    /// Index of the cue whose duration goes to the next shot; advanced after each cue callback.
    /// </summary>
    private int musicCurrentCue;
    private DataBlockMainMenuTrack musicTrack;

    public float firstCueDuration = 14f;

    private CinemachineBlendDefinition.Style defaultCameraBlendStyle;

    /// <summary>
    /// Shots left in the current shuffled round.
    /// </summary>
    private List<CameraShot> potentialShots = new List<CameraShot>();

    public void Start()
    {
        // Preview mode swaps which camera renders.
        previewCamera.enabled = previewMode;
        virtualCamera.enabled = !previewMode;

        postMainVolume.weight = 0f;
        postFadeVolume.weight = 0f;

        // Cut is kept as the fallback when no brain exists; OnExit restores this value after
        // SetPlaying forces Cut.
        defaultCameraBlendStyle = CinemachineBlendDefinition.Style.Cut;
        CinemachineBrain brain = GameCameraSystem.GetCinemachineBrain();
        if (brain != null)
        {
            defaultCameraBlendStyle = brain.m_DefaultBlend.m_Style;
        }

        RegenerateShotList();
    }

    public void Update()
    {
        // update running variables
        if (!playing)
        {
            return;
        }

        // An eased approach: at speed 1 and 60 fps each frame closes about 1.7% of the remaining
        // gap, so the weight nears the target without landing exactly on it.
        fadeCurrent = Mathf.Lerp(fadeCurrent, fadeTarget, Time.deltaTime * fadeSpeed);
        postFadeVolume.weight = fadeCurrent;

        if (currentShot == null)
        {
            // The first shot is timed by firstCueDuration; later shots are started from the music
            // callback.
            currentShot = GetNextShot(firstCueDuration, true);
        }

        UpdateTweens();
    }

    /// <summary>
    /// Advances the tween before copying its pose. The music callback also calls this so a new
    /// shot's pose applies at once.
    /// </summary>
    public void UpdateTweens()
    {
        if (currentShot != null)
        {
            currentShot.shotTween.UpdateTween();

            virtualCamera.transform.position = currentShot.shotTween.GetCurrentPosition();
            virtualCamera.transform.rotation = currentShot.shotTween.GetCurrentRotation();
        }
    }

    public void OnExit()
    {
        if (currentShot != null)
        {
            currentShot.shotTween.Deactivate();
        }

        currentShot = null;

        CinemachineBrain brain = GameCameraSystem.GetCinemachineBrain();
        if (brain != null)
        {
            brain.m_DefaultBlend.m_Style = defaultCameraBlendStyle;
        }
    }

    /// <summary>
    /// Draws from the front of the pool and refills and shuffles it when empty, so each shot plays
    /// once per round before any repeats. Rejected draws recurse with firstRun false.
    /// </summary>
    public CameraShot GetNextShot(float duration, bool firstRun = false)
    {
        // fill the pool with potential shots (will never be null)
        if (potentialShots == null)
        {
            potentialShots = new List<CameraShot>();
        }

        if (potentialShots.Count == 0)
        {
            potentialShots.AddRange(shotList);
            UtilityCollections.Shuffle(potentialShots);
        }

        // sets new shot and removes it from the potential list layer
        CameraShot newShot = potentialShots[0];
        potentialShots.RemoveAt(0);

        // if at least one video has played, do these checks
        if (!firstRun && currentShot != null)
        {
            // if new shot is same as last shot, re-run and skip
            if (newShot.id == currentShot.id && potentialShots.Count > 0)
            {
                potentialShots.Add(newShot);
                return GetNextShot(duration);
            }

            // if the last shot dislikes this new shot, re-run and skip, but can only do two in a row
            if (currentShot.shotTween.dontShowBeside.Contains(newShot.shotTween))
            {
                skipCounter++;
                if (potentialShots.Count > 1 && skipCounter < 2)
                {
                    potentialShots.Add(newShot);
                }
                return GetNextShot(duration);
            }

            // new shot was accepted, reset skipCounter
            skipCounter = 0;
        }

        // will only be run if we've reached this layer
        if (currentShot != null)
        {
            // Deactivating resets the outgoing tween and hides it and its parent scene.
            currentShot.shotTween.Deactivate();
        }

        // Both cameras get the shot's field of view so preview and live output match.
        previewCamera.fieldOfView = newShot.shotTween.FOV;
        virtualCamera.m_Lens.FieldOfView = newShot.shotTween.FOV;
        newShot.Activate(duration);
        currentShotGO = newShot.shotGO;
        newShot.shotTween.playCount++;
        return newShot;
    }

    /// <summary>
    /// Includes inactive children. Ids count only shots available in the main menu, so they run
    /// 0..n-1 in child order. Every shot, available or not, is deactivated. Entries are appended to
    /// shotList without clearing it.
    /// </summary>
    public void RegenerateShotList()
    {
        // get all shots in children
        List<ShotTween> allShots = GetComponentsInChildren<ShotTween>(true).ToList();

        // filter out shot tweens not available in the main menu
        int availableShotCount = 0;
        for (int i = 0; i < allShots.Count; i++)
        {
            ShotTween shot = allShots[i];
            
            if (shot.availableInMainMenu)
            {
                shotList.Add(new CameraShot
                {
                    shotGO = shot.gameObject,
                    id = availableShotCount,
                    shotTween = shot,
                    shotScene = shot.transform.parent.gameObject
                });
                availableShotCount++;
            }
            shot.Deactivate();
        }
    }

    /// <summary>
    /// With reset false, only the playing flag changes.
    /// </summary>
    public void SetPlaying(bool newState, bool reset = true)
    {
        playing = newState;

        if (playing && reset)
        {
            CinemachineBrain brain = GameCameraSystem.GetCinemachineBrain();
            if (brain != null)
            {
                brain.m_DefaultBlend.m_Style = CinemachineBlendDefinition.Style.Cut;
            }

            postMainVolume.weight = 1f;

            // The fade weight jumps to 1, then eases to 0 at speed 1.
            SetFadeTarget(1f, true);
            SetFadeTarget(0f, 1f, false);
        }
    }

    /// <summary>
    /// Only user-cue notifications act; all other callback types are ignored.
    /// </summary>
    public void AudioSyncCallback(System.Object in_cookie, AkCallbackType in_type, System.Object in_info)
    {
        AkMusicSyncCallbackInfo cookie = (AkMusicSyncCallbackInfo)in_info;
        if (in_type == AkCallbackType.AK_MusicSyncUserCue)
        {
            // Milliseconds to seconds: a position of 12000 plus a pre-entry of 500 gives 12.5 s.
            float currentTime = (cookie.segmentInfo_iCurrentPosition + cookie.segmentInfo_iPreEntryDuration) / 1000f;

            // The track and cue index are looked up only when the cue name changes. Within the
            // same track, the index advance below keeps the position.
            if (currentMusicTrackName != cookie.userCueName)
            {
                musicTrack = DataShortcuts.ui.mainMenuTracks[cookie.userCueName];
                currentMusicTrackName = cookie.userCueName;

                bool success = false;
                // The first cue within 0.3 s wins; a cue at 12.3 matches a current time of 12.5.
                float tolerance = 0.3f;

                for (int i = 0; i < musicTrack.cues.Count; i++)
                {
                    if (Mathf.Abs(musicTrack.cues[i].time - currentTime) <= tolerance)
                    {
                        success = true;
                        musicCurrentCue = i;
                        break;
                    }
                }

                // With no match, the sequence falls back to the track's first cue.
                if (!success)
                {
                    Debug.LogError("Failed to find cue @ " + currentTime + " in " + currentMusicTrackName);
                    musicCurrentCue = 0;
                }
            }

            // The new shot lasts as long as the cue being entered.
            float newDuration = TimeUntilNextCue(currentTime);
            currentShot = GetNextShot(newDuration);
            UpdateTweens();

            // Wraps around: with 4 cues, index 3 advances to 0.
            musicCurrentCue = (musicCurrentCue + 1) % musicTrack.cues.Count;
        }
    }

    public float TimeUntilNextCue(float currentTime)
    {
        // Uses the stored cue duration; currentTime is unused.
        return musicTrack.cues[musicCurrentCue].duration;
    }

    /// <summary>
    /// A speed of zero keeps the current fade speed.
    /// </summary>
    public void SetFadeTarget(float newFadeTarget, float newFadeSpeed, bool instant = false)
    {
        if (newFadeSpeed != 0f)
        {
            fadeSpeed = newFadeSpeed;
        }

        SetFadeTarget(newFadeTarget, instant);
    }

    /// <summary>
    /// With instant, the weight jumps to the target; otherwise Update eases towards it.
    /// </summary>
    public void SetFadeTarget(float newFadeTarget, bool instant = false)
    {
        if (instant)
        {
            fadeCurrent = newFadeTarget;
        }

        fadeTarget = newFadeTarget;
    }

    /// <summary>
    /// Links a tween to the objects that must be shown while it plays.
    /// </summary>
    public class CameraShot
    {
        public int id;
        public GameObject shotGO;
        public ShotTween shotTween;
        public GameObject shotScene;

        /// <summary>
        /// Sets the duration before enabling the shot object and its parent scene.
        /// </summary>
        public void Activate(float duration)
        {
            shotTween.SetDuration(duration);
            shotGO.SetActive(true);
            shotScene.SetActive(true);
        }
    }
}
