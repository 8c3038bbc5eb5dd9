// Stand-in for the engine's Animator and its state types: keeps the parameters, layer weights and the state last played per layer, and advances that state's time; poses nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public class Animator : Behaviour
    {
        private static readonly Dictionary<int, string> parameterNames = new Dictionary<int, string>();

        /// <summary>What the animator keeps: parameter values and types, layer weights and the state playing on each layer.</summary>
        private sealed class State
        {
            public Dictionary<int, float> floats = new Dictionary<int, float>();
            public Dictionary<int, int> integers = new Dictionary<int, int>();
            public Dictionary<int, bool> bools = new Dictionary<int, bool>();
            public Dictionary<int, AnimatorControllerParameterType> types = new Dictionary<int, AnimatorControllerParameterType>();
            public Dictionary<int, float> layerWeights = new Dictionary<int, float>();
            public Dictionary<int, AnimatorStateInfo> states = new Dictionary<int, AnimatorStateInfo>();

            public State Copy() => new State
            {
                floats = new Dictionary<int, float>(floats),
                integers = new Dictionary<int, int>(integers),
                bools = new Dictionary<int, bool>(bools),
                types = new Dictionary<int, AnimatorControllerParameterType>(types),
                layerWeights = new Dictionary<int, float>(layerWeights),
                states = new Dictionary<int, AnimatorStateInfo>(states),
            };
        }

        private Owned<State> own;
        private State S => Owned<State>.Get(this, ref own, () => new State(), s => s.Copy());

        /// <summary>A 32-bit FNV-1a hash of the name; the name is remembered so parameters can report it.</summary>
        public static int StringToHash(string name)
        {
            uint hash = 2166136261;
            foreach (char c in name ?? "")
            {
                hash ^= c;
                hash *= 16777619;
            }
            int id = (int)hash;
            lock (parameterNames) parameterNames[id] = name;
            return id;
        }

        public RuntimeAnimatorController runtimeAnimatorController { get; set; }
        public float speed { get; set; } = 1f;
        public AnimatorUpdateMode updateMode { get; set; }
        public bool keepAnimatorControllerStateOnDisable { get; set; }
        public bool isInitialized => runtimeAnimatorController != null;

        /// <summary>No playable graph drives an animator here.</summary>
        public bool hasBoundPlayables => false;

        /// <summary>The parameters set so far; no controller asset is read to declare others.</summary>
        public AnimatorControllerParameter[] parameters
        {
            get
            {
                var list = new List<AnimatorControllerParameter>();
                foreach (var kv in S.types)
                {
                    parameterNames.TryGetValue(kv.Key, out string n);
                    list.Add(new AnimatorControllerParameter(n, kv.Key, kv.Value));
                }
                return list.ToArray();
            }
        }

        private void Set<T>(Dictionary<int, T> store, int id, T value, AnimatorControllerParameterType type)
        {
            store[id] = value;
            S.types[id] = type;
        }

        public void SetFloat(string name, float value) => SetFloat(StringToHash(name), value);
        public void SetFloat(int id, float value) => Set(S.floats, id, value, AnimatorControllerParameterType.Float);
        public void SetFloat(string name, float value, float dampTime, float deltaTime) => SetFloat(name, value);
        public void SetFloat(int id, float value, float dampTime, float deltaTime) => SetFloat(id, value);
        public float GetFloat(string name) => GetFloat(StringToHash(name));
        public float GetFloat(int id) => S.floats.TryGetValue(id, out var v) ? v : 0f;

        public void SetInteger(string name, int value) => SetInteger(StringToHash(name), value);
        public void SetInteger(int id, int value) => Set(S.integers, id, value, AnimatorControllerParameterType.Int);
        public int GetInteger(string name) => GetInteger(StringToHash(name));
        public int GetInteger(int id) => S.integers.TryGetValue(id, out var v) ? v : 0;

        public void SetBool(string name, bool value) => SetBool(StringToHash(name), value);
        public void SetBool(int id, bool value) => Set(S.bools, id, value, AnimatorControllerParameterType.Bool);
        public bool GetBool(string name) => GetBool(StringToHash(name));
        public bool GetBool(int id) => S.bools.TryGetValue(id, out var v) && v;

        public void SetTrigger(string name) => SetTrigger(StringToHash(name));
        public void SetTrigger(int id) => Set(S.bools, id, true, AnimatorControllerParameterType.Trigger);

        /// <summary>The base layer always has full weight, as in the engine.</summary>
        public void SetLayerWeight(int layerIndex, float weight) { if (layerIndex != 0) S.layerWeights[layerIndex] = weight; }
        public float GetLayerWeight(int layerIndex) => layerIndex == 0 ? 1f : S.layerWeights.TryGetValue(layerIndex, out var w) ? w : 0f;

        /// <summary>No controller asset names the layers, so they carry the engine's default names.</summary>
        public string GetLayerName(int layerIndex) => layerIndex == 0 ? "Base Layer" : "Layer " + layerIndex;

        public void Play(string stateName, int layer = -1, float normalizedTime = float.NegativeInfinity) => Play(StringToHash(stateName), layer, normalizedTime);

        public void Play(int stateNameHash, int layer = -1, float normalizedTime = float.NegativeInfinity)
        {
            int l = layer < 0 ? 0 : layer;
            float t = float.IsNegativeInfinity(normalizedTime) ? 0f : normalizedTime;
            S.states[l] = new AnimatorStateInfo(stateNameHash, t);
        }

        /// <summary>No transition is blended: the target state starts at once, at the given offset.</summary>
        public void CrossFade(string stateName, float normalizedTransitionDuration, int layer = -1, float normalizedTimeOffset = float.NegativeInfinity)
            => Play(stateName, layer, normalizedTimeOffset);

        public AnimatorStateInfo GetCurrentAnimatorStateInfo(int layerIndex) => S.states.TryGetValue(layerIndex, out var s) ? s : default;

        /// <summary>No clips are loaded, so no clip is playing.</summary>
        public AnimatorClipInfo[] GetCurrentAnimatorClipInfo(int layerIndex) => new AnimatorClipInfo[0];

        /// <summary>Advances each layer's state by the time given, scaled by speed.</summary>
        public void Update(float deltaTime)
        {
            foreach (int l in new List<int>(S.states.Keys))
            {
                var s = S.states[l];
                S.states[l] = new AnimatorStateInfo(s.shortNameHash, s.normalizedTime + deltaTime * speed / s.length);
            }
        }

        /// <summary>Starts over as when first bound: no state is playing and the parameters are cleared.</summary>
        public void Rebind()
        {
            S.states.Clear();
            S.floats.Clear(); S.integers.Clear(); S.bools.Clear(); S.types.Clear();
            S.layerWeights.Clear();
        }

        /// <summary>No properties are animated, so there are no defaults to write back.</summary>
        public void WriteDefaultValues() { }
    }

    public struct AnimatorStateInfo
    {
        internal AnimatorStateInfo(int shortNameHash, float normalizedTime)
        {
            this.shortNameHash = shortNameHash;
            this.normalizedTime = normalizedTime;
        }

        public int shortNameHash { get; }
        public float normalizedTime { get; }

        /// <summary>No clip is loaded for a state, so each lasts one second.</summary>
        public float length => 1f;
    }

    public struct AnimatorClipInfo
    {
        public AnimationClip clip { get; }
    }

    public class AnimatorControllerParameter
    {
        public AnimatorControllerParameter() { }

        internal AnimatorControllerParameter(string name, int nameHash, AnimatorControllerParameterType type)
        {
            this.name = name;
            this.nameHash = nameHash;
            this.type = type;
        }

        public string name { get; set; }
        public int nameHash { get; }
        public AnimatorControllerParameterType type { get; set; }
    }

    public enum AnimatorControllerParameterType { Float = 1, Int = 3, Bool = 4, Trigger = 9 }

    public enum AnimatorUpdateMode { Normal, AnimatePhysics, UnscaledTime }

    public class RuntimeAnimatorController : Object
    {
        /// <summary>No clips are loaded with a controller here.</summary>
        public AnimationClip[] animationClips => new AnimationClip[0];
    }

    public abstract class StateMachineBehaviour : ScriptableObject
    {
        public virtual void OnStateEnter(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateUpdate(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
        public virtual void OnStateExit(Animator animator, AnimatorStateInfo stateInfo, int layerIndex) { }
    }

    public class AnimationClip : Object
    {
        /// <summary>No curves are loaded, so a clip here is empty.</summary>
        public float length { get; private set; }

        /// <summary>No curves are loaded, so sampling poses nothing.</summary>
        public void SampleAnimation(GameObject go, float time) { }
    }
}
