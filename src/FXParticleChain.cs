/*
 * Plays a timeline of steps, each starting once the chain's elapsed time passes its startTime and
 * then running for its own duration. A running step drives emission rates on its particle systems,
 * tweens an optional light through LeanTween, and animates shader properties on its renderers
 * through a shared static property block. Each step moves from Waiting to Playing to Finished and
 * reports completion back to the chain, which stops its clock once as many completions as steps
 * have arrived. Start hides the step renderers and resolves property IDs, and Play runs Start
 * first when needed, so the chain works whether it is enabled before or after Start.
 */
using System.Collections.Generic;
using UnityEngine;

public class FXParticleChain : MonoBehaviour
{
    /// <summary>
    /// State, clock and callback are private and are reset by Play, so the serialized fields hold
    /// only the step's setup.
    /// </summary>
    [System.Serializable]
    public class Step
    {
        public string name = "main";
        public float startTime;
        public float duration = 1;

        public bool lightUsed;
        public Light light;
        public float lightDuration = 1;
        public AnimationCurve lightIntensityCurve;
        public float lightLoops = 1f;
        public float lightIntensityMultiplier;
        public AnimationCurve lightColorCurve;
        public Color lightColorFrom;
        public Color lightColorTo;

        [Space(10)]
        public List<FXParticleChain.StepTarget> targets;
        public List<FXParticleChain.StepRenderer> renderers;

        public enum StepState { Waiting, Playing, Finished };
        StepState state;
        float playTime;
        System.Action onComplete;

        public StepState GetState()
        {
            return state;
        }
        public void SetState(StepState state)
        {
            this.state = state;
        }

        /// <summary>
        /// Resets the step's own clock to zero and marks it Playing before starting its particles,
        /// light and renderers.
        /// </summary>
        public void Play(GameObject gameObject, System.Action onComplete)
        {
            if (!Application.isPlaying)
                return;
            playTime = 0;
            state = StepState.Playing;
            this.onComplete = onComplete;
            for (int i = 0; i < targets.Count; i++)
            {
                targets[i].Play();
            }
            if (light != null && lightUsed)
            {
                light.enabled = true;
                light.intensity = 0;
                light.gameObject.SetActive(true);
                light.enabled = true;
                // Tweens already running on the light object are cancelled first, so an earlier
                // run of this step stops driving the same light.
                LeanTween.cancel(light.gameObject);
                // The tween runs from 0 to 1 over lightDuration, independently of the step's
                // duration. It hides the light object when it completes.
                LeanTween.value(light.gameObject, 0, 1, lightDuration)
                    .setOnUpdate(AnimateLight)
                    .setOnComplete(() =>
                    {
                        light.gameObject.SetActive(false);
                    });
            }

            for (int i = 0; i < renderers.Count; i++)
            {
                // The chain's Start hides these renderers; they become visible here.
                renderers[i].renderer.gameObject.SetActive(true);
            }
        }

        public void Update()
        {
            if (state == StepState.Playing)
            {
                playTime += Time.deltaTime;
                // The factor is clamped to 0..1: with duration 2 and 1 second played, targets and
                // renderers animate at 0.5, and any overshoot on the last frame animates at 1.
                Animate(Mathf.Clamp01(playTime / duration));
                // Process end of step
                if (playTime > duration)
                {
                    // Finish runs before onComplete, so the step is already Finished when the
                    // chain counts it.
                    Finish();
                    if (onComplete != null)
                    {
                        onComplete();
                    }
                }
            }
        }

        public void Animate(float value)
        {
            for (int i = 0; i < targets.Count; i++)
            {
                targets[i].Animate(value);
            }
            for (int i = 0; i < renderers.Count; i++)
            {
                renderers[i].Animate(value);
            }
        }
        void AnimateLight(float value)
        {
            if (light != null && lightUsed)
            {
                // The tween value repeats lightLoops times across the curves: with lightLoops 2
                // and value 0.75, the curves are read at 0.5.
                float reference = (value * lightLoops) % 1f;
                light.intensity = lightIntensityCurve.Evaluate(reference) * lightIntensityMultiplier;
                light.color = Color.Lerp(lightColorFrom, lightColorTo, lightColorCurve.Evaluate(reference));
            }
        }

        /// <summary>
        /// Stops particles and disables the light. onComplete is only invoked from Update, not from
        /// here.
        /// </summary>
        public void Finish()
        {
            state = StepState.Finished;
            for (int i = 0; i < targets.Count; i++)
            {
                targets[i].Finish();
            }
            if (light != null)
            {
                light.enabled = false;
            }
        }
    }

    [System.Serializable]
    public class StepTarget
    {
        public ParticleSystem particleSystem;

        public bool animateRange;
        public Vector2 emissionRange;

        public void Play()
        {
            if (!Application.isPlaying)
                return;
            if (particleSystem != null)
            {
                UtilityParticles.SetSystemPlaying(particleSystem, true, false, false);
            }
        }
        public void Animate(float value)
        {
            if (particleSystem != null && animateRange)
            {
                var emissionModule = particleSystem.emission;
                // The emission rate follows the step factor linearly: a range of (0, 100) at
                // factor 0.25 gives 25 particles per second.
                emissionModule.rateOverTime = Mathf.Lerp(emissionRange.x, emissionRange.y, value);
            }
        }
        public void Finish()
        {
            if (particleSystem != null)
            {
                UtilityParticles.SetSystemPlaying(particleSystem, false, false, false);
                if (animateRange)
                {
                    var emissionModule = particleSystem.emission;
                    // Emission is zeroed only for targets whose range is animated; other systems
                    // keep their configured rate.
                    emissionModule.rateOverTime = 0f;
                }
            }
        }
    }

    [System.Serializable]
    public class StepRendererProperty
    {
        /// <summary>
        /// The default curve maps the factor straight through, so values move linearly from "from"
        /// to "to".
        /// </summary>
        public AnimationCurve curve = new AnimationCurve(new Keyframe(0,0), new Keyframe(1,1));
        public string propertyName;
        protected int propertyID;
        protected bool valueUpdated;

        public void Initialize()
        {
            if (!string.IsNullOrEmpty(propertyName))
            {
                propertyID = Shader.PropertyToID(propertyName);
            }
        }
    }

    [System.Serializable]
    public class StepRendererPropertyFloat : StepRendererProperty
    {
        public float from;
        public float to;

        float valueLast;
        public void UpdateAndApply(MaterialPropertyBlock mpb, float factor)
        {
            // The curve reshapes the step factor before interpolation: from 0 and to 10 with the
            // default curve give 3 at factor 0.3.
            valueLast = Mathf.Lerp(from, to, curve.Evaluate(factor));
            mpb.SetFloat(propertyID, valueLast);
        }
        public void Apply(MaterialPropertyBlock mpb)
        {
            if (!valueUpdated)
            {
                valueLast = from;
            }
            mpb.SetFloat(propertyID, valueLast);
        }
    }

    [System.Serializable]
    public class StepRendererPropertyVector : StepRendererProperty
    {
        public Vector4 from;
        public Vector4 to;

        Vector4 valueLast;
        public void UpdateAndApply(MaterialPropertyBlock mpb, float factor)
        {
            valueLast = Vector4.Lerp(from, to, curve.Evaluate(factor));
            mpb.SetVector(propertyID, valueLast);
        }
        public void Apply(MaterialPropertyBlock mpb)
        {
            if (!valueUpdated)
            {
                valueLast = from;
            }
            mpb.SetVector(propertyID, valueLast);
        }
    }

    [System.Serializable]
    public class StepRendererPropertyColor : StepRendererProperty
    {
        public Color from;
        public Color to;

        Color valueLast;
        public void UpdateAndApply(MaterialPropertyBlock mpb, float factor)
        {
            // Color.Lerp clamps the curve result to 0..1, so a curve overshooting 1 holds at the
            // "to" color.
            valueLast = Color.Lerp(from, to, curve.Evaluate(factor));
            mpb.SetColor(propertyID, valueLast);
        }
        public void Apply(MaterialPropertyBlock mpb)
        {
            if (!valueUpdated)
            {
                valueLast = from;
            }
            mpb.SetColor(propertyID, valueLast);
        }
    }

    [System.Serializable]
    public class StepRenderer
    {
        public MeshRenderer renderer;
        public bool propertiesAnimated;

        public List<StepRendererPropertyFloat> propertiesFloats;
        public List<StepRendererPropertyVector> propertiesVectors;
        public List<StepRendererPropertyColor> propertiesColors;
        
        /// <summary>
        /// Must run before Animate so each property has its shader ID. The chain's Start does this
        /// for every step renderer.
        /// </summary>
        public void Initialize()
        {   
            for (int p = 0; p < propertiesFloats.Count; p++) 
            {
                propertiesFloats[p].Initialize();
            }
            for (int p = 0; p < propertiesVectors.Count; p++) 
            {
                propertiesVectors[p].Initialize();
            }
            for (int p = 0; p < propertiesColors.Count; p++) 
            {
                propertiesColors[p].Initialize();
            }
        }

        public void Animate(float value)
        {
            if (renderer == null)
            {
                return;
            }
            if (!propertiesAnimated)
            {
                return;
            }
            // This is the chain's static block, shared by every renderer of every chain. It is
            // cleared first so properties set for another renderer are not written here.
            if (mpb == null)
            {
                mpb = new MaterialPropertyBlock();
            }
            else
            {
                mpb.Clear();
            }

            if (propertiesAnimated)
            {
                for (int p = 0; p < propertiesFloats.Count; p++) 
                {
                    propertiesFloats[p].UpdateAndApply(mpb, value);
                }
                for (int p = 0; p < propertiesVectors.Count; p++) 
                {
                    propertiesVectors[p].UpdateAndApply(mpb, value);
                }
                for (int p = 0; p < propertiesColors.Count; p++) 
                {
                    propertiesColors[p].UpdateAndApply(mpb, value);
                }
            }
            else
            {
                for (int p = 0; p < propertiesFloats.Count; p++) 
                {
                    propertiesFloats[p].Apply(mpb);
                }
                for (int p = 0; p < propertiesVectors.Count; p++) 
                {
                    propertiesVectors[p].Apply(mpb);
                }
                for (int p = 0; p < propertiesColors.Count; p++) 
                {
                    propertiesColors[p].Apply(mpb);
                }
            }
            renderer.SetPropertyBlock(mpb);
        }
    }

    /// <summary>
    /// Shared by all StepRenderer instances and created on first use in StepRenderer.Animate.
    /// </summary>
    public static MaterialPropertyBlock mpb;

    public List<Step> steps;
    public bool playOnEnable;
    public bool stopOnStart = true;
    bool playing;
    float playTime;
    /// <summary>
    /// Number of completion callbacks received since the last Play.
    /// </summary>
    int stepsFinished;
    /// <summary>
    /// Guards Start so that a Play arriving before Unity calls Start, such as from OnEnable,
    /// initializes once and the later Start call returns early.
    /// </summary>
    bool started;

    public void Start()
    {
        if (started)
        {
            return;
        }
        started = true;
        // preload the renderers
        for (int a = 0; a < steps.Count; a++)
        {
            if (steps[a].renderers != null)
            {
                for (int i = 0; i < steps[a].renderers.Count; i++)
                {
                    steps[a].renderers[i].Initialize();
                    if (steps[a].renderers[i].renderer != null)
                    {
                        // Step renderers start hidden; each step shows its own renderers when it
                        // plays.
                        steps[a].renderers[i].renderer.gameObject.SetActive(false);
                    }
                }
            }
        }
        if (stopOnStart)
        {
            // Finishes every step, so particles are stopped and lights are off until Play is
            // called.
            StopAll();
        }
    }

    public void OnEnable()
    {
        if (playOnEnable)
        {
            // Unity calls OnEnable before Start, so Play initializes the chain itself in that
            // case.
            Play();
        }
    }

    void Update()
    {
        if (playing)
        {
            // Scaled time since Play, compared against each step's startTime.
            playTime += Time.deltaTime;
            for (int i = 0; i < steps.Count; i++)
            {
                var step = steps[i];
                var state = step.GetState();
                if (state == Step.StepState.Playing)
                {
                    step.Update();
                }
                else if (state == Step.StepState.Waiting)
                {
                    // The comparison is strict. A step with startTime 0 starts on the first frame
                    // with positive delta time, and it only begins advancing on the following
                    // frame.
                    if (playTime > step.startTime)
                    {
                        step.Play(gameObject, OnStepComplete);
                    }
                }
            }
        }
    }

    public void PopulateTargetsList()
    {
        // Only the first step is rebuilt: its list is replaced with one target per active
        // ParticleSystem on this object or its children. steps must hold at least one step.
        steps[0].targets.Clear();
        foreach (var p in GetComponentsInChildren(typeof(ParticleSystem), false))
        {
            StepTarget stepTarget = new StepTarget();
            stepTarget.particleSystem = (ParticleSystem)p;
            steps[0].targets.Add(stepTarget);
        }
    }

    public void StopAll()
    {
        for (int i = 0; i < steps.Count; i++)
        {
            steps[i].Finish();
        }
    }

    public bool IsPlaying()
    {
        return playing;
    }

    public void SetPlayState(bool play)
    {
        // A call with the current state does nothing.
        if (play == playing)
        {
            return;
        }
        if (play)
        {
            Play();
        }
        else
        {
            // Clearing this makes a Start that has not run yet skip its StopAll.
            stopOnStart = false;
            // Finish clears playing, so steps that are still waiting do not start on later
            // frames.
            StopAll();
            Finish();
        }
    }

    public void Play()
    {
        if (!Application.isPlaying)
            return;
        if (!started)
        {
            Start();
        }
        if (steps.Count == 0)
        {
            return;
        }
        // Every step is finished before being reset to Waiting, so anything still running from a
        // previous play is stopped.
        StopAll();
        for (int i = 0; i < steps.Count; i++)
        {
            steps[i].SetState(Step.StepState.Waiting);
        }
        playing = true;
        stepsFinished = 0;
        playTime = 0;
    }

    void OnStepComplete()
    {
        stepsFinished++;
        // Each step invokes this callback when it runs past its duration, so playing is cleared
        // once every step has completed.
        if (stepsFinished >= steps.Count)
        {
            Finish();
        }
    }

    /// <summary>
    /// Stops only the chain's clock and counters. Steps keep their current state, which is why
    /// SetPlayState calls StopAll first.
    /// </summary>
    public void Finish()
    {
        playing = false;
        stepsFinished = 0;
        playTime = 0;
    }

    [ContextMenu("Generate start times from preceding durations")]
    void GenerateStepStartTimes()
    {
        // Lays the steps end to end: durations 1, 2 and 0.5 give start times 0, 1 and 3.
        float t = 0f;
        for (int i = 0; i < steps.Count; i++)
        {
            var step = steps[i];
            step.startTime = t;
            t += step.duration;
        }
    }
}
