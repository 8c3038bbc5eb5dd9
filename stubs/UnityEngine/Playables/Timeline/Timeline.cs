// Stand-in for UnityEngine.Timeline: timeline and track assets that keep their tracks and name their outputs; the marks on track classes change nothing.
using System;
using System.Collections.Generic;
using UnityEngine.Playables;

namespace UnityEngine.Timeline
{
    public class TimelineAsset : PlayableAsset
    {
        private readonly List<TrackAsset> tracks = new List<TrackAsset>();

        public int outputTrackCount => tracks.Count;
        public TrackAsset GetOutputTrack(int index) => tracks[index];

        public override IEnumerable<PlayableBinding> outputs
        {
            get { foreach (var track in tracks) yield return new PlayableBinding(track, track.name); }
        }

        /// <summary>A timeline plays its tracks' mixers; no asset data is loaded here, so its graph has one empty root.</summary>
        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner) => new Playable(graph.Add(null, tracks.Count));
    }

    public abstract class TrackAsset : PlayableAsset
    {
        public virtual Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount) => new Playable(graph.Add(null, inputCount));

        public override Playable CreatePlayable(PlayableGraph graph, GameObject owner) => CreateTrackMixer(graph, owner, 0);
    }

    public interface ITimelineClipAsset
    {
        ClipCaps clipCaps { get; }
    }

    [Flags]
    public enum ClipCaps { None = 0, Looping = 1, Extrapolation = 2, ClipIn = 4, SpeedMultiplier = 8, Blending = 16, All = 31 }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class TrackClipTypeAttribute : Attribute
    {
        public readonly Type inspectedType;
        public TrackClipTypeAttribute(Type clipClass) { inspectedType = clipClass; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TrackBindingTypeAttribute : Attribute
    {
        public readonly Type type;
        public TrackBindingTypeAttribute(Type type) { this.type = type; }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public class TrackColorAttribute : Attribute
    {
        public Color color { get; }
        public TrackColorAttribute(float r, float g, float b) { color = new Color(r, g, b); }
    }
}
