/*
 * Runs timed highlight pulses on individual renderers by writing a pixel-overlay intensity, color,
 * grid density and dot size into each renderer's material property block. Pulse starts or restarts
 * a pulse for one renderer, keyed by its instance ID so a renderer never has two pulses listed at
 * once. Each frame Update advances every pulse along the visibility curve. Once a pulse's time
 * passes animationTime, Update zeroes its intensity and drops it. Start has to run before pulses
 * are applied, since it resolves the shader property IDs that the pulses read from this component.
 */
using System.Collections.Generic;
using UnityEngine;

public class FXPartHighlight : MonoBehaviour
{
    /// <summary>
    /// One running pulse. It holds either a MeshRenderer or a generic Renderer, and ApplyMPB writes
    /// to whichever was given, checking the MeshRenderer first.
    /// </summary>
    private class PulseInstance
    {
        /// <summary>
        /// Seconds since the pulse began. It advances by unscaled delta time, so pulses keep
        /// running while Time.timeScale is zero.
        /// </summary>
        public float time;
        MaterialPropertyBlock mpb;

        int instanceID;
        MeshRenderer mr;
        Renderer renderer;
        Color color;

        FXPartHighlight parent;
        bool isActive = true;

        public PulseInstance(FXPartHighlight parent, MeshRenderer mr, MaterialPropertyBlock mpb, Color color)
        {
            this.mr = mr;
            // The renderer's instance ID is stored so Pulse can find and replace an existing pulse
            // on the same renderer.
            instanceID = mr.GetInstanceID();
            Init(parent, mpb, color);
        }

        public PulseInstance(FXPartHighlight parent, Renderer renderer, MaterialPropertyBlock mpb, Color color)
        {
            this.renderer = renderer;
            instanceID = renderer.GetInstanceID();
            Init(parent, mpb, color);
        }

        public void Init(FXPartHighlight parent, MaterialPropertyBlock mpb, Color color)
        {
            this.color = color;
            this.parent = parent;
            this.mpb = mpb;
        }

        public int GetInstanceID()
        {
            return instanceID;
        }

        public void Update(float overrideTime)
        {
            time = overrideTime;
            Update();
        }

        public void Update()
        {
            // Elapsed time is normalised against animationTime before the curve is sampled: with
            // animationTime 2 and time 0.5 the curve is read at 0.25.
            float f = parent.visibility.Evaluate(time / parent.animationTime);

            mpb.SetFloat(parent.pixelOverlayIntensityID, f);
            mpb.SetColor(parent.pixelOverlayColorID, color);
            mpb.SetFloat(parent.pixelUVScaleID, parent.pixelGridDensity);
            mpb.SetFloat(parent.pixelDotScaleID, parent.pixelSize);

            ApplyMPB();

            // Time advances after the block is applied, so the first frame of a new pulse samples
            // the curve at zero.
            time += Time.unscaledDeltaTime;
        }

        public void End()
        {
            // Only the intensity is reset to 0; the color, grid and dot values stay in the reused
            // block.
            mpb.SetFloat(parent.pixelOverlayIntensityID, 0);
            ApplyMPB();
        }

        public void ApplyMPB()
        {
            if (mr != null)
            {
                mr.SetPropertyBlock(mpb);
            }
            else
            {
                renderer.SetPropertyBlock(mpb);
            }
        }
    }

    public AnimationCurve visibility = new AnimationCurve();
    public float animationTime = 1;

    [ColorUsage(false, true)]
    [Header("Material")]
    public Color[] ratingColors;

    public float pixelGridDensity = 0.8f;
    public float pixelSize = 0.4f;

    public int pulseLimit = 50;

    private int pixelOverlayIntensityID;
    private int pixelOverlayColorID;
    private int pixelUVScaleID;
    private int pixelDotScaleID;
    private int useArraysID;

    /// <summary>
    /// Active pulses, with at most one entry per renderer instance ID.
    /// </summary>
    private List<PulseInstance> pulses = new List<PulseInstance>();

    /// <summary>
    /// Resolves shader property names to IDs once; the pulses read these IDs from the component
    /// every frame.
    /// </summary>
    public void Start()
    {
        pixelOverlayIntensityID = Shader.PropertyToID("_PixelOverlayIntensity");
        pixelOverlayColorID = Shader.PropertyToID("_PixelOverlayColor");
        pixelUVScaleID = Shader.PropertyToID("_PixelOverlayUVScale");
        pixelDotScaleID = Shader.PropertyToID("_PixelOverlayDotScale");
        useArraysID = Shader.PropertyToID("_UseArrays");
    }

    // Warning: we are going to reuse the material property block as it is not used in a batch and can help with perf.
    public void Pulse(MeshRenderer mr, MaterialPropertyBlock mpb, int rating = 0)
    {
        // create new pulse instance and replace if another instance is already running
        int id = mr.GetInstanceID();
        // The loop runs backwards so RemoveAt does not shift entries still to be visited. The old
        // pulse is ended first, so its overlay drops to zero before the new one starts.
        for (int i = pulses.Count - 1; i >= 0; i--)
        {
            if (pulses[i].GetInstanceID() == id)
            {
                pulses[i].End();
                pulses.RemoveAt(i);
            }
        }
        // When more than 50 pulses remain, the request is dropped, after any older pulse on this
        // renderer has already been ended and removed.
        if (pulses.Count > 50)
        {
            return;
        }
        // The rating picks a color, clamped to the last entry: with three colors, a rating of 5
        // uses index 2.
        pulses.Add(new PulseInstance(this, mr, mpb, ratingColors[Mathf.Min(rating, ratingColors.Length - 1)]));
    }

    public void Pulse(Renderer r, MaterialPropertyBlock mpb, int rating = 0)
    {
        // create new pulse instance and replace if another instance is already running
        int id = r.GetInstanceID();
        for (int i = pulses.Count - 1; i >= 0; i--)
        {
            if (pulses[i].GetInstanceID() == id)
            {
                pulses[i].End();
                pulses.RemoveAt(i);
            }
        }
        if (pulses.Count > 50)
        {
            return;
        }
        pulses.Add(new PulseInstance(this, r, mpb, ratingColors[Mathf.Min(rating, ratingColors.Length - 1)]));
    }

    public void Update()
    {
        if (pulses.Count == 0)
        {
            return;
        }

        // Pulses past animationTime are ended and removed instead of updated. The backward loop
        // keeps indices valid while entries are removed.
        for (int i = pulses.Count - 1; i >= 0; i--)
        {
            if (pulses[i].time > animationTime)
            {
                pulses[i].End();
                pulses.RemoveAt(i);
                continue;
            }
            pulses[i].Update();
        }
    }
}
