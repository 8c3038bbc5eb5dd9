// Stand-in for the engine's ParticleSystem: keeps its modules' settings, play state, time and the particles given to it; simulates and draws nothing.
using System.Collections.Generic;

namespace UnityEngine
{
    public class ParticleSystem : Component
    {
        /// <summary>What the system keeps: its modules, play state and particles.</summary>
        private sealed class State
        {
            public MainModule main = new MainModule();
            public EmissionModule emission = new EmissionModule();
            public ShapeModule shape = new ShapeModule();
            public List<Particle> particles = new List<Particle>();
            public bool playing;

            private static readonly System.Reflection.MethodInfo memberwiseClone =
                typeof(object).GetMethod("MemberwiseClone", System.Reflection.BindingFlags.Instance | System.Reflection.BindingFlags.NonPublic);

            private static T Copy<T>(T module) => (T)memberwiseClone.Invoke(module, null);

            public State Copy()
            {
                var c = (State)MemberwiseClone();
                c.main = Copy(main);
                c.emission = Copy(emission);
                c.shape = Copy(shape);
                c.particles = new List<Particle>(particles);
                return c;
            }
        }

        private Owned<State> own;
        private State S => Owned<State>.Get(this, ref own, () => new State(), s => s.Copy());
        private List<Particle> particles => S.particles;

        public MainModule main => S.main;
        public EmissionModule emission => S.emission;
        public ShapeModule shape => S.shape;

        public float time { get; set; }
        public bool isPlaying => S.playing;

        public int maxParticles
        {
            get => main.maxParticles;
            set => main.maxParticles = value;
        }

        private IEnumerable<ParticleSystem> Systems(bool withChildren)
        {
            if (!withChildren) { yield return this; yield break; }
            foreach (var s in GetComponentsInChildren<ParticleSystem>(true)) yield return s;
        }

        public void Play(bool withChildren = true)
        {
            foreach (var s in Systems(withChildren)) s.S.playing = true;
        }

        public void Stop(bool withChildren = true, ParticleSystemStopBehavior stopBehavior = ParticleSystemStopBehavior.StopEmitting)
        {
            foreach (var s in Systems(withChildren))
            {
                s.S.playing = false;
                if (stopBehavior == ParticleSystemStopBehavior.StopEmittingAndClear) s.particles.Clear();
            }
        }

        public void Clear(bool withChildren = true)
        {
            foreach (var s in Systems(withChildren)) s.particles.Clear();
        }

        /// <summary>Moves the system's clock; with restart it starts over from no particles. No particle moves.</summary>
        public void Simulate(float t, bool withChildren = true, bool restart = true, bool fixedTimeStep = true)
        {
            foreach (var s in Systems(withChildren))
            {
                // The play state is left as it was, whereas the engine leaves the system paused
                // after a simulation.
                if (restart) { s.particles.Clear(); s.time = 0f; }
                s.time += t;
            }
        }

        /// <summary>Adds particles where the parameters say, with the main module's start colour and size.</summary>
        public void Emit(EmitParams emitParams, int count)
        {
            for (int i = 0; i < count && particles.Count < maxParticles; i++)
            {
                // Only position, start colour and start size are filled, and an unset position is
                // zero rather than a point from the shape module; the engine also fills lifetime,
                // velocity and the other start values from the modules.
                particles.Add(new Particle
                {
                    position = emitParams.position,
                    startColor = main.startColor.color,
                    startSize = main.startSize.constant,
                });
            }
        }

        public int GetParticles(Particle[] buffer) => GetParticles(buffer, buffer.Length);

        public int GetParticles(Particle[] buffer, int size)
        {
            int n = Mathf.Min(Mathf.Min(size, buffer.Length), particles.Count);
            for (int i = 0; i < n; i++) buffer[i] = particles[i];
            return n;
        }

        public void SetParticles(Particle[] buffer, int size)
        {
            particles.Clear();
            for (int i = 0; i < size && i < buffer.Length && i < maxParticles; i++) particles.Add(buffer[i]);
        }

        /// <summary>No particle collides here, so there are no events: the list is emptied.</summary>
        public int GetCollisionEvents(GameObject go, List<ParticleCollisionEvent> collisionEvents)
        {
            collisionEvents.Clear();
            return 0;
        }

        public sealed class MainModule
        {
            public MinMaxGradient startColor { get; set; } = Color.white;
            public MinMaxCurve startSize { get; set; } = 1f;
            public bool playOnAwake { get; set; } = true;
            public int maxParticles { get; set; } = 1000;
        }

        public sealed class EmissionModule
        {
            public bool enabled { get; set; } = true;
            public MinMaxCurve rateOverTime { get; set; } = 10f;
            public MinMaxCurve rate { get => rateOverTime; set => rateOverTime = value; }

            /// <summary>Scales the rate: for a constant rate it is the constant itself, as in the engine.</summary>
            public float rateOverTimeMultiplier
            {
                get => rateOverTime.mode == ParticleSystemCurveMode.Constant ? rateOverTime.constant : rateOverTime.curveMultiplier;
                set
                {
                    var c = rateOverTime;
                    if (c.mode == ParticleSystemCurveMode.Constant) c.constant = value; else c.curveMultiplier = value;
                    rateOverTime = c;
                }
            }
        }

        public sealed class ShapeModule
        {
            public ParticleSystemShapeType shapeType { get; set; } = ParticleSystemShapeType.Cone;
            public MeshRenderer meshRenderer { get; set; }
            public SkinnedMeshRenderer skinnedMeshRenderer { get; set; }
            public bool useMeshMaterialIndex { get; set; }
            public int meshMaterialIndex { get; set; }
        }

        public struct MinMaxCurve
        {
            public MinMaxCurve(float constant) : this() { mode = ParticleSystemCurveMode.Constant; constantMax = constant; curveMultiplier = 1f; }

            public ParticleSystemCurveMode mode { get; set; }
            public float constantMax { get; set; }
            public float constant { get => constantMax; set => constantMax = value; }
            public float curveMultiplier { get; set; }

            public static implicit operator MinMaxCurve(float constant) => new MinMaxCurve(constant);
        }

        public struct MinMaxGradient
        {
            public MinMaxGradient(Color color) : this() { this.color = color; }
            public Color color { get; set; }
            public static implicit operator MinMaxGradient(Color color) => new MinMaxGradient(color);
        }

        public struct Particle
        {
            public Vector3 position { get; set; }
            public Color32 startColor { get; set; }
            public float startSize { get; set; }

            /// <summary>Nothing changes a particle over its life here, so it keeps its start colour and size.</summary>
            public Color32 GetCurrentColor(ParticleSystem system) => startColor;
            public float GetCurrentSize(ParticleSystem system) => startSize;
        }

        public struct EmitParams
        {
            public Vector3 position { get; set; }
        }
    }

    public enum ParticleSystemStopBehavior { StopEmittingAndClear, StopEmitting }
    public enum ParticleSystemCurveMode { Constant, Curve, TwoCurves, TwoConstants }
    public enum ParticleSystemShapeType { Sphere = 0, Hemisphere = 2, Cone = 4, Box = 5, Mesh = 6, Circle = 10, Edge = 12, MeshRenderer = 13, SkinnedMeshRenderer = 14 }

    public struct ParticleCollisionEvent { }

    public class ParticleSystemForceField : Behaviour
    {
        public ParticleSystem.MinMaxCurve directionX { get; set; }
        public ParticleSystem.MinMaxCurve directionY { get; set; }
        public ParticleSystem.MinMaxCurve directionZ { get; set; }
    }
}
