/*
 * Profiles visual effects one asset at a time. Start queues the AssetLinker components found under
 * the pool container and can open a CSV file. Update then steps a state machine through Idle,
 * Pregather, Baseline and Test for each queued asset. For each asset it spawns instances, samples
 * draw calls and main and render thread times through profiler recorders over a baseline window
 * and then a test window, shows them on a text label and writes one summary line. Advance moves on
 * to the next asset or to Complete, and with loop set, Update calls Start again.
 */
using System.Collections.Generic;
using System.Diagnostics;
using TMPro;
using Unity.Profiling;
using UnityEngine;

using Debug = UnityEngine.Debug;
using System;
using System.IO;
using PhantomBrigade.Data;
using System.Linq;

public class VFXProfiler : MonoBehaviour
{
    /// <summary>
    /// Wraps one profiler recorder for a named stat and keeps the values gathered in the baseline
    /// and test phases, reducing them to single figures on Stop.
    /// </summary>
    [Serializable]
    public class Profiler
    {
        public string statName;
        public ProfilerRecorder recorder;

        [Header("Results")]
        public List<long> baselineData = new List<long>();
        public List<long> testData = new List<long>();
        public long baselinePeak;
        public long testingPeak;
        public long deltaPeak;

        public Profiler(ProfilerCategory category, string statName)
        {
            this.statName = statName;
            // Capacity is one sample and all samples of a frame are summed, so LastValue is the
            // total for the last frame.
            recorder = ProfilerRecorder.StartNew(category, statName, 1, ProfilerRecorderOptions.WrapAroundWhenCapacityReached | ProfilerRecorderOptions.SumAllSamplesInFrame);
        }

        /// <summary>
        /// A reading below 1 counts as none: nothing is stored and -1 is returned, which then shows
        /// on the stat text. Other states than Baseline and Test store nothing but still return the
        /// value.
        /// </summary>
        public long CaptureNewValue(ProfilerState state)
        {
            if (recorder.LastValue < 1)
            {
                return -1;
            }
            switch (state)
            {
                case ProfilerState.Baseline:
                    this.baselineData.Add(recorder.LastValue);
                    break;
                case ProfilerState.Test:
                    this.testData.Add(recorder.LastValue);
                    break;
            }
            return recorder.LastValue;
        }
        /// <summary>
        /// Percentile with 0 takes index 0 of the sorted list, so baselinePeak is the smallest
        /// baseline value and the thread timers get the same for test data, while draw calls take
        /// the largest test value. Max throws if no test value was captured. The recorder is
        /// disposed here, so the Profiler can't sample again.
        /// </summary>
        public void Stop()
        {
            baselinePeak = Percentile(this.baselineData, 0f);
            if(statName == "Main Thread" || statName == "Render Thread")
            {
                testingPeak = Percentile(this.testData, 0f);
            } else
            {
                testData.Sort();
                testingPeak = testData.Max();
            }
            recorder.Dispose();
        }
        /// <summary>
        /// Only test values are read here; an empty list gives 0.
        /// </summary>
        public long GetLastValue()
        {
            if(testData.Count <= 0)
            {
                return 0;
            }
            return testData[testData.Count - 1];
        }
    }

    /// <summary>
    /// Loading is the default value, so Update does nothing until Start has moved the state to
    /// Idle.
    /// </summary>
    public enum ProfilerState { Loading, Idle, Pregather, Baseline, Test, Complete};

	public bool runOnStart;
	public bool loop = true;
    public bool saveCSV;
	public bool skipAssetsWithoutRootParticleSystems = true;
	public float secondsToGatherBaseline = 2f;
	/// <summary>
	/// Overwritten by a pool lifetime and kept afterwards, so an asset without a used lifetime
	/// reuses the previous asset's length.
	/// </summary>
	private float secondsToTest = 5f;
    public bool forceResimulate = true;
    public Camera camera;

    public TextMeshProUGUI statText;
    public GameObject AssetPoolContainer;

    public Dictionary<string, Profiler> profilers;

    private ParticleSystem[] particleSystems;
    /// <summary>
    /// -1 means not yet taken; it is read only once a value of at least 1 is seen.
    /// </summary>
    private long sceneDrawCallBaseline = -1L;
    private float preloadTime = 10000f;
    
    private ProfilerState state;
    private float currentTime;
    
    private Queue<AssetLinker> assetTestingQueue = new Queue<AssetLinker>();
    private bool cleanWhenComplete;
    private string setName;
    private StreamWriter writer;
    /// <summary>
    /// Render thread values whose 99th percentile goes to the screen and the CSV; replaced with an
    /// empty list at the start of each test window.
    /// </summary>
    private List<long> cachedValues;
    private List<AssetLinker> currentAssets;
    private DataContainerAssetPool pool;

	void Start ()
	{
		// With runOnStart off the state stays Loading and nothing is profiled.
		if (!runOnStart)
			return;

        // Prepare file
        if(saveCSV)
        {
            // The timestamp in the name keeps runs apart, and AutoFlush pushes each summary line
            // to disk as it is written.
            writer = new StreamWriter("/VFXProfile_" + DateTime.Now.ToString("yyyy-MM-dd hh.mm.ss") + ".csv");
            writer.AutoFlush = true;
            writer.Write("Asset, Length, Render Time (99th%)\n");
        }

        // Asset collection
        Debug.Log("Collecting assets");
		// The container is active only while its linkers are collected, because
		// GetComponentsInChildren skips inactive objects by default.
		AssetPoolContainer.SetActive(true);
        AssetLinker[] assets = AssetPoolContainer.GetComponentsInChildren<AssetLinker>();

        foreach (var asset in assets)
        {
            this.assetTestingQueue.Enqueue(asset);
        }
        Debug.Log("Found " + assetTestingQueue.Count + " assets");
        AssetPoolContainer.SetActive(false);
		state = ProfilerState.Idle;
	}
    void ResetProfilers()
    {
		// New recorders are made for every asset, since Stop disposes the previous ones.
		this.profilers = new Dictionary<string, Profiler>()
        {
            { "Draw Calls Count", new Profiler(ProfilerCategory.Render, "Draw Calls Count") },
            { "Main Thread", new Profiler(ProfilerCategory.Internal, "Main Thread") },
            { "Render Thread", new Profiler(ProfilerCategory.Internal, "Render Thread") },
        };
    }
    /// <summary>
    /// Each frame takes at most one step of the state machine.
    /// </summary>
    void Update()
    {
        if(state == ProfilerState.Complete && loop)
        {
            this.Start();
            return;
        }
        if (state == ProfilerState.Loading || state == ProfilerState.Complete)
            return;

        // Next set
        if(state == ProfilerState.Idle)
        {
            ResetProfilers();
            Debug.Log("Grabbing next asset (" + setName + ")");
            state = ProfilerState.Pregather;
        }
        // Spawn object
        else if(state == ProfilerState.Pregather)
        {
            if(sceneDrawCallBaseline < 1) 
            {
                sceneDrawCallBaseline = profilers["Draw Calls Count"].GetLastValue();
            }
            // Advance returns to Idle only while the queue still holds assets.
            AssetLinker asset = assetTestingQueue.Dequeue();
            if(skipAssetsWithoutRootParticleSystems && asset.particleSystem == null)
            {
                this.Advance();
                return;
            }
            setName = asset.gameObject.name;
            pool = asset.GetPoolEntry();
            // A used pool lifetime sets the test length, and -1 falls back to 5 seconds.
            if (pool != null && pool.lifetimeUsed)
            {
                this.secondsToTest = pool.lifetime;
            }
            if(secondsToTest == -1)
            {
                this.secondsToTest = 5f;
            }
            currentTime = 0;
            currentAssets = asset.Spawn256();
            if(!forceResimulate)
            {
                // Only needed without forced resimulation, where these systems are played once at
                // the start of the test window.
                particleSystems = GetComponentsInChildren<ParticleSystem>();
            }
            Debug.Log("Profiling baseline");
            
            state = ProfilerState.Baseline;
        }
        // Gather data
        else
        {
            // The clock moves a fixed 0.03 per frame, not real time: a 2 second baseline lasts 67
            // frames (67 × 0.03 = 2.01), and a 5 second test lasts about 167 more.
            currentTime += 0.03f;
            if (currentTime < secondsToGatherBaseline)
            {
                state = ProfilerState.Baseline;
            }
            else if (currentTime < secondsToGatherBaseline + secondsToTest)
            {
                // The first frame of the test window only resets the cache and switches state,
                // then returns before any value is captured.
                if (state == ProfilerState.Baseline)
                {
                    cachedValues = new List<long>();
					// This matches the only case where particleSystems was filled in Pregather.
					if(!skipAssetsWithoutRootParticleSystems && !forceResimulate && particleSystems.Length > 0)
					{
						Debug.Log("Firing particle systems");
						foreach (ParticleSystem ps in particleSystems)
						{
							ps.Play();
						}
					}
                    Debug.Log("Profiling VFX");
                    state = ProfilerState.Test;
                    return;
                }
                else
                {
                    if (forceResimulate && skipAssetsWithoutRootParticleSystems)
                    {
                        foreach(var asset in currentAssets)
                        {
                            if(asset.particleSystem != null)
                            {
                                // Restarting and simulating to the elapsed test time each frame
                                // ties the effect's state to the fixed clock rather than to real
                                // playback.
                                asset.particleSystem.Simulate(currentTime - secondsToGatherBaseline, true, true);
                            }
                        }
                    }
                }
            }
            else
            {
                Debug.Log("Complete");
                StopAndExportSummary();
				// Every child of this object is destroyed before the next asset.
				for(int i = transform.childCount-1; i >= 0; --i)
				{
				    Destroy(transform.GetChild(i).gameObject);
				}
                this.Advance();
                return;
            }

            // The label shows the asset name, the test length, one value per profiler (-1 for no
            // reading) and then the 99th percentile render time.
            this.statText.text = setName + "\n";
            this.statText.text += secondsToTest + "\n";
            foreach (Profiler profiler in profilers.Values)
            {
                this.statText.text += profiler.CaptureNewValue(state) + "\n";
            }
            // During a baseline, cachedValues is still null on the first asset or the previous
            // asset's list afterwards, so the empty catch absorbs a failed Add, and only test
            // values reach the summary.
            try
            {
                cachedValues.Add(profilers["Render Thread"].GetLastValue());
                // Dividing by 1,000,000 turns the recorder's nanosecond timings into milliseconds.
                this.statText.text += (Percentile(cachedValues, 0.99f) / 1000000f).ToString();
            }
            catch { }
        }
    }
    
    private void Advance()
    {
        if(assetTestingQueue.Count > 0)
        {
            state = ProfilerState.Idle;
        } 
        else 
        {
            if(saveCSV)
            {
                // The writer is closed only once the queue is empty.
                writer.Close();
            }
            state = ProfilerState.Complete;
        }
    }
    /// <summary>
    /// Sorts the caller's list in place and picks index (int)(percentile × (Count − 1)); 200 values
    /// at 0.99 give 0.99 × 199 = 197.01, so index 197. An empty list hits index 0, throws and
    /// yields 0.
    /// </summary>
    static long Percentile(List<long> seq, float percentile)
    {
        seq.Sort();
        int N = (int)(percentile * (seq.Count - 1));
        try
        {
            return seq[N < 0 ? 0 : N];
        } 
        catch
        {
            return 0;
        }
    }

    void StopAndExportSummary()
    {
        foreach (var profiler in profilers.Values)
        {
            // Stopping disposes every recorder, so this runs once per asset.
            profiler.Stop();
        }
        // Length reads n/a unless the asset has a pool entry whose lifetime was used, and
        // the render column matches the on-screen 99th percentile.
        string line = setName + ", " + (pool != null && pool.lifetimeUsed ? secondsToTest.ToString() : "n/a") +  ", ";
        line += (Percentile(cachedValues, 0.99f) / 1000000f).ToString();
        line += "\n";
        if(saveCSV)
        {
            writer.Write(line);
        }
    }

	/// <summary>
	/// Plays every ParticleSystem in this object's hierarchy.
	/// </summary>
	public void FireAllSystems()
	{
		foreach (var ps in GetComponentsInChildren<ParticleSystem>())
		{ 
			ps.Play();
		}
	}
}
