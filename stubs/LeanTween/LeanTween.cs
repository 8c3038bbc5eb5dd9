// Stand-in for the LeanTween tweening library: runs value, scale and local-rotation tweens each frame and calls back.
using System;
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Tweens run on a hidden object whose Update steps every live tween by the frame's time (scaled or
/// unscaled, per tween), eases the ratio, hands the value on, and drops the tween once it is done.
/// </summary>
public class LeanTween : MonoBehaviour
{
    private static readonly List<LTDescr> tweens = new List<LTDescr>();
    private static LeanTween runner;

    public static LTDescr value(GameObject gameObject, float from, float to, float time)
    {
        return Add(new LTDescr(gameObject, LTDescr.Kind.Value, new Vector3(from, 0f, 0f), new Vector3(to, 0f, 0f), time));
    }

    /// <summary>A value tween that hands each step to the given callback.</summary>
    public static LTDescr value(GameObject gameObject, Action<float> callOnUpdate, float from, float to, float time)
    {
        return value(gameObject, from, to, time).setOnUpdate(callOnUpdate);
    }

    public static LTDescr value(GameObject gameObject, Vector3 from, Vector3 to, float time)
    {
        return Add(new LTDescr(gameObject, LTDescr.Kind.Value, from, to, time));
    }

    public static LTDescr scale(GameObject gameObject, Vector3 to, float time)
    {
        return Add(new LTDescr(gameObject, LTDescr.Kind.Scale, gameObject.transform.localScale, to, time));
    }

    public static LTDescr rotateLocal(GameObject gameObject, Vector3 to, float time)
    {
        return Add(new LTDescr(gameObject, LTDescr.Kind.RotateLocal, gameObject.transform.localEulerAngles, to, time));
    }

    public static bool isTweening(GameObject gameObject)
    {
        for (int i = 0; i < tweens.Count; i++)
        {
            if (!tweens[i].cancelled && (object)tweens[i].gameObject == gameObject)
                return true;
        }
        return false;
    }

    public static void cancel(GameObject gameObject)
    {
        for (int i = tweens.Count - 1; i >= 0; i--)
        {
            if ((object)tweens[i].gameObject == gameObject)
            {
                tweens[i].cancelled = true;
                tweens.RemoveAt(i);
            }
        }
    }

    public static void cancelIfTweening(GameObject gameObject)
    {
        if (isTweening(gameObject))
            cancel(gameObject);
    }

    private static LTDescr Add(LTDescr tween)
    {
        if (runner == null)
        {
            var host = new GameObject("~LeanTween");
            DontDestroyOnLoad(host);
            runner = host.AddComponent<LeanTween>();
        }
        tweens.Add(tween);
        return tween;
    }

    private void Update()
    {
        // A copy, so callbacks may start or cancel tweens while this frame's pass runs.
        var pass = tweens.ToArray();
        for (int i = 0; i < pass.Length; i++)
        {
            var tween = pass[i];
            if (tween.cancelled)
                continue;
            // A tween whose object was destroyed goes with it.
            if (tween.gameObject == null)
            {
                tween.cancelled = true;
                tweens.Remove(tween);
                continue;
            }
            if (tween.Step(tween.useUnscaledTime ? Time.unscaledDeltaTime : Time.deltaTime))
            {
                tween.cancelled = true;
                tweens.Remove(tween);
                tween.Complete();
            }
        }
    }
}

/// <summary>One tween: its target, span, ease and callbacks. Each setter returns the tween for chaining.</summary>
public class LTDescr
{
    internal enum Kind { Value, Scale, RotateLocal }

    internal readonly GameObject gameObject;
    internal readonly Kind kind;
    internal readonly Vector3 from;
    internal readonly Vector3 to;
    internal readonly float time;
    internal float passed;
    internal bool cancelled;
    internal bool useUnscaledTime;
    internal LeanTweenType easeType = LeanTweenType.linear;
    internal bool punch;
    internal AnimationCurve easeCurve;

    private Action<float> onUpdateFloat;
    private Action<float, object> onUpdateFloatObject;
    private Action<Vector3, object> onUpdateVector3Object;
    private Action onComplete;
    private Action<object> onCompleteObject;
    private object onUpdateParam;
    private object onCompleteParam;

    internal LTDescr(GameObject gameObject, Kind kind, Vector3 from, Vector3 to, float time)
    {
        this.gameObject = gameObject;
        this.kind = kind;
        this.from = from;
        this.to = to;
        this.time = time;
    }

    public LTDescr setEase(LeanTweenType easeType)
    {
        this.easeType = easeType;
        punch = false;
        easeCurve = null;
        return this;
    }

    /// <summary>Eases by the curve: the time ratio in, the progress out.</summary>
    public LTDescr setEase(AnimationCurve easeCurve)
    {
        this.easeCurve = easeCurve;
        punch = false;
        return this;
    }

    /// <summary>Out to the end value and back to the start, in shrinking swings.</summary>
    public LTDescr setEasePunch()
    {
        punch = true;
        return this;
    }

    public LTDescr setIgnoreTimeScale(bool useUnScaledTime)
    {
        this.useUnscaledTime = useUnScaledTime;
        return this;
    }

    public LTDescr setOnUpdate(Action<float> onUpdate)
    {
        onUpdateFloat = onUpdate;
        return this;
    }

    /// <summary>A null parameter keeps the one given to setOnUpdateParam.</summary>
    public LTDescr setOnUpdate(Action<float, object> onUpdate, object onUpdateParam = null)
    {
        onUpdateFloatObject = onUpdate;
        if (onUpdateParam != null)
            this.onUpdateParam = onUpdateParam;
        return this;
    }

    public LTDescr setOnUpdate(Action<Vector3, object> onUpdate, object onUpdateParam = null)
    {
        onUpdateVector3Object = onUpdate;
        if (onUpdateParam != null)
            this.onUpdateParam = onUpdateParam;
        return this;
    }

    public LTDescr setOnUpdateParam(object onUpdateParam)
    {
        this.onUpdateParam = onUpdateParam;
        return this;
    }

    public LTDescr setOnComplete(Action onComplete)
    {
        this.onComplete = onComplete;
        return this;
    }

    public LTDescr setOnComplete(Action<object> onComplete, object onCompleteParam = null)
    {
        onCompleteObject = onComplete;
        if (onCompleteParam != null)
            this.onCompleteParam = onCompleteParam;
        return this;
    }

    public LTDescr setOnCompleteParam(object onCompleteParam)
    {
        this.onCompleteParam = onCompleteParam;
        return this;
    }

    /// <summary>Advances by dt and applies the value; true once the end is reached.</summary>
    internal bool Step(float dt)
    {
        passed += dt;
        float ratio = time > 0f ? Mathf.Clamp01(passed / time) : 1f;
        float eased = punch ? LeanTweenEase.Punch(ratio)
            : easeCurve != null ? easeCurve.Evaluate(ratio)
            : LeanTweenEase.Evaluate(easeType, ratio);
        Vector3 value = from + (to - from) * eased;
        switch (kind)
        {
            case Kind.Scale:
                gameObject.transform.localScale = value;
                break;
            case Kind.RotateLocal:
                gameObject.transform.localEulerAngles = value;
                break;
        }
        onUpdateFloat?.Invoke(value.x);
        onUpdateFloatObject?.Invoke(value.x, onUpdateParam);
        onUpdateVector3Object?.Invoke(value, onUpdateParam);
        return ratio >= 1f;
    }

    internal void Complete()
    {
        onComplete?.Invoke();
        onCompleteObject?.Invoke(onCompleteParam);
    }
}
