/*
 * Shows and hides groups of UI objects by driving one progress value between 0 (hidden) and 1
 * (visible). That value is applied to panel elements, sprites and widgets through their own hidden
 * and visible values. SetVisible records the target state, optionally activates elements and
 * queues popups. It then either jumps to the end, starts a LeanTween on this object, or waits in
 * realtime before tweening. Each path finishes in OnAnimationEnd, which deactivates elements when
 * not fully shown and runs the completion callback. Start, or an earlier SetVisible or CheckStart,
 * snaps everything to the startHidden state.
 */
using PhantomBrigade.Mods;
using UnityEngine;
using System.Collections.Generic;
using System.Collections;
using System;
using Entitas;
using System.Linq;
using System.Text;
using PhantomBrigade.Functions;
using Debug = UnityEngine.Debug;
using Sirenix.OdinInspector;

[System.Serializable]
public class UIHideableSprite : UIHideableWidget
{
    public bool fillUsed;
    public float fillHidden;
    public float fillVisible = 1f;

    /// <summary>
    /// This hides the base method rather than overriding it, so the fill step runs only when the
    /// call goes through a UIHideableSprite reference, as UIHideable's sprites list does. Fill
    /// lerps from fillHidden to fillVisible, so 0 to 1 at time 0.25 gives 0.25.
    /// </summary>
    public new void Animate(float time)
    {
        base.Animate(time);

        UISprite sprite = widget as UISprite;
        if (sprite == null)
            return;

        if (fillUsed)
            sprite.fillAmount = Mathf.Lerp(fillHidden, fillVisible, time);
    }
}

[System.Serializable]
public class UIHideableWidget
{
    public UIWidget widget;

    public bool positionUsed;
    public Vector3 positionHidden;
    public Vector3 positionVisible;

    public bool rotationUsed;
    public float rotationHidden;
    public float rotationVisible;

    public bool alphaUsed = true;
    public float alphaHidden;
    public float alphaVisible = 1f;

    /// <summary>
    /// Time 0 applies the hidden values and time 1 the visible ones. Rotation drives only the Z
    /// angle, so hidden 0 and visible 90 at time 0.5 give 45 degrees.
    /// </summary>
    public virtual void Animate(float time)
    {
        Transform tr = widget.transform;

        if (positionUsed)
            tr.localPosition = Vector3.Lerp(positionHidden, positionVisible, time);

        if (rotationUsed)
            tr.localRotation = Quaternion.Euler(0f, 0f, Mathf.Lerp(rotationHidden, rotationVisible, time));

        if (alphaUsed)
            widget.alpha = Mathf.Lerp(alphaHidden, alphaVisible, time);
    }
}

[System.Serializable]
public class UIHideableWidgetPopup
{
    public UIWidget widget;
    public Vector3 offset;
}

public class UIHideable : MonoBehaviour
{
    public bool setActive = true;
    public bool startHidden = true;
    public bool visible = true;
    public bool log;

    public float duration = 0.35f;
    public float delayPerPopup = 0.05f;
    public bool durationOutUsed = false;
    public float durationOut = 0.35f;
    public LeanTweenType easingIn = LeanTweenType.easeInCubic;
    public LeanTweenType easingOut = LeanTweenType.easeOutCubic;

    public bool curveInUsed;
    public AnimationCurve curveIn;
    public bool curveOutUsed;
    public AnimationCurve curveOut;

    [Space(8f)]
    public List<UIHideableElement> elements = new List<UIHideableElement>();
    public List<UIWidget> anchoredWidgetList = new List<UIWidget>();
    public List<UIHideableWidgetPopup> popupWidgetList = new List<UIHideableWidgetPopup>();
    public List<UIHideableSprite> sprites = new List<UIHideableSprite>();
    public List<UIHideableWidget> widgets = new List<UIHideableWidget>();

    private bool invertPositionHidden;
    /// <summary>
    /// Raw tween progress before any curve is applied. A hide tween starts from this value, so
    /// hiding partway through a show continues from the current point.
    /// </summary>
    private float valueCurrent = 1f;
    private float delayBeforeCallback;
    private float delayBeforeAnimation;
    private Action callbackOnComplete;
    private bool busy;
    private bool started;

    private Coroutine coroutineDelayedCallback;
    private Coroutine coroutineDelayedAnimation;
    private Coroutine delayCoroutine;

    float realtimeBase;
    float realtime;
    float time;
    StringBuilder sb = new StringBuilder();

    void Awake()
    {
        foreach (var element in elements)
            element.RefreshTransform();
    }

    /// <summary>
    /// Snaps to the startHidden state without a tween. The OnAnimationEnd call also deactivates
    /// elements when starting hidden with setActive on. The started flag lets SetVisible and
    /// CheckStart run this earlier than Unity would, without it repeating later.
    /// </summary>
    void Start()
    {
        if (!started)
        {
            started = true;

            visible = !startHidden;

            OnAnimationStep(startHidden ? 0f : 1f);
            OnAnimationEnd();

            if (startHidden && log)
                Debug.Log("Animating hideable " + gameObject.name + " to hidden state", gameObject);

            realtimeBase = Time.realtimeSinceStartup;
        }
    }

    public void CheckStart()
    {
        if (!started)
            Start();
    }

    void Update()
    {
        realtime = Time.realtimeSinceStartup - realtimeBase;
        time += Time.deltaTime;
    }

    public bool IsVisible()
    {
        return visible;
    }

    public bool IsAnimating()
    {
        return busy;
    }

    /// <summary>
    /// True when no element is configured.
    /// </summary>
    bool ShowAutoConfig()
    {
        return elements == null || elements.Count == 0;
    }

    // Auto-configuration, allows user to create hideable with nothing but a panel and this component
    void AutoConfig()
    {
        var panel = gameObject.GetComponent<UIPanel>();
        if (panel == null)
            return;

        // Replaces any existing element list with a single element that fades the panel alpha from
        // 0 to 1, with position and rotation animation off.
        elements = new List<UIHideableElement>();
        var element1 = new UIHideableElement();
        elements.Add(element1);

        element1.transform = panel.transform;
        element1.panel = panel;
        element1.positionHidden = panel.transform.position;
        element1.positionVisible = panel.transform.position;
        element1.rotationHidden = element1.rotationVisible = Vector3.zero;
        element1.alphaHidden = 0f;
        element1.alphaVisible = 1f;
        element1.animatePosition = false;
        element1.animateRotation = false;
        element1.animateAlpha = true;
    }

    /// <summary>
    /// Reapplies the current state at once with no tween, including deactivating elements when
    /// hidden.
    /// </summary>
    public void RefreshVisibility()
    {
        OnAnimationStep(visible ? 1f : 0f);
        OnAnimationEnd();
    }

    void SetVisibleTrue()
    {
        SetVisible(true);
    }

    void SetVisibleFalse()
    {
        SetVisible(false);
    }

    /// <summary>
    /// Does nothing but run the callback when the state already matches, even if a tween is still
    /// running or waiting for its delay toward that same state.
    /// </summary>
    public void SetVisible(bool state = true, bool instant = false, float delayBeforeAnimation = 0f, float delayBeforeCallback = 0f, Action callback = null, bool invertPositionHidden = false, bool skipActivation = false)
    {
        if (log)
        {
            Debug.Log("UIHideable | SetVisible" +
                " | Object: " + gameObject.name +
                " | Currently visible: " + this.visible +
                " | New state: " + state +
                " | Delay before animation: " + Mathf.Max(0f, delayBeforeAnimation) +
                (callback != null ? " | Callback present, delayed by: " + delayBeforeCallback : string.Empty));
        }

        if (!started)
        {
            Start();
        }

        // Start has already run, but a disabled component rejects the request before any state
        // changes, leaving visible as it was.
        if (!this.enabled)
        {
            Debug.LogWarning("UIHideable | SetVisible" +
                " | Object: " + gameObject.name +
                " | Currently visible: " + this.visible +
                " | New state: " + state +
                " | Component is disabled, aborting the request");
            return;
        }

        // A delayed animation that is still waiting is dropped when the state changes, so only the
        // newest request decides the final animation; one toward the same state is kept.
        if (coroutineDelayedAnimation != null && this.visible != state)
            Co.StopAndClear(ref coroutineDelayedAnimation);

        if (this.visible == state)
        {
            if (callback != null)
                callback();
            return;
        }

        this.visible = state;
        this.delayBeforeCallback = Mathf.Max(0f, delayBeforeCallback);
        this.delayBeforeAnimation = Mathf.Max(0f, delayBeforeAnimation);
        this.callbackOnComplete = callback;
        this.invertPositionHidden = invertPositionHidden;

        // A show always tweens up from 0, even if a hide was half done. A hide starts from the
        // current progress.
        valueCurrent = state ? 0f : valueCurrent;

        // Elements are activated before the tween so they are visible while fading in.
        // Deactivation on hide waits for OnAnimationEnd.
        if (state && setActive && !skipActivation)
            SetElementsActive(true);

        if (Application.isPlaying & state)
        {
            float delay = 0f;
            // Each non-null popup gets a delay that grows by delayPerPopup, so three popups at
            // 0.05 get 0, 0.05 and 0.1 seconds. Null entries do not advance the delay.
            foreach (var popup in popupWidgetList)
            {
                if (popup != null)
                {
                    CIViewSharedPopups.AddPopupOnWidget(popup.widget, popup.offset, delay);
                    delay += delayPerPopup;
                }
            }
        }

        if (Application.isPlaying)
        {
            if (instant)
            {
                OnAnimationStep(state ? 1f : 0f);
                OnAnimationEnd();
            }
            else
            {
                busy = true;

                if (delayBeforeAnimation <= 0f)
                {
                    // Cancels any tween still running on this object so the new one alone drives
                    // the progress value.
                    LeanTween.cancelIfTweening(gameObject);

                    // A hide uses durationOut when durationOutUsed is on. Showing eases with
                    // easingOut and hiding with easingIn, and the tween ignores time scale, so a
                    // time scale of zero does not stall it.
                    float duration = !state && durationOutUsed ? durationOut : this.duration;
                    var tween = LeanTween.value(gameObject, valueCurrent, state ? 1f : 0f, duration);
                    tween.setEase(state ? easingOut : easingIn);
                    tween.setIgnoreTimeScale(true);
                    tween.setOnUpdate(OnAnimationStep);
                    tween.setOnComplete(OnAnimationEnd);
                }
                else
                {
                    // The delay is measured in realtime, and the coroutine reads visible only when
                    // it fires.
                    coroutineDelayedAnimation = Co.Run(DelayedAnimationIE(delayBeforeAnimation));
                }
            }
        }
        else
        {
            // Outside play mode the callback is dropped and the end state is applied at once.
            this.callbackOnComplete = null;
            OnAnimationStep(state ? 1f : 0f);
            OnAnimationEnd();
        }
    }

    void OnDestroy()
    {
        LeanTween.cancelIfTweening(gameObject);
    }

    /// <summary>
    /// Waits in realtime, then tweens toward the state current at that moment, choosing duration
    /// and easing the same way as the undelayed path.
    /// </summary>
    IEnumerator DelayedAnimationIE(float delay)
    {
        yield return new WaitForSecondsRealtime(delay);
        coroutineDelayedAnimation = null;
        LeanTween.cancelIfTweening(gameObject);
        float duration = !visible && durationOutUsed ? durationOut : this.duration;
        var tween = LeanTween.value(gameObject, valueCurrent, visible ? 1f : 0f, duration);
        tween.setEase(visible ? easingOut : easingIn);
        tween.setIgnoreTimeScale(true);
        tween.setOnUpdate(OnAnimationStep);
        tween.setOnComplete(OnAnimationEnd);
    }

    /// <summary>
    /// valueCurrent keeps the raw progress before the curve, so curves only shape what is
    /// displayed. curveIn applies while heading to visible and curveOut while heading to hidden.
    /// Null list entries are skipped.
    /// </summary>
    void OnAnimationStep(float value)
    {
        valueCurrent = value;

        if (visible)
        {
            if (curveInUsed && curveIn != null)
                value = curveIn.Evaluate(value);
        }
        else
        {
            if (curveOutUsed && curveOut != null)
                value = curveOut.Evaluate(value);
        }

        for (int i = 0; i < elements.Count; i++)
        {
            var element = elements[i];
            if (element != null)
                element.Evaluate(value, invertPositionHidden);
        }

        for (int i = 0; i < sprites.Count; i++)
        {
            var sprite = sprites[i];
            if (sprite != null)
                sprite.Animate(value);
        }

        for (int i = 0; i < widgets.Count; i++)
        {
            var widget = widgets[i];
            if (widget != null)
                widget.Animate(value);
        }
    }

    /// <summary>
    /// Activation first rebinds each element's transform to its panel and warns when neither is
    /// set. Deactivation only touches elements that have a transform. Elements with
    /// subjectToActivation off are never toggled.
    /// </summary>
    public void SetElementsActive(bool active)
    {
        if (active)
        {
            for (int i = 0; i < elements.Count; i++)
            {
                var element = elements[i];
                if (element != null)
                {
                    element.RefreshTransform();

                    if (element.transform != null)
                    {
                        if (element.subjectToActivation)
                            element.transform.gameObject.SetActive(true);
                    }
                    else
                    {
                        Debug.LogWarning(string.Format("Element {0} in hideable {1} has no transform nor a panel", i, gameObject.name));
                    }
                }
            }
        }
        else
        {
            for (int i = 0; i < elements.Count; i++)
            {
                var element = elements[i];
                if (element != null && element.subjectToActivation && element.transform != null)
                    element.transform.gameObject.SetActive(false);
            }
        }
    }

    /// <summary>
    /// Any progress below 1 counts as not fully shown, so with setActive on the elements are
    /// deactivated; a show that completes at 1 leaves them active. The callback runs immediately
    /// when its delay is exactly 0. Otherwise it runs after a realtime wait that replaces any
    /// pending delayed callback.
    /// </summary>
    void OnAnimationEnd()
    {
        busy = false;

        if (valueCurrent < 1f && setActive)
            SetElementsActive(false);

        if (callbackOnComplete != null && Application.isPlaying)
        {
            if (delayBeforeCallback == 0f)
            {
                callbackOnComplete();
            }
            else
            {
                if (coroutineDelayedCallback != null)
                    Co.StopAndClear(ref coroutineDelayedCallback);

                coroutineDelayedCallback = Co.Run(DelayedCallbackIE(delayBeforeCallback, callbackOnComplete));
            }
        }
    }

    IEnumerator DelayedCallbackIE(float delayBeforeCallback, Action callbackOnComplete = null)
    {
        yield return new WaitForSecondsRealtime(delayBeforeCallback);
        if (callbackOnComplete != null)
            callbackOnComplete();
    }
}
[System.Serializable]
public class UIHideableElement
{
    public Transform transform;
    // Assigned to collect initial values and gather alpha
    public UIPanel panel;
    // Animation toggles
    public bool animatePosition, animateRotation;
    // Initial values
    public Vector3 positionHidden = Vector3.zero, positionVisible = Vector3.zero;
    public Vector3 rotationHidden = Vector3.zero, rotationVisible = Vector3.zero;
    // Initial alpha and toggle for animating alpha, it will grab the initial value from panel
    public bool animateAlpha = true;
    public float alphaHidden, alphaVisible = 1f;

    public bool subjectToActivation = true;

    public UIHideableElement()
    {
        alphaHidden = 0f;
        alphaVisible = 1f;
    }

    /// <summary>
    /// Value 0 gives the hidden pose and 1 the visible one. invertPositionHidden negates the hidden
    /// position: hidden (200, 0, 0) becomes (-200, 0, 0), so value 0.5 toward visible (0, 0, 0)
    /// gives (-100, 0, 0).
    /// </summary>
    public void Evaluate(float value, bool invertPositionHidden)
    {
        if (transform != null)
        {
            if (animatePosition)
                transform.localPosition = Vector3.Lerp(invertPositionHidden ? -positionHidden : positionHidden, positionVisible, value);
            // Euler angles are lerped per component, so hidden Z 350 to visible Z 10 turns through
            // 340 degrees rather than 20.
            if (animateRotation)
                transform.localRotation = Quaternion.Euler(Vector3.Lerp(rotationHidden, rotationVisible, value));
        }

        if (panel != null && animateAlpha)
            panel.alpha = Mathf.Lerp(alphaHidden, alphaVisible, value);
    }

    /// <summary>
    /// Captures the current local pose and panel alpha as the hidden values after rebinding the
    /// transform to the panel. SetVisibleValuesFromPanel does the same for the visible values.
    /// </summary>
    public void SetHiddenValuesFromPanel()
    {
        RefreshTransform();

        if (transform != null)
        {
            positionHidden = transform.localPosition;
            rotationHidden = transform.localRotation.eulerAngles;
        }

        if (panel != null)
            alphaHidden = panel.alpha;
    }

    public void SetVisibleValuesFromPanel()
    {
        RefreshTransform();

        if (transform != null)
        {
            positionVisible = transform.localPosition;
            rotationVisible = transform.localRotation.eulerAngles;
        }

        if (panel != null)
            alphaVisible = panel.alpha;
    }

    /// <summary>
    /// When a panel is set, its transform replaces whatever transform was assigned.
    /// </summary>
    public void RefreshTransform()
    {
        if (panel != null && transform != panel.transform)
            transform = panel.transform;
    }
}
