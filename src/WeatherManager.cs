/*
 * Simulates and presents weather, wind, precipitation, combat smoke and war visuals for the
 * overworld, base crawler and combat game states. A custom render texture is drawn from a private
 * copy of the weather material whose noise offsets drift with the wind. A compute kernel samples
 * that texture at the crawler and camera positions, and a chain of GPU readbacks returns the
 * samples as colours. Update then runs the handler for the current game state, which eases
 * precipitation and combat intensity toward their targets and pushes them to the particle,
 * post-processing, audio and sky systems. ResetAtmosphere reconfigures all of these whenever the
 * game state changes or saved weather is applied.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using Entitas;
using PI.NGSS;
using PhantomBrigade.Data;
using SCPE;
using Unity.Entities;
using Unity.Mathematics;
using UnityEngine;
using UnityEngine.Rendering;

public class WeatherManager : MonoBehaviour
{
	[Space(10f)]
	public int gridSize = 50;
	public int weatherTextureRes = 512;
	public float cloudSpeed = 0.1f;
	public float cloudEvolutionSpeed = 1.1f;
	public Vector2 windTimeToChangeMinMax = new Vector2(1f, 10f);
	public float combatIntensitySpeed = 1f;
	[Range(0f, 3f)]
	public float skyShadowSoftnessMin = 0.5f;
	[Range(0f, 3f)]
	public float skyShadowSoftnessMax = 3f;
	[Range(0f, 1f)]
	public float skyFogginessMax = 0.2f;
	[Range(0f, 1f)]
	public float skyCloudCoverageMin = 0.2f;
	[Range(0f, 1f)]
	public float skyCloudCoverageMax = 0.8f;
	[Space(10f)]
	[Range(-1f, 1f)]
	public float temperature = 1f;
	[Range(-1f, 1f)]
	public float temperatureCrawler = 1f;
	public bool temperatureFromAltitude = true;
	public float precIntensitySpeed = 1f;
	public float rainSizeCombat = 0.2f;
	public float rainSizeOverworld = 0.1f;
	public float rainSizeCrawler = 0.1f;
	public float rainFallSpeedCombat = 20f;
	public float rainFallSpeedOverworld = 5f;
	public float rainFallSpeedCrawler = 5f;
	public float precDropCountMultCombat = 0.2f;
	public float precDropCountMultOverworld = 1f;
	public float precDropCountMultCrawler = 1f;
	[Space(10f)]
	public float minCombatIntensityForEmbers = 0.5f;
	public float cellSize = 25f;
	public int particlesToAllocate = 40;
	/// <summary>
	/// Static, so only the first instance to run Init sets everything up. Every later instance
	/// skips Init, and the static entry points refuse to act until it is set.
	/// </summary>
	private static bool initialized;
	public Material weatherTextureMat;
	public CustomRenderTexture weatherCRT;
	public GameObject overworldClouds;
	public GameObject overworldCloudsVisualization;
	[Space(10f)]
	private WindZone windZone;
	public Quaternion windDirection;
	public Vector2 windDirectionXY;
	public float windIntensity;
	public float windIntensityChangeSpeed;
	public Vector2 windIntensityRemap;
	public Quaternion windDirectionTarget;
	[Space(10f)]
	[Range(0f, 1f)]
	public float combatIntensity;
	[Range(0f, 1f)]
	public float combatIntensityTarget;
	[Space(10f)]
	public bool skyAdjusted;
	[Range(0f, 1f)]
	public float skyFogginessMin;
	[Range(0f, 1f)]
	public float precIntensity;
	[Range(0f, 1f)]
	public float precIntensityTarget;
	[NonSerialized]
	public float precRainIntensityMixed;
	[NonSerialized]
	public float precSnowIntensityMixed;
	public PrecipitationManager precipitationManager;
	[Space(10f)]
	public bool isWarActive;
	[Range(0f, 1f)]
	public float warIntensity;
	public GameObject warVFXCombatHorizon;
	public ParticleSystem referenceSystem;
	[Space(10f)]
	public GameObject cellContainer;
	[Space(10f)]
	public Camera atmosphereCamera;
	private Camera mainCamera;
	private bool copiedLastStep;
	/// <summary>
	/// Holds the particles copied each frame from referenceSystem into every child system of
	/// cellContainer. Its length caps how many particles are mirrored.
	/// </summary>
	private ParticleSystem.Particle[] particleBuffer;
	private ParticleSystem[] childSystems;
	private ParticleSystem.EmissionModule emberEmission;
	[Header("Debug")]
	public int destructionCount;
	private float combatIntensityAudioLast;
	public static WeatherManager instance;
	private int rainIntensityPropertyID;
	private int lightColorPropertyID;
	private int lightDirectionPropertyID;
	private int lightIntensityPropertyID;
	private int noiseOffsetPropertyID;
	private int propertyColorID;
	private Renderer overworldCloudsRenderer;
	private Vector2 windPerlin;
	/// <summary>
	/// Runtime copy of weatherTextureMat that drives weatherCRT. Per-frame SetVector and SetFloat
	/// calls go to this copy rather than to the material asset.
	/// </summary>
	private Material weatherTextureMatVirtual;
	private Texture2D weatherTexture;
	/// <summary>
	/// Accumulated cloud drift. The x and y components shift the cloud shadows, and z and w are the
	/// same drift scaled by cloudEvolutionSpeed. It is only ever decreased by the wind step.
	/// </summary>
	private Vector4 windOffset;
	/// <summary>
	/// Seconds since the last wind direction target was chosen. Together with windChangeTarget it
	/// forms the blend factor for the Slerp toward windDirectionTarget.
	/// </summary>
	private float windChangeProgress;
	private float windChangeTarget;
	private MaterialPropertyBlock overworldCloudsMPB;
	private bool audioAmbientRainOngoingLast;
	private float audioAmbientRainIntensityLast;
	/// <summary>
	/// Cleared at the start of each Update and set by the state handlers. When it is set, the
	/// atmosphere camera is rendered manually at the end of that frame.
	/// </summary>
	private bool grabTextureUpdateRequired;
	private bool atmosphereCameraDirty;
	private GameObject cameraFX;
	/// <summary>
	/// While set, GetPrecipitationIntensity returns the current precIntensity and ResetAtmosphere
	/// keeps precIntensity as it is, so a value set through SetPrecipitationIntensity persists.
	/// </summary>
	private bool overrideWeather;
	private HQHelperVehicleVisuals crawlerVisuals;
	private NGSS_Directional skyLightShadowComponent;
	[Header("Compute")]
	[Space(10f)]
	public ComputeShader weatherCompute;
	private int cpuReadID = Shader.PropertyToID("cpuReadBuffer");
	private int gpuWriteID = Shader.PropertyToID("gpuWriteBuffer");
	private int weatherTextureID = Shader.PropertyToID("weatherTexture");
	private ComputeBuffer cpuReadBuffer;
	private ComputeBuffer gpuWriteBuffer;
	private AsyncGPUReadbackRequest weatherSampleRequest;
	private Unity.Collections.NativeArray<float4> weatherSamples;
	private Unity.Collections.NativeArray<float2> samplePositions;
	private const int computeKernelID = 0;
	/// <summary>
	/// Index 0 is the crawler and index 1 is the camera, in both the position buffer and the
	/// readback buffer.
	/// </summary>
	private const int sampleCount = 2;
	public float2 lastCrawlerPosition;
	public float2 lastCameraPosition;
	public float2 crawlerSamplePosition;
	public float2 cameraSamplePosition;
	public Color weatherAtCrawler;
	public Color weatherAtCamera;
	public bool debugCompute;
	public float timingDelay;
	private Stopwatch computeWatch = new Stopwatch();
	private bool computeDisposed;
	private bool reschedule;

	private static event Action<AsyncGPUReadbackRequest> asyncGPUReadbackCallback;

	/// <summary>
	/// Binds both compute buffers and the weather texture to kernel 0 and subscribes TryReadback to
	/// the static readback event. Removing the handler before adding it keeps it subscribed once
	/// even if this runs again. Setting reschedule lets the next overworld ComputeUpdate start the
	/// readback chain.
	/// </summary>
	private void ComputeInit(CustomRenderTexture weatherTexture)
	{
		if (initialized || computeDisposed)
		{
			return;
		}
		cpuReadBuffer = new ComputeBuffer(sampleCount, Marshal.SizeOf(typeof(float4)), ComputeBufferType.Structured);
		gpuWriteBuffer = new ComputeBuffer(sampleCount, Marshal.SizeOf(typeof(float2)), ComputeBufferType.Structured);
		weatherCompute.SetBuffer(computeKernelID, cpuReadID, cpuReadBuffer);
		weatherCompute.SetBuffer(computeKernelID, gpuWriteID, gpuWriteBuffer);
		weatherCompute.SetTexture(computeKernelID, weatherTextureID, weatherTexture);
		weatherSamples = new Unity.Collections.NativeArray<float4>(sampleCount, Unity.Collections.Allocator.Temp, Unity.Collections.NativeArrayOptions.ClearMemory);
		samplePositions = new Unity.Collections.NativeArray<float2>(sampleCount, Unity.Collections.Allocator.Persistent, Unity.Collections.NativeArrayOptions.ClearMemory);
		asyncGPUReadbackCallback -= TryReadback;
		asyncGPUReadbackCallback += TryReadback;
		if (debugCompute)
		{
			StartTimings();
		}
		computeDisposed = false;
		reschedule = true;
	}

	private void StartTimings()
	{
		computeWatch.Reset();
		computeWatch.Start();
	}

	/// <summary>
	/// Samples are taken on the XZ plane. When the player base entity is missing, the crawler
	/// sample falls back to the world origin.
	/// </summary>
	private void SyncPositions()
	{
		OverworldEntity playerBaseOverworld = PhantomBrigade.IDUtility.playerBaseOverworld;
		Vector3 crawlerPosition = ((playerBaseOverworld != null) ? playerBaseOverworld.position.v : Vector3.zero);
		lastCrawlerPosition = new float2(crawlerPosition.x, crawlerPosition.z);
		Vector3 position = mainCamera.transform.position;
		lastCameraPosition = new float2(position.x, position.z);
	}

	/// <summary>
	/// Outside the overworld nothing is dispatched, and reschedule is raised so the readback chain
	/// is requested again on the first overworld frame. In the overworld, the kernel is dispatched
	/// every frame with freshly uploaded positions, while a readback request is issued only when
	/// reschedule is set. After that, TryReadback keeps requesting on its own.
	/// </summary>
	private void ComputeUpdate()
	{
		if (computeDisposed)
		{
			return;
		}
		if (!PhantomBrigade.IDUtility.IsGameState("overworld"))
		{
			reschedule = true;
			return;
		}
		SyncPositions();
		GPUWrite();
		weatherCompute.Dispatch(computeKernelID, 1, 1, 1);
		if (reschedule)
		{
			ScheduleCallback();
			reschedule = false;
		}
	}

	/// <summary>
	/// The static event is passed as the callback, so the handler subscribed at the time of the
	/// request is the one invoked.
	/// </summary>
	private void ScheduleCallback()
	{
		weatherSampleRequest = AsyncGPUReadback.Request(cpuReadBuffer, asyncGPUReadbackCallback);
	}

	/// <summary>
	/// Copies the two float4 results into colours: index 0 goes to weatherAtCrawler and index 1 to
	/// weatherAtCamera. It then immediately requests the next readback, so at most one request from
	/// this chain is in flight. With debugCompute on, timingDelay records the milliseconds between
	/// consecutive readbacks. Once torn down, the chain stops here.
	/// </summary>
	private void TryReadback(AsyncGPUReadbackRequest request)
	{
		if (!computeDisposed)
		{
			weatherSamples = request.GetData<float4>();
			float4 crawlerSample = weatherSamples[0];
			float4 cameraSample = weatherSamples[1];
			weatherAtCrawler = new Color(crawlerSample.x, crawlerSample.y, crawlerSample.z, crawlerSample.w);
			weatherAtCamera = new Color(cameraSample.x, cameraSample.y, cameraSample.z, cameraSample.w);
			if (debugCompute)
			{
				timingDelay = computeWatch.ElapsedMilliseconds;
				StartTimings();
			}
			ScheduleCallback();
		}
	}

	/// <summary>
	/// Converts a world XZ position into a texel of the wrapping weather texture. The world is
	/// split into gridSize cells, the origin sits at the texture centre, and the row is flipped.
	/// Adding 2×res keeps the value non-negative before the modulo. With gridSize 50 and res 512,
	/// position (125, -75) gives column (int)2.5 + 256 + 1024 = 1282, which becomes 258 after the
	/// modulo. The row is −(int)(−1.5) + 1280 = 1281, which becomes 257. The int cast truncates
	/// toward zero, so cells next to the axes are merged.
	/// </summary>
	private float2 GetTextureSamplePosition(float2 position)
	{
		int column = (int)(position.x / (float)gridSize) + weatherTextureRes / 2 + weatherTextureRes * 2;
		int row = (int)(position.y / (float)gridSize) * -1 + weatherTextureRes / 2 + weatherTextureRes * 2;
		int wrappedColumn = column % weatherTextureRes;
		row %= weatherTextureRes;
		return new float2((float)wrappedColumn, (float)row);
	}

	/// <summary>
	/// Uploads both sample positions before the dispatch in ComputeUpdate, so the kernel always
	/// reads the positions from the current frame.
	/// </summary>
	private void GPUWrite()
	{
		crawlerSamplePosition = GetTextureSamplePosition(lastCrawlerPosition);
		cameraSamplePosition = GetTextureSamplePosition(lastCameraPosition);
		samplePositions[0] = crawlerSamplePosition;
		samplePositions[1] = cameraSamplePosition;
		gpuWriteBuffer.SetData(samplePositions);
	}

	/// <summary>
	/// Releases the GPU buffers and the position array and unsubscribes the readback handler.
	/// Setting computeDisposed makes ComputeUpdate and any pending TryReadback return without
	/// touching the released buffers.
	/// </summary>
	private void ComputeTeardown()
	{
		if (computeDisposed)
		{
			return;
		}
		if (cpuReadBuffer != null)
		{
			cpuReadBuffer.Dispose();
		}
		if (gpuWriteBuffer != null)
		{
			gpuWriteBuffer.Dispose();
		}
		if (samplePositions.IsCreated)
		{
			samplePositions.Dispose();
		}
		asyncGPUReadbackCallback -= TryReadback;
		computeDisposed = true;
	}

	private void Start()
	{
		rainIntensityPropertyID = Shader.PropertyToID("_RainIntensity");
		lightColorPropertyID = Shader.PropertyToID("_LightColor");
		lightDirectionPropertyID = Shader.PropertyToID("_LightDirection");
		lightIntensityPropertyID = Shader.PropertyToID("_LightIntensity");
		noiseOffsetPropertyID = Shader.PropertyToID("_NoiseOffsets");
		propertyColorID = Shader.PropertyToID("_Color");
		// The ember system and cell grid start hidden. ResetAtmosphere turns them on only in
		// combat.
		referenceSystem.gameObject.SetActive(value: false);
		cellContainer.SetActive(value: false);
		overworldCloudsMPB = new MaterialPropertyBlock();
		Init();
	}

	/// <summary>
	/// Fills each reference only if it is still unset, then initialises the weather texture from
	/// the virtual material. ComputeInit must run before initialized is set, because ComputeInit
	/// returns early once that flag is true.
	/// </summary>
	private void Init()
	{
		if (!initialized)
		{
			if (instance == null)
			{
				instance = this;
			}
			if (mainCamera == null)
			{
				mainCamera = GameCameraSystem.GetCamera();
			}
			if (!referenceSystem)
			{
				referenceSystem = GetComponent<ParticleSystem>();
			}
			if (windZone == null)
			{
				windZone = UnityEngine.Object.FindObjectOfType(typeof(WindZone)) as WindZone;
			}
			if (weatherTexture == null)
			{
				weatherTexture = new Texture2D(weatherTextureRes, weatherTextureRes);
			}
			if (weatherTextureMatVirtual == null)
			{
				weatherTextureMatVirtual = new Material(weatherTextureMat);
			}
			if (TOD_Sky.Instance != null && TOD_Sky.Instance.Components != null && TOD_Sky.Instance.Components.LightSource != null)
			{
				Light lightSource = TOD_Sky.Instance.Components.LightSource;
				skyLightShadowComponent = lightSource.GetComponent<NGSS_Directional>();
			}
			if (!overworldCloudsRenderer)
			{
				overworldCloudsRenderer = overworldClouds.GetComponent<Renderer>();
			}
			// The virtual material serves both as the update material and as the initialisation
			// source. Initialize() draws the texture once so it holds data before the first
			// update.
			weatherCRT.material = weatherTextureMatVirtual;
			weatherCRT.initializationSource = CustomRenderTextureInitializationSource.Material;
			weatherCRT.initializationMaterial = weatherTextureMatVirtual;
			weatherCRT.Initialize();
			precipitationManager.playerTransform = mainCamera.transform;
			particleBuffer = new ParticleSystem.Particle[particlesToAllocate];
			childSystems = cellContainer.GetComponentsInChildren<ParticleSystem>();
			emberEmission = referenceSystem.emission;
			ComputeInit(weatherCRT);
			initialized = true;
		}
	}

	/// <summary>
	/// Does nothing until Init has completed and the game is loaded. The atmosphere camera is moved
	/// to match the main camera before the state handler may request a render from it. Audio and
	/// sky are synced after the handler, so they see this frame's intensities.
	/// </summary>
	private void Update()
	{
		if (initialized && PhantomBrigade.IDUtility.IsGameLoaded())
		{
			ComputeUpdate();
			Transform cameraTransform = mainCamera.transform;
			atmosphereCamera.transform.SetPositionAndRotation(cameraTransform.position, cameraTransform.rotation);
			grabTextureUpdateRequired = false;
			if (PhantomBrigade.IDUtility.IsGameState("overworld"))
			{
				OnUpdateOverworld();
			}
			else if (PhantomBrigade.IDUtility.IsGameState("basecrawler"))
			{
				OnUpdateBase();
			}
			else if (PhantomBrigade.IDUtility.IsGameState("combat"))
			{
				OnUpdateCombat();
			}
			if (grabTextureUpdateRequired)
			{
				atmosphereCamera.Render();
			}
			SyncAudio();
			SyncSky();
		}
	}

	/// <summary>
	/// Advances the wind by the overworld simulation delta rather than by frame time, so paused
	/// simulation also pauses wind and cloud drift. It then pushes the new offsets to the weather
	/// texture and the cloud material.
	/// </summary>
	public void OnSimulationTimeOverworld()
	{
		if (!initialized || !PhantomBrigade.IDUtility.IsGameLoaded())
		{
			return;
		}
		OverworldContext overworld = Contexts.sharedInstance.overworld;
		if (!overworld.hasSimulationTime || !overworld.hasSimulationDeltaTime)
		{
			return;
		}
		_ = overworld.simulationTime.f;
		float deltaTime = overworld.simulationDeltaTime.f;
		windChangeProgress += deltaTime;
		// windChangeTarget starts at 0, so the first call picks a target. After that, a new random
		// yaw and duration are chosen whenever the current duration has elapsed. The 0.01 floor
		// keeps the later division away from zero.
		if (windChangeProgress > windChangeTarget || windChangeTarget < 0.01f)
		{
			windChangeProgress = 0f;
			windChangeTarget = Mathf.Max(0.01f, UnityEngine.Random.Range(windTimeToChangeMinMax.x, windTimeToChangeMinMax.y));
			windDirectionTarget = Quaternion.Euler(0f, UnityEngine.Random.Range(0f, 360f), 0f);
		}
		// Slerps from the current rotation by progress/target, which grows toward 1. The direction
		// therefore reaches the target as the interval ends. All targets are pure yaw rotations.
		windDirection = Quaternion.Slerp(windDirection, windDirectionTarget, windChangeProgress / windChangeTarget);
		// Turns the yaw into a unit XZ vector: 0° gives (0, 1) and 90° gives (1, 0).
		float windAngle = windDirection.eulerAngles.y * ((float)Math.PI / 180f);
		windDirectionXY = new Vector2(Mathf.Sin(windAngle), Mathf.Cos(windAngle));
		// The strength is a Perlin sample at windPerlin.y, mapped from 0..1 into the
		// windIntensityRemap range.
		windIntensity = UtilityMath.RemapToRange(Mathf.PerlinNoise(0f, windPerlin.y), 0f, 1f, windIntensityRemap.x, windIntensityRemap.y);
		windZone.transform.localRotation = windDirection;
		windZone.windMain = windIntensity;
		// The drift scales with wind strength, cloudSpeed, the overworld weather multiplier and
		// the simulation delta.
		float driftStep = windIntensity * cloudSpeed * DataShortcuts.overworld.weatherChangeMultiplier * deltaTime;
		float driftX = windDirectionXY.x * driftStep;
		float driftY = windDirectionXY.y * driftStep;
		Vector4 drift = new Vector4(driftX, driftY, driftX * cloudEvolutionSpeed, driftY * cloudEvolutionSpeed);
		windOffset -= drift;
		CloudShadowsRenderer.SetCloudOffset(new Vector2(windOffset.x, windOffset.y));
		weatherTextureMatVirtual.SetVector(lightDirectionPropertyID, TOD_Sky.Instance.LightDirection);
		weatherTextureMatVirtual.SetVector(noiseOffsetPropertyID, windOffset);
		weatherCRT.Update();
		TOD_Sky sky = TOD_Sky.Instance;
		// Maps the time of day between sunrise and sunset onto 0..1 and takes sin(t·π), which
		// peaks at midday and is 0 outside daylight. The next line flattens this into a plateau
		// and dims the peak: lightIntensity = 1 gives (1-0)·(1-0.8) = 0.2.
		float lightIntensity = Mathf.Sin(Mathf.Clamp01((sky.Cycle.Hour - sky.SunriseTime) / (sky.SunsetTime - sky.SunriseTime)) * 3.14f);
		lightIntensity = (1f - Mathf.Pow(1f - lightIntensity, 10f)) * (1f - lightIntensity * 0.8f);
		// The sun yaw is passed as a 0..1 fraction of a full turn.
		overworldCloudsMPB.SetFloat(lightDirectionPropertyID, sky.Components.SunTransform.rotation.eulerAngles.y / 360f);
		overworldCloudsMPB.SetFloat(lightIntensityPropertyID, lightIntensity);
		overworldCloudsMPB.SetColor(lightColorPropertyID, TOD_Sky.Instance.LightColor);
		overworldCloudsMPB.SetVector(noiseOffsetPropertyID, windOffset);
		overworldCloudsRenderer.SetPropertyBlock(overworldCloudsMPB);
	}

	/// <summary>
	/// Above the cloud layer the camera sample reads black, which yields zero precipitation.
	/// Intensity moves on unscaled time, so it keeps easing while the game is paused.
	/// </summary>
	private void OnUpdateOverworld()
	{
		Color cameraWeather = GetWeatherAtCamera(checkHeight: true);
		float precipitationIntensity = GetPrecipitationIntensity(cameraWeather, scaled: true);
		Vector3 position = mainCamera.transform.position;
		Vector3 groundPoint = position;
		// Temperature is judged at the ground under the camera: the ray goes up to 2000 units down
		// against environment geometry. If nothing is hit, the camera height is used instead.
		if (OverworldSceneHelper.IsActive() && Physics.Raycast(new Ray(position, Vector3.down), out var hitInfo, 2000f, PhantomBrigade.LayerMasks.environmentMask))
		{
			groundPoint = hitInfo.point;
		}
		if (temperatureFromAltitude)
		{
			float snowAltitudeCamera = DataShortcuts.overworld.snowAltitudeCamera;
			// Temperature is binary here: −1 at or above the snow altitude and 1 below it.
			temperature = ((groundPoint.y >= snowAltitudeCamera) ? (-1f) : 1f);
			OverworldEntity playerBaseOverworld = PhantomBrigade.IDUtility.playerBaseOverworld;
			if (playerBaseOverworld != null)
			{
				temperatureCrawler = ((playerBaseOverworld.position.v.y >= snowAltitudeCamera) ? (-1f) : 1f);
			}
		}
		precIntensityTarget = precipitationIntensity;
		precIntensity = Mathf.MoveTowards(precIntensity, precIntensityTarget, precIntensitySpeed * Time.unscaledDeltaTime);
		PostprocessingHelper.SetRainTarget(precIntensity);
		Shader.SetGlobalFloat(rainIntensityPropertyID, precIntensity);
		UpdatePrecipitationManager(precIntensity, precDropCountMultOverworld);
	}

	/// <summary>
	/// Splits the clamped intensity entirely into rain when temperature is above 0, and entirely
	/// into snow otherwise. A temperature of exactly 0 counts as snow. The particle counts are
	/// scaled by the multiplier for the current state. The manager is enabled only while there is
	/// some precipitation.
	/// </summary>
	private void UpdatePrecipitationManager(float intensity, float particleCountMultiplier)
	{
		intensity = Mathf.Clamp01(intensity);
		float rainShare = ((temperature > 0f) ? 1 : 0);
		float snowShare = ((temperature > 0f) ? 0 : 1);
		float rainIntensity = intensity * rainShare;
		float snowIntensity = intensity * snowShare;
		precRainIntensityMixed = rainIntensity;
		precSnowIntensityMixed = snowIntensity;
		bool hasRain = rainIntensity > 0f;
		bool hasSnow = snowIntensity > 0f;
		bool hasPrecipitation = hasRain || hasSnow;
		if (precipitationManager.enabled != hasPrecipitation)
		{
			precipitationManager.enabled = hasPrecipitation;
			// The frame on which precipitation switches off still requests an atmosphere render.
			if (!hasPrecipitation)
			{
				grabTextureUpdateRequired = true;
			}
		}
		precipitationManager.rain.amount = rainIntensity * particleCountMultiplier;
		precipitationManager.snow.amount = snowIntensity * particleCountMultiplier;
		if (hasPrecipitation)
		{
			precipitationManager.windYRotation = windZone.transform.localRotation.eulerAngles.y;
			precipitationManager.windStrength = windZone.windMain;
			precipitationManager.UpdateFrame();
			grabTextureUpdateRequired = true;
		}
		// Combat materials receive the rain and snow values whenever a material helper exists,
		// whatever the game state.
		CombatMaterialHelper combatMaterialHelper = CombatSceneHelper.ins.materialHelper;
		if (combatMaterialHelper != null)
		{
			combatMaterialHelper.rainIntensity = rainIntensity;
			combatMaterialHelper.snowFallIntensity = snowIntensity;
			combatMaterialHelper.ApplyGlobals();
		}
	}

	/// <summary>
	/// Indoors, or inside the virtual environment, precipitation fades to 0 at 3 units per second.
	/// Otherwise it fades toward the target that ResetAtmosphere set from the player weather.
	/// </summary>
	private void OnUpdateBase()
	{
		float targetIntensity = ((!HQHelperCameras.IsInteriorCamera()) ? precIntensityTarget : 0f);
		if (HQHelperRoot.ins.IsVirtualEnvironment())
		{
			targetIntensity = 0f;
		}
		precIntensity = Mathf.MoveTowards(precIntensity, targetIntensity, 3f * Time.unscaledDeltaTime);
		PostprocessingHelper.SetRainTarget(precIntensity);
		Shader.SetGlobalFloat(rainIntensityPropertyID, precIntensity * precDropCountMultCrawler);
		UpdatePrecipitationManager(precIntensity, precDropCountMultCrawler);
	}

	/// <summary>
	/// Combat intensity eases on scaled time, so it freezes while time is stopped. The audio
	/// parameter is sent only when the value has changed noticeably.
	/// </summary>
	private void OnUpdateCombat()
	{
		combatIntensity = Mathf.MoveTowards(combatIntensity, combatIntensityTarget, combatIntensitySpeed * Time.deltaTime);
		PostprocessingHelper.SetCombatIntensityTarget(combatIntensity);
		if (!UtilityMath.RoughlyEqual(combatIntensityAudioLast, combatIntensity))
		{
			combatIntensityAudioLast = combatIntensity;
			PhantomBrigade.AudioUtility.CreateAudioSyncUpdate("smoke_strength", combatIntensity);
		}
		if (combatIntensity >= minCombatIntensityForEmbers)
		{
			if (minCombatIntensityForEmbers > 0f)
			{
				// Ember emission ramps from 0 at the threshold. With a threshold of 0.5, an
				// intensity of 0.75 gives (0.75 − 0.5) / 0.5 = 0.5, and an intensity of 1 gives 1.
				emberEmission.rateOverTimeMultiplier = Mathf.Max((combatIntensity - minCombatIntensityForEmbers) / minCombatIntensityForEmbers, 0f);
			}
			else
			{
				emberEmission.rateOverTimeMultiplier = combatIntensity;
			}
			// While time runs, the ember particles are copied every frame. When timeScale is 0, a
			// copy happens only if none has been made yet.
			if (Time.timeScale > 0f || !copiedLastStep)
			{
				referenceSystem.GetParticles(particleBuffer, particlesToAllocate);
				foreach (ParticleSystem childSystem in childSystems)
				{
					childSystem.SetParticles(particleBuffer, particlesToAllocate);
				}
				copiedLastStep = true;
			}
			// Snaps the cell container to the nearest multiple of cellSize around the camera. With
			// cellSize 25, x = 40 becomes floor(52.5 / 25) × 25 = 50, and x = 10 becomes
			// floor(22.5 / 25) × 25 = 0.
			Vector3 cellPosition = mainCamera.transform.position + new Vector3(cellSize / 2f, cellSize / 2f, cellSize / 2f);
			cellPosition = new Vector3(Mathf.Floor(cellPosition.x / cellSize), Mathf.Floor(cellPosition.y / cellSize), Mathf.Floor(cellPosition.z / cellSize)) * cellSize;
			cellContainer.transform.position = cellPosition;
			grabTextureUpdateRequired = true;
		}
		else
		{
			emberEmission.rateOverTimeMultiplier = 0f;
		}
		PostprocessingHelper.SetRainTarget(precIntensity);
		UpdatePrecipitationManager(precIntensity, precDropCountMultCombat);
	}

	/// <summary>
	/// Only runs when skyAdjusted is set. Outside combat the minimum values are used. In combat
	/// each value is lerped by the larger of precipitation and combat intensity. For example, with
	/// precIntensity 0.3 and combatIntensity 0.6, t is 0.6, so the default softness becomes 0.5 +
	/// 0.6 × 2.5 = 2.0 and coverage becomes 0.2 + 0.6 × 0.6 = 0.56.
	/// </summary>
	private void SyncSky()
	{
		if (!skyAdjusted)
		{
			return;
		}
		float shadowSoftness = skyShadowSoftnessMin;
		float fogginess = skyFogginessMin;
		float cloudCoverage = skyCloudCoverageMin;
		if (PhantomBrigade.IDUtility.IsGameState("combat"))
		{
			float t = Mathf.Clamp01(Mathf.Max(precIntensity, combatIntensity));
			shadowSoftness = Mathf.Lerp(skyShadowSoftnessMin, skyShadowSoftnessMax, t);
			fogginess = Mathf.Lerp(skyFogginessMin, skyFogginessMax, t);
			cloudCoverage = Mathf.Lerp(skyCloudCoverageMin, skyCloudCoverageMax, t);
		}
		if (skyLightShadowComponent != null)
		{
			skyLightShadowComponent.NGSS_SHADOWS_SOFTNESS = shadowSoftness;
		}
		TOD_Sky sky = TOD_Sky.Instance;
		sky.Atmosphere.Fogginess = fogginess;
		sky.Clouds.Coverage = cloudCoverage;
	}

	/// <summary>
	/// Sends the rain start and stop events only on transitions, and the strength parameter only
	/// when it changes. Passing checkDifference false resends everything, as ResetAtmosphere does
	/// after a state change.
	/// </summary>
	private void SyncAudio(bool checkDifference = true)
	{
		if (precipitationManager.enabled && precipitationManager.rain.amount > 0f)
		{
			if (!checkDifference || !audioAmbientRainOngoingLast)
			{
				audioAmbientRainOngoingLast = true;
				PhantomBrigade.AudioUtility.CreateAudioEvent("ambience_rain");
			}
			float rainIntensity = Mathf.Clamp01(precIntensity);
			if (!checkDifference || !UtilityMath.RoughlyEqual(audioAmbientRainIntensityLast, rainIntensity))
			{
				audioAmbientRainIntensityLast = rainIntensity;
				PhantomBrigade.AudioUtility.CreateAudioSyncUpdate("rain_strength", rainIntensity);
			}
		}
		else if (!checkDifference || audioAmbientRainOngoingLast)
		{
			audioAmbientRainOngoingLast = false;
			PhantomBrigade.AudioUtility.CreateAudioEvent("ambience_rain_stop");
		}
	}

	/// <summary>
	/// Draws the 3×3×3 block of cells around the container in translucent blue and outlines the
	/// centre cell in green.
	/// </summary>
	private void OnDrawGizmosSelected()
	{
		Gizmos.color = new Color(0f, 0f, 1f, 0.5f);
		Vector3 cubeSize = new Vector3(cellSize, cellSize, cellSize);
		Vector3 position = cellContainer.transform.position;
		for (int i = -1; i <= 1; i++)
		{
			for (int j = -1; j <= 1; j++)
			{
				for (int k = -1; k <= 1; k++)
				{
					Gizmos.DrawWireCube(new Vector3((float)i * cellSize, (float)j * cellSize, (float)k * cellSize) + position, cubeSize);
				}
			}
		}
		Gizmos.color = new Color(0f, 1f, 0f);
		Gizmos.DrawWireCube(position, new Vector3(cellSize, cellSize, cellSize));
	}

	/// <summary>
	/// Zeroes the global rain value so shaders do not keep showing rain once this object is gone.
	/// </summary>
	private void OnDestroy()
	{
		if (initialized)
		{
			Shader.SetGlobalFloat(rainIntensityPropertyID, 0f);
			ComputeTeardown();
		}
	}

	public static void OnWorldGenerationSeed(int worldGenerationSeed)
	{
		if (!initialized || instance == null)
		{
			UnityEngine.Debug.LogWarning("Weather manager not initialized or has no singleton, can't respond to world gen seed change");
			return;
		}
		// The seed is divided by one million before it reaches the shader, so 123456789 becomes
		// about 123.46.
		float campaignSeed = (float)worldGenerationSeed / 1000000f;
		instance.weatherTextureMatVirtual.SetFloat("_CampaignSeed", campaignSeed);
	}

	public void OnProvinceCurrentChange(bool warInProgress)
	{
		if (!initialized || instance == null)
		{
			UnityEngine.Debug.LogWarning("Weather manager not initialized or has no singleton, can't respond to province change");
		}
		else
		{
			instance.SetWarState(warInProgress);
		}
	}

	public static void OnGameStateChange(string gameState)
	{
		if (!initialized || instance == null)
		{
			UnityEngine.Debug.LogWarning("Weather manager not initialized or has no singleton, can't respond to game state change");
			return;
		}
		TOD_Sky.Instance.OnGameStateChange(gameState);
		instance.ResetAtmosphere();
	}

	/// <summary>
	/// Directions are stored as forward vectors rather than quaternions. Returns null when there is
	/// no initialised instance.
	/// </summary>
	public static DataBlockSavedWeather GetSavedState()
	{
		if (!initialized || instance == null)
		{
			UnityEngine.Debug.LogWarning("Weather manager not initialized or has no singleton, can't return saved weather state");
			return null;
		}
		return new DataBlockSavedWeather
		{
			windOffset = instance.windOffset,
			windChangeProgress = instance.windChangeProgress,
			windChangeTarget = instance.windChangeTarget,
			windDirection = instance.windDirection * Vector3.forward,
			windDirectionTarget = instance.windDirectionTarget * Vector3.forward,
			windIntensity = instance.windIntensity,
			windPerlin = instance.windPerlin
		};
	}

	public static void ApplySavedState(DataBlockSavedWeather s)
	{
		if (!initialized || instance == null)
		{
			UnityEngine.Debug.LogWarning("Weather manager not initialized or has no singleton, can't apply saved weather state");
			return;
		}
		instance.windOffset = s.windOffset;
		instance.windChangeProgress = s.windChangeProgress;
		instance.windChangeTarget = s.windChangeTarget;
		// LookRotation rebuilds the rotation from the forward vector. This recovers the pure yaw
		// rotations that the wind code produces.
		instance.windDirection = Quaternion.LookRotation(s.windDirection);
		instance.windDirectionTarget = Quaternion.LookRotation(s.windDirectionTarget);
		instance.windIntensity = s.windIntensity;
		instance.windPerlin = s.windPerlin;
		// Running one wind step pushes the restored offsets to the materials. The step advances
		// the wind by a single simulation delta if overworld time exists. ResetAtmosphere then
		// reconfigures precipitation for the current state.
		instance.OnSimulationTimeOverworld();
		instance.ResetAtmosphere();
	}

	/// <summary>
	/// Clears combat intensity and the camera effect. It then shows or hides the clouds, embers and
	/// cell grid for the current game state and sets the rain speed, size and count multiplier for
	/// that state. The precipitation target comes from the player weather colour, or black when
	/// there is none, which gives a target of 0. Finally it refreshes war visuals, renders the
	/// atmosphere camera once and forces audio to resync.
	/// </summary>
	public void ResetAtmosphere()
	{
		destructionCount = 0;
		combatIntensity = 0f;
		combatIntensityTarget = 0f;
		precipitationManager.windStrength = windZone.windMain;
		precipitationManager.windYRotation = windZone.transform.localRotation.eulerAngles.y;
		emberEmission.rateOverTimeMultiplier = 0f;
		OverworldContext overworld = Contexts.sharedInstance.overworld;
		float precipitationIntensityFromColor = GetPrecipitationIntensityFromColor(overworld.hasPlayerWeather ? overworld.playerWeather.c : Color.black, scaled: true);
		PostprocessingHelper.SetCombatIntensityTarget(0f);
		RemoveCameraFX();
		if (PhantomBrigade.IDUtility.IsGameState("combat"))
		{
			if (!overrideWeather)
			{
				// Combat and the base crawler start at the precipitation sampled at the crawler,
				// unless weather is overridden.
				precIntensity = GetPrecipitationIntensity(GetWeatherAtCrawler());
			}
			overworldClouds.SetActive(value: false);
			overworldCloudsVisualization.SetActive(value: false);
			referenceSystem.gameObject.SetActive(value: true);
			cellContainer.SetActive(value: true);
			PostprocessingHelper.SetRainTarget(precIntensity);
			precipitationManager.rain.fallSpeed = rainFallSpeedCombat;
			precipitationManager.rain.sizeRange.y = rainSizeCombat;
			precIntensityTarget = precipitationIntensityFromColor;
			UpdatePrecipitationManager(precIntensity, precDropCountMultCombat);
		}
		else if (PhantomBrigade.IDUtility.IsGameState("overworld"))
		{
			Color cameraWeather = GetWeatherAtCamera(checkHeight: true);
			float precipitationIntensity = GetPrecipitationIntensity(cameraWeather);
			overworldClouds.SetActive(value: true);
			overworldCloudsVisualization.SetActive(value: true);
			referenceSystem.gameObject.SetActive(value: false);
			cellContainer.SetActive(value: false);
			precipitationManager.rain.fallSpeed = rainFallSpeedOverworld;
			precipitationManager.rain.sizeRange.y = rainSizeOverworld;
			precIntensityTarget = precipitationIntensityFromColor;
			// In the overworld the camera sample is applied directly, and the handler then eases
			// precIntensity toward it.
			UpdatePrecipitationManager(precipitationIntensity, precDropCountMultOverworld);
		}
		else if (PhantomBrigade.IDUtility.IsGameState("basecrawler"))
		{
			if (!overrideWeather)
			{
				precIntensity = GetPrecipitationIntensity(GetWeatherAtCrawler());
			}
			overworldClouds.SetActive(value: false);
			overworldCloudsVisualization.SetActive(value: false);
			PostprocessingHelper.SetRainTarget(precIntensity);
			Shader.SetGlobalFloat(rainIntensityPropertyID, precIntensity);
			precipitationManager.rain.fallSpeed = rainFallSpeedCrawler;
			precipitationManager.rain.sizeRange.y = rainSizeCrawler;
			precIntensityTarget = precipitationIntensityFromColor;
			UpdatePrecipitationManager(precIntensity, precDropCountMultCrawler);
		}
		else if (PhantomBrigade.IDUtility.IsGameState("mainmenu"))
		{
			overworldClouds.SetActive(value: false);
			overworldCloudsVisualization.SetActive(value: false);
			// The main menu forces precipitation off entirely.
			precIntensity = (precIntensityTarget = 0f);
			Shader.SetGlobalFloat(rainIntensityPropertyID, precIntensity);
			precipitationManager.enabled = false;
			UpdatePrecipitationManager(0f, 0f);
		}
		UpdateWarState();
		atmosphereCamera.Render();
		SyncAudio(checkDifference: false);
	}

	public Color GetWeatherAtCrawler()
	{
		return weatherAtCrawler;
	}

	/// <summary>
	/// With checkHeight set, a camera above the overworld cloud object returns black, which means
	/// no precipitation.
	/// </summary>
	public Color GetWeatherAtCamera(bool checkHeight = false)
	{
		Vector3 position = mainCamera.transform.position;
		if (checkHeight && position.y > overworldClouds.transform.position.y)
		{
			return Color.black;
		}
		return weatherAtCamera;
	}

	public float GetPrecipitationIntensity()
	{
		return precIntensity;
	}

	/// <summary>
	/// Precipitation is read from the blue channel. In scaled mode only values above 0.5 count, and
	/// they are stretched to 0..1: blue 0.75 gives (0.75 − 0.5) × 2 = 0.5, and any blue of 0.5 or
	/// less gives 0.
	/// </summary>
	public static float GetPrecipitationIntensityFromColor(Color weatherColor, bool scaled = true)
	{
		if (!scaled)
		{
			return weatherColor.b;
		}
		return Mathf.Clamp01(weatherColor.b - 0.5f) * 2f;
	}

	/// <summary>
	/// Same mapping as GetPrecipitationIntensityFromColor, except that an active override returns
	/// the current precIntensity instead of reading the colour.
	/// </summary>
	public float GetPrecipitationIntensity(Color weatherColor, bool scaled = true)
	{
		if (overrideWeather)
		{
			return precIntensity;
		}
		if (scaled)
		{
			return Mathf.Clamp01(weatherColor.b - 0.5f) * 2f;
		}
		return weatherColor.b;
	}

	/// <summary>
	/// The value is always stored. Unit rain audio is refreshed only in combat while the override
	/// is on, and only for units that are not hidden and have a view.
	/// </summary>
	public void SetPrecipitationIntensity(float precIntensityNew)
	{
		precIntensity = precIntensityNew;
		if (!PhantomBrigade.IDUtility.IsGameState("combat") || !overrideWeather)
		{
			return;
		}
		IGroup<CombatEntity> group = Contexts.sharedInstance.combat.GetGroup(CombatMatcher.AllOf(CombatMatcher.UnitTag));
		foreach (CombatEntity item in group.GetEntities())
		{
			if (!item.isHidden && item.hasCombatView && item.combatView.view != null)
			{
				item.combatView.view.RefreshRainAudio();
			}
		}
	}

	public void SetOverrideWeather(bool overrideWeather)
	{
		this.overrideWeather = overrideWeather;
	}

	public bool GetOverrideWeather()
	{
		return overrideWeather;
	}

	/// <summary>
	/// Only one camera effect is active at a time: the previous one is deactivated before the new
	/// one is turned on.
	/// </summary>
	public void SetCameraFX(GameObject thisFX)
	{
		RemoveCameraFX();
		cameraFX = thisFX;
		cameraFX.SetActive(value: true);
	}

	public void RemoveCameraFX()
	{
		if (cameraFX != null)
		{
			cameraFX.SetActive(value: false);
		}
		cameraFX = null;
	}

	/// <summary>
	/// The destruction count is remapped through the combat area's destructionMapping, or (0, 2000,
	/// 0, 1) when the area has no atmosphere settings. The result is clamped to 0..1. Nothing
	/// changes when no combat area entry is found. With instant set, the smoothing in
	/// OnUpdateCombat is skipped.
	/// </summary>
	public void UpdateDestructionCount(int newCount, bool instant)
	{
		destructionCount = newCount;
		PersistentContext persistent = Contexts.sharedInstance.persistent;
		DataContainerCombatArea entry = PhantomBrigade.Data.DataMultiLinker<DataContainerCombatArea>.GetEntry(persistent.hasCombatAreaKey ? persistent.combatAreaKey.s : null);
		if (entry != null)
		{
			Vector4 destructionMapping = ((entry.atmosphereProc != null) ? entry.atmosphereProc.destructionMapping : new Vector4(0f, 2000f, 0f, 1f));
			combatIntensityTarget = UtilityMath.RemapToRange(newCount, destructionMapping.x, destructionMapping.y, destructionMapping.z, destructionMapping.w);
			combatIntensityTarget = Mathf.Clamp01(combatIntensityTarget);
			if (instant)
			{
				combatIntensity = combatIntensityTarget;
			}
		}
	}

	public void SetWarState(bool newIsWarActive)
	{
		isWarActive = false;
		warIntensity = 0f;
		UpdateWarState();
	}

	/// <summary>
	/// Escalation is passed on only in combat or at the base crawler. The war effect objects are
	/// shown only in the matching state. At the base, the stationary or moving horizon variant is
	/// chosen from the crawler's last movement flag. The sky clouds and billboards are hidden while
	/// war is active.
	/// </summary>
	public void UpdateWarState()
	{
		bool isCombat = PhantomBrigade.IDUtility.IsGameState("combat");
		bool isOverworld = PhantomBrigade.IDUtility.IsGameState("overworld");
		bool isBaseCrawler = PhantomBrigade.IDUtility.IsGameState("basecrawler");
		float warEscalation = ((isCombat || isBaseCrawler) ? warIntensity : 0f);
		float warTarget = (isWarActive ? 1 : 0);
		if (crawlerVisuals == null)
		{
			crawlerVisuals = HQHelperRoot.ins.helperVehicleVisuals;
		}
		if (warVFXCombatHorizon != null)
		{
			warVFXCombatHorizon.SetActive(isWarActive && isCombat);
		}
		crawlerVisuals.warVFXObjects.SetActive(isWarActive && isBaseCrawler);
		if (isBaseCrawler)
		{
			if (isWarActive)
			{
				crawlerVisuals.horizonStationary.gameObject.SetActive(!crawlerVisuals.movementUsedLast);
				crawlerVisuals.horizonMoving.gameObject.SetActive(crawlerVisuals.movementUsedLast);
				crawlerVisuals.warStateObjectsStationary.SetActive(!crawlerVisuals.movementUsedLast);
				crawlerVisuals.warStateObjectsMoving.SetActive(crawlerVisuals.movementUsedLast);
			}
			crawlerVisuals.UpdateMechKeyLights(warEscalation);
		}
		PostprocessingHelper.SetWarTarget(warTarget, instant: false);
		if (TOD_Sky.Instance != null)
		{
			TOD_Sky.Instance.warEscalation = warEscalation;
			TOD_Sky.Instance.UpdateShaderProperties();
			TOD_Sky.Instance.Components.Clouds.SetActive(!isWarActive);
			TOD_Sky.Instance.Components.Billboards.SetActive(!isWarActive);
		}
	}
}
