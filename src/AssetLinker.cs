using System.Collections.Generic;
using Ara;
using PhantomBrigade.Combat.Components;
using PhantomBrigade.Data;
using UnityEngine;

/// <summary>
/// Sits on the root of every pooled asset instance. The pool names each instance after its key,
/// which is how an instance finds its way back. Play and Stop drive the effects it holds; an
/// instance played from a pool with a lifetime goes back on its own once that lifetime is over,
/// unless a status or a replay track holds it (they return it themselves). The last colours
/// applied are kept so that a replay can apply them again.
/// </summary>
public class AssetLinker : MonoBehaviour
{
    public new ParticleSystem particleSystem;
    public AraTrail trail;
    public FXTween fxTween;
    public FXHelperProjectile fxHelperProjectile;
    public FXHelperBeam fxHelperBeam;
    public ProjectileVisualsController projectileVisualsController;

    [System.NonSerialized] public DataBlockFloat01 hueOffsetLast;
    [System.NonSerialized] public DataBlockColorInterpolated colorOverrideLast;

    private DataContainerAssetPool pool;
    private bool playing;
    private float timePlayStart;
    private float timeStopScheduled = -1f;
    private bool clearOnScheduledStop;
    private UnitStatusState statusState;
    private ReplayEntityAsset replayTrack;

    /// <summary>
    /// The pool this instance was checked out from, found by the key it was named after.
    /// </summary>
    public DataContainerAssetPool GetPoolEntry()
    {
        if (pool == null)
            pool = DataMultiLinker<DataContainerAssetPool>.GetEntry(name, false);
        return pool;
    }

    public void Play(bool clearPS = false)
    {
        timeStopScheduled = -1f;
        if (particleSystem != null)
        {
            if (clearPS)
                particleSystem.Clear(true);
            particleSystem.Play(true);
        }

        if (trail != null)
        {
            if (clearPS)
                trail.Clear();
            trail.emit = true;
        }

        playing = true;
        timePlayStart = Time.time;
    }

    /// <summary>
    /// Stops emission now, or after the delay when it is above zero. The instance stays out of
    /// the pool either way.
    /// </summary>
    public void Stop(bool clearPS = false, float delay = 0f)
    {
        if (delay > 0f)
        {
            timeStopScheduled = Time.time + delay;
            clearOnScheduledStop = clearPS;
            return;
        }

        timeStopScheduled = -1f;
        if (particleSystem != null)
            particleSystem.Stop(true, clearPS ? ParticleSystemStopBehavior.StopEmittingAndClear : ParticleSystemStopBehavior.StopEmitting);

        if (trail != null)
        {
            trail.emit = false;
            if (clearPS)
                trail.Clear();
        }

        playing = false;
    }

    /// <summary>
    /// Stops the instance and hands it back to its pool; without a pool it is destroyed.
    /// </summary>
    public void ReturnToPool(bool detach = true)
    {
        Stop();
        statusState = null;
        replayTrack = null;

        var poolEntry = GetPoolEntry();
        if (poolEntry != null)
            poolEntry.ReturnInstance(this, detach, true);
        else
            Destroy(gameObject);
    }

    public void UpdateColors(DataBlockFloat01 hueOffset, DataBlockColorInterpolated colorOverride)
    {
        hueOffsetLast = hueOffset;
        colorOverrideLast = colorOverride;
    }

    public void OnPosition(Vector3 position)
    {
        transform.position = position;
    }

    public void OnRotation(Quaternion rotation)
    {
        transform.rotation = rotation;
    }

    public void OnScale(Vector3 scale)
    {
        transform.localScale = scale;
    }

    /// <summary>
    /// The status owns this instance from now on: its lifetime no longer returns it.
    /// </summary>
    public void SetupForStatus(UnitStatusState state)
    {
        statusState = state;
    }

    /// <summary>
    /// A replay track takes the instance over: emission is halted, since the replay samples the
    /// instance at the times it needs.
    /// </summary>
    public void SetupForReplay(ReplayEntityAsset track)
    {
        Stop(true);
        SetReplayTrackLink(track);
    }

    public void SetReplayTrackLink(ReplayEntityAsset track)
    {
        replayTrack = track;
    }

    /// <summary>
    /// Brings the effects to the state they had timeLocal seconds after they started.
    /// </summary>
    public void SampleForReplay(float timeLocal)
    {
        float time = Mathf.Max(0f, timeLocal);
        if (particleSystem != null)
            particleSystem.Simulate(time, true, true);
        timePlayStart = Time.time - time;
    }

    /// <summary>
    /// Leaves the replay and plays on as if it had been playing for timePlayedIn seconds, so the
    /// pool lifetime counts from the original start.
    /// </summary>
    public void PlayPastReplay(float timePlayedIn)
    {
        replayTrack = null;
        float time = Mathf.Max(0f, timePlayedIn);
        if (particleSystem != null)
        {
            particleSystem.Simulate(time, true, true);
            particleSystem.Play(true);
        }

        if (trail != null)
            trail.emit = true;

        playing = true;
        timePlayStart = Time.time - time;
    }

    /// <summary>
    /// Clones this asset 256 times under the profiler in the scene, for measuring its cost.
    /// </summary>
    public List<AssetLinker> Spawn256()
    {
        const int count = 256;
        const int side = 16;
        const float spacing = 2f;

        var profiler = FindObjectOfType<VFXProfiler>();
        var parent = profiler != null ? profiler.transform : null;
        var origin = parent != null ? parent.position : transform.position;
        var spawned = new List<AssetLinker>(count);
        for (int i = 0; i < count; i++)
        {
            var offset = new Vector3((i % side - side * 0.5f) * spacing, 0f, (i / side - side * 0.5f) * spacing);
            var instance = Instantiate(this, origin + offset, transform.rotation, parent);
            instance.name = name;
            instance.gameObject.SetActive(true);
            spawned.Add(instance);
        }

        return spawned;
    }

    private void Update()
    {
        if (timeStopScheduled >= 0f && Time.time >= timeStopScheduled)
            Stop(clearOnScheduledStop);

        if (!playing || statusState != null || replayTrack != null)
            return;

        var poolEntry = GetPoolEntry();
        if (poolEntry != null && poolEntry.lifetimeUsed && poolEntry.lifetime > 0f && Time.time - timePlayStart >= poolEntry.lifetime)
            ReturnToPool();
    }
}
