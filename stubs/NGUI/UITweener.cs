// Stand-in for NGUI's tweens (UITweener, TweenRotation): move a value from one end to the other over time, once, looping or back and forth.
using UnityEngine;

public abstract class UITweener : MonoBehaviour
{
    public enum Style { Once, Loop, PingPong }

    public Style style = Style.Once;
    public float delay;
    public float duration = 1f;
    public bool ignoreTimeScale = true;

    private float mFactor;
    private float mDirection = 1f;
    private float mStartTime = -1f;

    public float tweenFactor
    {
        get => mFactor;
        set => mFactor = Mathf.Clamp01(value);
    }

    /// <summary>How far the factor moves per second, signed by the direction of play.</summary>
    public float amountPerDelta => duration == 0f ? 1000f * mDirection : mDirection / duration;

    /// <summary>Back to the start, so it plays again from the beginning when next enabled.</summary>
    public void ResetToBeginning()
    {
        mStartTime = -1f;
        mFactor = mDirection < 0f ? 1f : 0f;
        Sample(mFactor);
    }

    private void Update()
    {
        float delta = ignoreTimeScale ? Time.unscaledDeltaTime : Time.deltaTime;
        float time = ignoreTimeScale ? Time.unscaledTime : Time.time;
        if (mStartTime < 0f)
            mStartTime = time + delay;
        if (time < mStartTime)
            return;

        mFactor += amountPerDelta * delta;

        if (style == Style.Loop)
        {
            if (mFactor > 1f)
                mFactor -= Mathf.Floor(mFactor);
        }
        else if (style == Style.PingPong)
        {
            if (mFactor > 1f)
            {
                mFactor = 1f - (mFactor - Mathf.Floor(mFactor));
                mDirection = -1f;
            }
            else if (mFactor < 0f)
            {
                mFactor = -mFactor;
                mFactor -= Mathf.Floor(mFactor);
                mDirection = 1f;
            }
        }

        if (style == Style.Once && (duration == 0f || mFactor > 1f || mFactor < 0f))
        {
            mFactor = Mathf.Clamp01(mFactor);
            Sample(mFactor);
            enabled = false;
            return;
        }
        Sample(mFactor);
    }

    public void Sample(float factor)
    {
        OnUpdate(Mathf.Clamp01(factor));
    }

    protected abstract void OnUpdate(float factor);
}

public class TweenRotation : UITweener
{
    public Vector3 from;
    public Vector3 to;

    public Quaternion value
    {
        get => transform.localRotation;
        set => transform.localRotation = value;
    }

    /// <summary>The Euler angles lerped component by component, so a turn of 360 degrees or more spins fully.</summary>
    protected override void OnUpdate(float factor)
    {
        value = Quaternion.Euler(new Vector3(
            Mathf.Lerp(from.x, to.x, factor),
            Mathf.Lerp(from.y, to.y, factor),
            Mathf.Lerp(from.z, to.z, factor)));
    }
}
