/*
 * Drives the overworld's ambient effects each frame using unscaled time. It emits dot and
 * tracking-point particles where random camera rays hit the raycast layers, and it scrolls noise
 * offsets on two wireframe renderers. It also runs a repeating world scan: UpdateWorldScan counts
 * time, turns scanning on and pushes a 0–1 progress value to a global shader float. Update reacts
 * to that flag on later frames with a one-off audio cue and a burst of grid-snapped particles,
 * sized by how far away the screen centre is. Nothing past initialisation runs until the game
 * reports as loaded.
 */
using System.Linq;
using UnityEngine;
using UnityEngine.Rendering;
using Rewired;
using PhantomBrigade;
using PhantomBrigade.Data;
using Tayx.Graphy.Utils.NumString;

public class OverworldVFX : MonoBehaviour
{
    public LayerMask raycastLayerMask;
    public ParticleSystem dotsPS;
    public ParticleSystem trackingPointsPS;
    public Renderer wireframeRenderer;
    public Renderer wireframeFilledRenderer;
    /// <summary>
    /// Widens the random viewport range NewRay draws from on both sides. With 1, x and y fall
    /// between -1 and 2, so rays can start well outside the visible frame.
    /// </summary>
    public float raycastEdgeBuffer = 1f;

    public bool dotsActive = true;
    public float dotsEmissionRate = 20f;
    public float dotsVerticalOffset = 1f;

    public bool trackingPointsActive = true;
    public float trackingPointsEmissionRate = 10f;
    public float trackingPointsVerticalOffset = 1f;

    public Vector2 wireframeSpeed;
    public Vector2 wireframeFilledSpeed;

    public bool worldScanEnabled;
    /// <summary>
    /// Minimum and maximum seconds of idle time before each scan; a new value is drawn from this
    /// range at every reset.
    /// </summary>
    public Vector2 worldScanTimer = new Vector2(10f, 20f);
    public float worldScanDuration = 3f;
    public float worldScanGakYOffset = -25f;
    public float worldScanGakEmissionBurstMin = 10f;
    public float worldScanGakEmissionBurstMax = 100f;
    /// <summary>
    /// A centre-ray hit at or below this distance gives the minimum burst, one at or above the max
    /// distance gives the maximum, and distances between are interpolated.
    /// </summary>
    public float worldScanGakEmissionDistanceMin = 10f;
    public float worldScanGakEmissionDistanceMax = 100f;
    public float worldScanGakTimeSpread = 3f;
    /// <summary>
    /// The x component snaps both world x and z; the y component snaps height.
    /// </summary>
    public Vector2 worldScanGakGridSize = new Vector2(50f, 25f);
    public ParticleSystem worldScanGakPS;

    // references
    public Camera mainCamera;
    public Material microsplat;

    // counters and timer
    private float dotsEmissionRateCounter;
    private float trackingPointsEmissionRateCounter;

    // properties
    private int noisePropertyID_NoiseOffset;
    private int microsplatPID_ScannerFXBlend;
    private MaterialPropertyBlock wireframeMaterialBlock;
    private MaterialPropertyBlock wireframeFilledMaterialBlock;
    private Vector4 wireframeNoiseOffset;
    private Vector4 wireframeFilledNoiseOffset;

    // determines whether or not a world scan is underway
    private float worldScanTimerCurrent;
    /// <summary>
    /// Seconds into the current cycle at which the scan begins; worldScanTimerCurrent counts up
    /// from 0 towards it.
    /// </summary>
    private float worldScanTimerStart;
    private float worldScanProgress;
    private bool scanning;
    private bool scannedThisRound;
    /// <summary>
    /// Particles still to emit for the current scan's burst.
    /// </summary>
    private int remainingGak;

    // debug
    public bool drawDebugRays;

    // other - cache
    private float unscaledDeltaTime;
    private bool initialized;

    /// <summary>
    /// The property IDs and blocks created here are used without checks in Update, which Unity only
    /// calls after Start.
    /// </summary>
    private void Start()
    {
        microsplatPID_ScannerFXBlend = Shader.PropertyToID("_OverworldScannerProgress");
        noisePropertyID_NoiseOffset = Shader.PropertyToID("_NoiseOffset");
        wireframeMaterialBlock = new MaterialPropertyBlock();
        wireframeFilledMaterialBlock = new MaterialPropertyBlock();
    }

    /// <summary>
    /// Clearing the flag makes the first Update after re-enabling run Initialize again, which
    /// rerolls the first scan delay.
    /// </summary>
    private void OnDisable()
    {
        initialized = false;
    }

    /// <summary>
    /// The infinite dots counter makes a dot emit on the first loaded frame. The tracking-points
    /// counter is not set here, so its first emission waits a full interval. The camera is fetched
    /// only when none is assigned.
    /// </summary>
    private void Initialize()
    {
        dotsEmissionRateCounter = Mathf.Infinity;

        if (!mainCamera)
        {
            mainCamera = GameCameraSystem.GetCamera();
        }

        worldScanTimerStart = Random.Range(worldScanTimer.x, worldScanTimer.y) * 2f; // the times two is so that it is twice as long between world scans at the start of each game - intent is for messaging to work and match timings better
        initialized = true;
    }

    /// <summary>
    /// Runs before Initialize, whose longer first delay then replaces the start time drawn here.
    /// </summary>
    public void Awake()
    {
        ResetScanTimer();
    }

    private void Update()
    {
        if (!initialized)
        {
            Initialize();
        }
        
        // Initialize above runs even before the game is loaded; everything below waits.
        if (!IDUtility.IsGameLoaded())
        {
            return;
        }

        unscaledDeltaTime = Time.unscaledDeltaTime;

        // At most one particle per frame per stream, so rates above the frame rate are capped.
        // Example: a rate of 20 gives 0.05 s, which at 60 fps the counter passes about every third
        // frame.
        if (dotsEmissionRate > 0f)
        {
            if (dotsEmissionRateCounter >= 1f / dotsEmissionRate)
            {
                Vector3 destinationPosition = NewRay().point;
                destinationPosition.y += dotsVerticalOffset;
                EmitParticle(destinationPosition, dotsPS);
                dotsEmissionRateCounter = 0f;
            }
            dotsEmissionRateCounter += unscaledDeltaTime;
        }
        else
        {
            // An infinite counter makes emission happen at once when the rate becomes positive
            // again.
            dotsEmissionRateCounter = Mathf.Infinity;
        }

        if (trackingPointsEmissionRate > 0f)
        {
            if (trackingPointsEmissionRateCounter >= 1f / trackingPointsEmissionRate)
            {
                Vector3 destinationPosition = NewRay().point;
                destinationPosition.y += trackingPointsVerticalOffset;
                EmitParticle(destinationPosition, trackingPointsPS);
                trackingPointsEmissionRateCounter = 0f;
            }
            trackingPointsEmissionRateCounter += unscaledDeltaTime;
        }
        else
        {
            trackingPointsEmissionRateCounter = Mathf.Infinity;
        }

        // if world scan enabled
        if (worldScanEnabled)
        {
            // scanning is set by UpdateWorldScan at the end of this block, so the burst starts on
            // the frame after the scan begins. scannedThisRound limits the burst sizing to once
            // per cycle until UpdateWorldScan clears it.
            if (scanning && !scannedThisRound)
            {
                // scanning has just begun
                scannedThisRound = true;
                RaycastHit hit;
                Physics.Raycast(mainCamera.ViewportPointToRay(new Vector2(0.5f, 0.5f)), out hit, Mathf.Infinity, raycastLayerMask);

                // emit gak
                float mod = Mathf.Clamp01((hit.distance - worldScanGakEmissionDistanceMin) / (worldScanGakEmissionDistanceMax - worldScanGakEmissionDistanceMin));
                remainingGak = G_FloatString.ToInt(Mathf.Lerp(worldScanGakEmissionBurstMin, worldScanGakEmissionBurstMax, mod));
                OnWorldScanned();
            } 
            else if (scanning && remainingGak > 0)
            {
                // create one gak every
                int gakToBePurged = Mathf.Max(G_FloatString.ToInt(worldScanGakEmissionBurstMin * unscaledDeltaTime / worldScanGakTimeSpread),1);
                // Can drop below zero when a step exceeds what is left; the check above treats any
                // value of 0 or less as finished.
                remainingGak -= gakToBePurged;

                for (int i = 0; i < gakToBePurged; i++)
                {
                    // position
                    Vector3 destinationPosition = NewRay().point;
                    // Example with grid (50, 25) and offset -25: a hit at x 73, y 10 becomes x 50,
                    // and y becomes Ceil(0.4) × 25 − 25 = 0.
                    destinationPosition.x = Mathf.Round(destinationPosition.x / worldScanGakGridSize.x) * worldScanGakGridSize.x;
                    destinationPosition.y = Mathf.Ceil(destinationPosition.y / worldScanGakGridSize.y) * worldScanGakGridSize.y + worldScanGakYOffset;
                    destinationPosition.z = Mathf.Round(destinationPosition.z / worldScanGakGridSize.x) * worldScanGakGridSize.x;

                    // emit
                    EmitParticle(destinationPosition, worldScanGakPS);
                }
            }
            else if (scanning)
            {
                // scanning has ended
                scanning = false;
            }

            UpdateWorldScan();
        }

        // materials
        wireframeNoiseOffset = wireframeNoiseOffset + new Vector4(wireframeSpeed.x, wireframeSpeed.y, 0, 0) * unscaledDeltaTime;
        wireframeMaterialBlock.SetVector(noisePropertyID_NoiseOffset, wireframeNoiseOffset);
        wireframeRenderer.SetPropertyBlock(wireframeMaterialBlock);

        wireframeFilledNoiseOffset = wireframeFilledNoiseOffset + new Vector4(wireframeFilledSpeed.x, wireframeFilledSpeed.y,0,0) * unscaledDeltaTime;
        wireframeFilledMaterialBlock.SetVector(noisePropertyID_NoiseOffset, wireframeFilledNoiseOffset);
        wireframeFilledRenderer.SetPropertyBlock(wireframeFilledMaterialBlock);
    }

    /// <summary>
    /// Emits a single particle at a world position, leaving all other emission values to the
    /// system's defaults, and plays the system so a stopped one shows it.
    /// </summary>
    void EmitParticle(Vector3 destination, ParticleSystem ps)
    {
        ParticleSystem.EmitParams emitParams = new ParticleSystem.EmitParams();
        emitParams.position = destination;
        ps.Emit(emitParams, 1);
        ps.Play();
    }

    /// <summary>
    /// Casts through a random viewport point. Debug rays are drawn 1000 units long, green on a hit
    /// and red on a miss. Callers use the returned hit's point whether or not the cast hit
    /// anything.
    /// </summary>
    RaycastHit NewRay()
    {
        Vector3 rayVec3 = new Vector3(Random.Range(-raycastEdgeBuffer, raycastEdgeBuffer + 1f), Random.Range(-raycastEdgeBuffer, raycastEdgeBuffer + 1f), 0f);
        Ray ray = mainCamera.ViewportPointToRay(rayVec3);

        if (Physics.Raycast(ray, out RaycastHit hit, Mathf.Infinity, raycastLayerMask))
        {
            if (drawDebugRays)
            {
                Debug.DrawRay(ray.origin, ray.direction * 1000f, Color.green);
            }
        }
        else
        {
            if (drawDebugRays)
            {
                Debug.DrawRay(ray.origin, ray.direction * 1000f, Color.red);
            }
        }

        return hit;
    }

    /// <summary>
    /// Restarts the cycle with a normal, undoubled delay and clears progress. It does not clear
    /// scanning or push the shader value.
    /// </summary>
    public void ResetScanTimer()
    {
        scannedThisRound = false;
        worldScanTimerCurrent = 0f;
        worldScanTimerStart = Random.Range(worldScanTimer.x, worldScanTimer.y);
        worldScanProgress = 0f;
    }

    /// <summary>
    /// Sends the current camera zoom to audio before starting the sweep sound.
    /// </summary>
    void OnWorldScanned()
    {
        AudioUtility.CreateAudioSyncUpdate("camera_zoom", GameCameraSystem.GetZoomCurrent());
        AudioUtility.CreateAudioEvent("ui_map_scanner_sweep");
    }

    /// <summary>
    /// Example: with a start of 15 and a duration of 3, progress is 0.5 at 16.5 s. Once the timer
    /// passes 18 the cycle resets with a new delay and 0 is pushed. During the idle wait nothing is
    /// pushed, so the shader keeps the last value sent.
    /// </summary>
    void UpdateWorldScan()
    {
        worldScanTimerCurrent += unscaledDeltaTime;

        if (worldScanTimerCurrent > worldScanTimerStart)
        {
            // if scan has ended, reset the timer and start the count down again. If not, then keep going
            if (worldScanTimerCurrent > (worldScanTimerStart + worldScanDuration))
            {
                scannedThisRound = false;
                worldScanTimerCurrent = 0f;
                worldScanTimerStart = Random.Range(worldScanTimer.x, worldScanTimer.y);
                worldScanProgress = 0f;
            } else
            {
                scanning = true;
                worldScanProgress = Mathf.Clamp01((worldScanTimerCurrent - worldScanTimerStart) / worldScanDuration);
            }
            
            // push scan progress to the global shader property
            Shader.SetGlobalFloat(microsplatPID_ScannerFXBlend, worldScanProgress);
        }
    }
}
