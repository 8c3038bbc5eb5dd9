// Stand-in for the post-processing stack: volumes, profiles, layers, effect settings and their parameters keep what is set; nothing is rendered.
using System;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine.Rendering.PostProcessing
{
    public abstract class ParameterOverride
    {
        public bool overrideState;
        internal ParameterOverride Copy() => (ParameterOverride)MemberwiseClone();
    }

    public class ParameterOverride<T> : ParameterOverride
    {
        public T value;

        public ParameterOverride() { }
        public ParameterOverride(T value) { this.value = value; }

        /// <summary>Sets the value and marks it as overriding the volume's defaults.</summary>
        public void Override(T x)
        {
            overrideState = true;
            value = x;
        }

        public static implicit operator T(ParameterOverride<T> prop) => prop.value;
    }

    [Serializable] public sealed class FloatParameter : ParameterOverride<float> { }
    [Serializable] public sealed class IntParameter : ParameterOverride<int> { }
    [Serializable] public sealed class BoolParameter : ParameterOverride<bool> { }
    [Serializable] public sealed class ColorParameter : ParameterOverride<Color> { }
    [Serializable] public sealed class TextureParameter : ParameterOverride<Texture> { }

    [Serializable]
    public sealed class Vector2Parameter : ParameterOverride<Vector2>
    {
        public static implicit operator Vector4(Vector2Parameter prop) => new Vector4(prop.value.x, prop.value.y, 0f, 0f);
    }

    public class PostProcessEffectSettings : ScriptableObject
    {
        /// <summary>
        /// Effects start enabled here. In the package, this parameter starts at false with its
        /// override already set, so an effect made in code stays off until it is enabled.
        /// </summary>
        public BoolParameter enabled = new BoolParameter { value = true };

        /// <summary>Whether the effect is on for this context; by default when it is enabled.</summary>
        public virtual bool IsEnabledAndSupported(PostProcessRenderContext context) => enabled.value;

        /// <summary>A copy with its own parameters, so editing one does not change the other.</summary>
        internal PostProcessEffectSettings Copy()
        {
            var copy = (PostProcessEffectSettings)MemberwiseClone();
            foreach (var field in GetType().GetFields(BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.Instance))
                if (field.GetValue(this) is ParameterOverride parameter)
                    field.SetValue(copy, parameter.Copy());
            return copy;
        }
    }

    public sealed class PostProcessProfile : ScriptableObject
    {
        public List<PostProcessEffectSettings> settings = new List<PostProcessEffectSettings>();

        /// <summary>The effect of that type; a blank placeholder profile holds a default one of each type asked of it.</summary>
        public bool TryGetSettings<T>(out T outSetting) where T : PostProcessEffectSettings
        {
            // The first effect that is a T matches, so a subclass of T would count too. The
            // package matches only the exact type.
            foreach (var s in settings)
                if (s is T match) { outSetting = match; return true; }
            // With no match, the package returns false and null. Here, a placeholder profile
            // instead gains a new default effect of type T, which later calls then find, so asking
            // a placeholder never fails.
            outSetting = m_Placeholder ? (T)AddSettings(CreateInstance<T>()) : null;
            return outSetting != null;
        }

        /// <summary>Adds the effect; a profile holds one effect of each type.</summary>
        public PostProcessEffectSettings AddSettings(PostProcessEffectSettings effect)
        {
            foreach (var s in settings)
                if (s.GetType() == effect.GetType())
                    throw new InvalidOperationException($"An effect of type {effect.GetType()} already exists in the profile");
            settings.Add(effect);
            return effect;
        }
    }

    public class PostProcessVolume : MonoBehaviour
    {
        private PostProcessProfile instance;

        public PostProcessProfile sharedProfile;
        public float weight = 1f;

        /// <summary>The volume's own profile: on first read, a copy of the shared one, as in the stack.</summary>
        public PostProcessProfile profile
        {
            get
            {
                // The package makes an empty profile even when nothing is shared. Here, profile
                // stays null until a profile is shared or assigned. Each effect is copied through
                // Copy rather than instantiated as the package does.
                if (instance == null && sharedProfile != null)
                {
                    instance = ScriptableObject.CreateInstance<PostProcessProfile>();
                    instance.name = sharedProfile.name;
                    instance.m_Placeholder = sharedProfile.m_Placeholder;
                    foreach (var s in sharedProfile.settings) instance.settings.Add(s.Copy());
                }
                return instance;
            }
            set => instance = value;
        }
    }

    public sealed class PostProcessLayer : MonoBehaviour
    {
        public enum Antialiasing { None, FastApproximateAntialiasing, SubpixelMorphologicalAntialiasing, TemporalAntialiasing }

        public Antialiasing antialiasingMode;
        public TemporalAntialiasing temporalAntialiasing = new TemporalAntialiasing();
        public SubpixelMorphologicalAntialiasing subpixelMorphologicalAntialiasing = new SubpixelMorphologicalAntialiasing();
    }

    [Serializable]
    public sealed class TemporalAntialiasing
    {
        public float jitterSpread = 0.75f;
        public float sharpness = 0.25f;
        public float stationaryBlending = 0.95f;
        public float motionBlending = 0.85f;
    }

    [Serializable]
    public sealed class SubpixelMorphologicalAntialiasing
    {
        public enum Quality { Low, Medium, High }
        public Quality quality = Quality.High;
    }

    public abstract class PostProcessEffectRenderer<T> where T : PostProcessEffectSettings
    {
        public T settings { get; internal set; }
        public virtual void Init() { }
        public abstract void Render(PostProcessRenderContext context);
        public virtual void Release() { }
    }

    public sealed class PostProcessRenderContext
    {
        public Camera camera { get; set; }
        public CommandBuffer command { get; set; }
        public RenderTargetIdentifier source { get; set; }
        public RenderTargetIdentifier destination { get; set; }
        public PropertySheetFactory propertySheets { get; } = new PropertySheetFactory();
    }

    public sealed class PropertySheetFactory
    {
        private readonly Dictionary<Shader, PropertySheet> sheets = new Dictionary<Shader, PropertySheet>();

        /// <summary>One sheet per shader, kept for reuse.</summary>
        public PropertySheet Get(Shader shader)
        {
            if (!sheets.TryGetValue(shader, out var sheet)) sheets[shader] = sheet = new PropertySheet(new Material(shader));
            return sheet;
        }
    }

    public sealed class PropertySheet
    {
        internal PropertySheet(Material material) { this.material = material; }
        public MaterialPropertyBlock properties { get; } = new MaterialPropertyBlock();
        public Material material { get; }
    }

    public static class RuntimeUtilities
    {
        /// <summary>Nothing is drawn.</summary>
        public static void BlitFullscreenTriangle(CommandBuffer cmd, RenderTargetIdentifier source, RenderTargetIdentifier destination, PropertySheet propertySheet, int pass, bool clear = false) { }
    }

    [AttributeUsage(AttributeTargets.Class)]
    public sealed class PostProcessAttribute : Attribute
    {
        public readonly Type renderer;
        public readonly PostProcessEvent eventType;
        public readonly string menuItem;
        public readonly bool allowInSceneView;

        public PostProcessAttribute(Type renderer, PostProcessEvent eventType, string menuItem, bool allowInSceneView = true)
        {
            this.renderer = renderer;
            this.eventType = eventType;
            this.menuItem = menuItem;
            this.allowInSceneView = allowInSceneView;
        }
    }

    public enum PostProcessEvent { BeforeTransparent, BeforeStack, AfterStack }

    public enum GradingMode { LowDefinitionRange, HighDefinitionRange, External }
    public enum Tonemapper { None, Neutral, ACES, Custom }
    public enum AmbientOcclusionMode { ScalableAmbientObscurance, MultiScaleVolumetricObscurance }
    public enum ScreenSpaceReflectionPreset { Lower, Low, Medium, High, Higher, Ultra, Overkill, Custom }

    [Serializable] public sealed class GradingModeParameter : ParameterOverride<GradingMode> { }
    [Serializable] public sealed class TonemapperParameter : ParameterOverride<Tonemapper> { }
    [Serializable] public sealed class AmbientOcclusionModeParameter : ParameterOverride<AmbientOcclusionMode> { }
    [Serializable] public sealed class ScreenSpaceReflectionPresetParameter : ParameterOverride<ScreenSpaceReflectionPreset> { }

    public sealed class Bloom : PostProcessEffectSettings
    {
        public FloatParameter intensity = new FloatParameter { value = 0f };
        public FloatParameter anamorphicRatio = new FloatParameter { value = 0f };
    }

    public sealed class Vignette : PostProcessEffectSettings
    {
        public FloatParameter intensity = new FloatParameter { value = 0f };
    }

    public sealed class ColorGrading : PostProcessEffectSettings
    {
        public GradingModeParameter gradingMode = new GradingModeParameter { value = GradingMode.HighDefinitionRange };
        public TonemapperParameter tonemapper = new TonemapperParameter { value = Tonemapper.None };
        public FloatParameter temperature = new FloatParameter { value = 0f };
        public FloatParameter tint = new FloatParameter { value = 0f };
        public FloatParameter postExposure = new FloatParameter { value = 0f };
        public FloatParameter saturation = new FloatParameter { value = 0f };
        public FloatParameter contrast = new FloatParameter { value = 0f };
    }

    public sealed class AmbientOcclusion : PostProcessEffectSettings
    {
        public AmbientOcclusionModeParameter mode = new AmbientOcclusionModeParameter { value = AmbientOcclusionMode.MultiScaleVolumetricObscurance };
        public FloatParameter thicknessModifier = new FloatParameter { value = 1f };
        public ColorParameter color = new ColorParameter { value = Color.black };
    }

    public sealed class AutoExposure : PostProcessEffectSettings
    {
        public FloatParameter minLuminance = new FloatParameter { value = 0f };
        public FloatParameter maxLuminance = new FloatParameter { value = 0f };
    }

    public sealed class ChromaticAberration : PostProcessEffectSettings
    {
        public FloatParameter intensity = new FloatParameter { value = 0f };
    }

    public sealed class Grain : PostProcessEffectSettings { }

    public sealed class MotionBlur : PostProcessEffectSettings
    {
        public FloatParameter shutterAngle = new FloatParameter { value = 270f };
        public IntParameter sampleCount = new IntParameter { value = 10 };
    }

    public sealed class ScreenSpaceReflections : PostProcessEffectSettings
    {
        public ScreenSpaceReflectionPresetParameter preset = new ScreenSpaceReflectionPresetParameter { value = ScreenSpaceReflectionPreset.Medium };
        public FloatParameter maximumMarchDistance = new FloatParameter { value = 100f };
        public FloatParameter distanceFade = new FloatParameter { value = 0.5f };
    }
}

namespace UnityEngine.Rendering.PostProcessing
{
    /// <summary>A curve sampled into 128 values for the shaders; cachedData holds the samples of the curve.</summary>
    [Serializable]
    public sealed class Spline
    {
        public AnimationCurve curve;
        public float[] cachedData = new float[128];

        /// <summary>
        /// The package's constructor also takes a zero value, a loop flag and bounds. This one
        /// takes only the curve, samples it at once, and fills zeros for a null curve.
        /// </summary>
        public Spline(AnimationCurve curve)
        {
            this.curve = curve;
            Cache();
        }

        public void Cache()
        {
            for (int i = 0; i < cachedData.Length; i++)
                cachedData[i] = curve != null ? curve.Evaluate(i / (cachedData.Length - 1f)) : 0f;
        }
    }

    [Serializable] public sealed class SplineParameter : ParameterOverride<Spline> { }
}
