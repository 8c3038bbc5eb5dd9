/*
 * Takes a snapshot of a PlayableDirector's track bindings and applies it again later.
 * ExtractBindings records, for each timeline output in order, the binding and the object bound to
 * it at that moment. ApplyBindings needs a prior extract and a track count equal to both saved
 * lists. It binds output track t to saved target t and then rebinds the graph outputs. The lists
 * are not serialized, so the snapshot lasts only in memory.
 */
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

public class TimelineRebindingUtility : MonoBehaviour
{
    [System.NonSerialized] private List<PlayableBinding> bindings;
    /// <summary>
    /// Parallel to bindings: targets[i] is the object that was bound to bindings[i] when extracted.
    /// </summary>
    [System.NonSerialized] private List<Object> targets;

    public void ExtractBindings()
    {
        var director = gameObject.GetComponent<PlayableDirector>();
        var timeline = director != null ? director.playableAsset as TimelineAsset : null;

        if (director == null || timeline == null)
        {
            UnityEngine.Debug.LogWarning($"Can't extract bindings due to director ({director.ToStringNullCheck()}) or timeline ({timeline.ToStringNullCheck()})");
            return;
        }

        if (bindings == null)
            bindings = new List<PlayableBinding>();
        // Cleared on every extract, so a new snapshot replaces the old one instead of appending to
        // it.
        bindings.Clear();

        if (targets == null)
            targets = new List<Object>();
        targets.Clear();

        foreach (var output in timeline.outputs)
        {
            Object objectReal = director.GetGenericBinding(output.sourceObject);
            bindings.Add(output);
            // The target is added even when it is null, so both lists stay the same length and
            // remain paired by index.
            targets.Add(objectReal);
        }
    }

    public void ApplyBindings()
    {
        var director = gameObject.GetComponent<PlayableDirector>();
        var timeline = director != null ? director.playableAsset as TimelineAsset : null;

        if (director == null || timeline == null)
        {
            UnityEngine.Debug.LogWarning($"Can't apply bindings due to director ({director.ToStringNullCheck()}) or timeline ({timeline.ToStringNullCheck()})");
            return;
        }

        if (bindings == null || targets == null)
        {
            UnityEngine.Debug.LogWarning($"Can't apply due to bindings ({bindings.ToStringNullCheck()}) or targets ({targets.ToStringNullCheck()})");
            return;
        }

        // If the timeline has 5 output tracks but only 4 were extracted, nothing is applied,
        // because pairing by index would bind the wrong targets.
        if (timeline.outputTrackCount != bindings.Count || bindings.Count != targets.Count)
        {
            UnityEngine.Debug.LogWarning($"Can't apply due to bindings due to discrepancy between track count ({timeline.outputTrackCount}) and saved binding/target list ({bindings.Count}/{targets.Count})");
            return;
        }

        for (int t = 0, tCount = timeline.outputTrackCount; t < tCount; t++)
        {
            var track = timeline.GetOutputTrack(t);
            var binding = bindings[t];
            var target = targets[t];

            Debug.Log($"{t} | Stream name: {binding.streamName} | Binding: {(binding.sourceObject != null ? binding.sourceObject.name : "null")} | Target: {(target != null ? target.name : "null")}");

            // Pairs by index, relying on GetOutputTrack(t) matching the t-th output listed during
            // the extract.
            director.SetGenericBinding(track, target);
        }
        // Pushes the new bindings into the graph that is already built.
        director.RebindPlayableGraphOutputs();
    }
}
