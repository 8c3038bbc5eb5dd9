/*
 * Animates a highlight sprite that slides between two positions and a fill sprite that grows and
 * shrinks, each only if it is assigned. Play starts a tween from 0 to 1 that ignores time scale,
 * and OnValue maps each value onto both sprites. When a run completes, the tween restarts if
 * looping is on, and disabling the object cancels it.
 */
using UnityEngine;

public class CIHelperSpriteHighlight : MonoBehaviour
{
    public bool mirror;

    public UISprite highlightSprite;
    public Vector2 highlightPositionFrom;
    public Vector2 highlightPositionTo;

    public UISprite fillSprite;
    public bool fillInvert;

    public float duration = 1f;
    public bool loop = true;
    public bool playOnEnable = true;

    bool animateHighlight;
    bool animateFill;

    bool forward;

    void Awake()
    {
        animateHighlight = highlightSprite != null;
        animateFill = fillSprite != null;
    }

    void OnEnable()
    {
        if (playOnEnable)
        {
            Play();
        }
    }

    void OnDisable()
    {
        LeanTween.cancel(gameObject);
    }

    public void Play()
    {
        // forward starts false, so the first run goes from 1 to 0, and mirror flips it after each
        // run so that loops alternate direction.
        float valueFrom = forward ? 0f : 1f;
        float valueTo = 1f - valueFrom;
        
        LeanTween.cancel(gameObject);
        var tween = LeanTween.value(gameObject, valueFrom, valueTo, duration);
        tween.setEase(LeanTweenType.easeInOutExpo);
        tween.setIgnoreTimeScale(true);
        tween.setOnUpdate(OnValue);
        tween.setOnComplete(OnComplete);
    }

    void OnValue(float value)
    {
        // Folds the value into a peak: 0 and 1 give 0, 0.5 gives 1, and 0.25 gives 1 - 0.5² =
        // 0.75.
        float valueProc = Mathf.Abs((value * 2f) - 1f);
        valueProc = Mathf.Pow(valueProc, 2f);
        valueProc = 1 - valueProc;

        if (animateFill)
        {
            // The fill direction flips at the midpoint, so the fill grows in one direction and
            // shrinks in the other.
            if (value < 0.5f)
            {
                fillSprite.invert = fillInvert;
            }
            else
            {
                fillSprite.invert = !fillInvert;
            }
            
            fillSprite.fillAmount = valueProc;
        }

        if (animateHighlight)
        {
            highlightSprite.transform.localPosition = Vector2.Lerp(highlightPositionFrom, highlightPositionTo, value);
            highlightSprite.alpha = valueProc;
        }
    }

    void OnComplete()
    {
        if (loop)
        {
            if (mirror)
            {
                forward = !forward;
            }

            Play();
        }
    }
}
