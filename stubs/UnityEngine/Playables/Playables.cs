// Stand-in for UnityEngine.Playables: graphs of playables with their behaviours, inputs, weights and time, and a director that keeps its asset and bindings; nothing is evaluated or played.
using System.Collections.Generic;

namespace UnityEngine.Playables
{
    internal sealed class PlayableNode
    {
        public PlayableGraph graph;
        public PlayableBehaviour behaviour;
        public readonly List<Playable> inputs = new List<Playable>();
        public readonly List<float> weights = new List<float>();
        public double time;
    }

    internal sealed class GraphData
    {
        public readonly List<PlayableNode> nodes = new List<PlayableNode>();
    }

    public struct PlayableGraph
    {
        internal GraphData data;

        internal PlayableNode Add(PlayableBehaviour behaviour, int inputCount)
        {
            if (data == null) data = new GraphData();
            var node = new PlayableNode { graph = this, behaviour = behaviour };
            for (int i = 0; i < inputCount; i++) { node.inputs.Add(default); node.weights.Add(0f); }
            data.nodes.Add(node);
            return node;
        }

        /// <summary>A root is a playable that no other playable takes as an input.</summary>
        public Playable GetRootPlayable(int index)
        {
            int found = 0;
            foreach (var node in data.nodes)
            {
                bool isInput = false;
                foreach (var other in data.nodes)
                    foreach (var input in other.inputs)
                        if (input.node == node) isInput = true;
                if (!isInput && found++ == index) return new Playable(node);
            }
            return default;
        }
    }

    public struct Playable
    {
        internal readonly PlayableNode node;
        internal Playable(PlayableNode node) { this.node = node; }

        public PlayableGraph GetGraph() => node.graph;
        public int GetInputCount() => node.inputs.Count;
        public Playable GetInput(int inputPort) => node.inputs[inputPort];
        public float GetInputWeight(int inputIndex) => node.weights[inputIndex];
        /// <summary>
        /// Nothing in this stub sets the time, so it stays zero. In Unity it advances as the graph
        /// plays.
        /// </summary>
        public double GetTime() => node.time;
    }

    public struct ScriptPlayable<T> where T : class, IPlayableBehaviour, new()
    {
        private readonly PlayableNode node;
        private ScriptPlayable(PlayableNode node) { this.node = node; }

        public static ScriptPlayable<T> Create(PlayableGraph graph, int inputCount = 0) => Make(graph, new T(), inputCount);

        /// <summary>The template's values seed a copy, so the template itself is never changed.</summary>
        public static ScriptPlayable<T> Create(PlayableGraph graph, T template, int inputCount = 0)
            => Make(graph, template != null ? (T)(object)((PlayableBehaviour)(object)template).Copy() : new T(), inputCount);

        private static ScriptPlayable<T> Make(PlayableGraph graph, T behaviour, int inputCount)
        {
            var playable = new ScriptPlayable<T>(graph.Add(behaviour as PlayableBehaviour, inputCount));
            behaviour.OnPlayableCreate(playable);
            return playable;
        }

        public T GetBehaviour() => node?.behaviour as T;

        public static implicit operator Playable(ScriptPlayable<T> playable) => new Playable(playable.node);

        public static explicit operator ScriptPlayable<T>(Playable playable)
        {
            if (playable.node != null && !(playable.node.behaviour is T))
                throw new System.InvalidCastException($"The playable does not hold a {typeof(T).Name}");
            return new ScriptPlayable<T>(playable.node);
        }
    }

    public interface IPlayableBehaviour
    {
        void OnPlayableCreate(Playable playable);
    }

    public abstract class PlayableBehaviour : IPlayableBehaviour
    {
        public virtual void OnPlayableCreate(Playable playable) { }
        /// <summary>
        /// Never called here, as no graph is evaluated. Unity calls it each frame a playing graph
        /// is processed.
        /// </summary>
        public virtual void ProcessFrame(Playable playable, FrameData info, object playerData) { }
        internal PlayableBehaviour Copy() => (PlayableBehaviour)MemberwiseClone();
    }

    /// <summary>
    /// Empty here. In Unity it carries per-frame values such as the delta time and the effective
    /// weight.
    /// </summary>
    public struct FrameData { }

    public struct PlayableBinding
    {
        public PlayableBinding(Object sourceObject, string streamName)
        {
            this.sourceObject = sourceObject;
            this.streamName = streamName;
        }

        public Object sourceObject { get; }
        public string streamName { get; }
    }

    public abstract class PlayableAsset : ScriptableObject
    {
        public abstract Playable CreatePlayable(PlayableGraph graph, GameObject owner);
        public virtual IEnumerable<PlayableBinding> outputs { get { yield break; } }
    }

    public class PlayableDirector : Behaviour
    {
        private Owned<Dictionary<Object, Object>> own;
        private Dictionary<Object, Object> bindings => Owned<Dictionary<Object, Object>>.Get(this, ref own, () => new Dictionary<Object, Object>(), d => new Dictionary<Object, Object>(d));

        public PlayableAsset playableAsset { get; set; }

        public Object GetGenericBinding(Object key) => key != null && bindings.TryGetValue(key, out var value) ? value : null;

        public void SetGenericBinding(Object key, Object value)
        {
            if (key == null) return;
            bindings[key] = value;
        }

        /// <summary>No graph is built here, so there are no outputs to rebind.</summary>
        public void RebindPlayableGraphOutputs() { }

        /// <summary>No graph is built or evaluated here, so playing starts nothing.</summary>
        public void Play() { }
    }
}
