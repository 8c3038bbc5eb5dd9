/*
 * Animates a pose between two transforms. UpdateTween eases position and rotation from inTransform
 * to outTransform along a curve over duration seconds, and can write the offset from inTransform
 * onto another transform. ShotController sets the duration per shot, reads the resulting pose and
 * calls Deactivate, which resets time and hides this object and its parent.
 */
using UnityEngine;
using System.Collections.Generic;

public class ShotTween : MonoBehaviour
{
    public bool availableInMainMenu = true;
    public Transform inTransform;
    public Transform outTransform;
    public float duration;
    public AnimationCurve animationCurve;
    public Transform applyToTransform;
    public float FOV = 60f;
    public int playCount;
    [Range(0f, 1f)]
    public float scrub;
    /// <summary>
    /// Read by ShotController to keep these shots from playing directly after this one.
    /// </summary>
    public List<ShotTween> dontShowBeside = new List<ShotTween>();

    private Vector3 currentPosition;
    private Quaternion currentRotation;
    private float currentTime;
    private float progress;

    public void UpdateTween()
    {
        // Unclamped, so curve values outside 0..1 overshoot the end transforms. The pose uses the
        // progress from the previous call, because time advances afterwards.
        currentPosition = Vector3.LerpUnclamped(inTransform.position, outTransform.position, animationCurve.Evaluate(progress));
        currentRotation = Quaternion.SlerpUnclamped(inTransform.rotation, outTransform.rotation, animationCurve.Evaluate(progress));

        if (applyToTransform != null)
        {
            applyToTransform.position = currentPosition - inTransform.position;
            applyToTransform.rotation = currentRotation * Quaternion.Inverse(inTransform.rotation);
        }

        currentTime += Time.deltaTime;
        // Example: 2 s into an 8 s duration gives 0.25; progress is not capped at 1.
        progress = currentTime / duration;
    }

    public void SetDuration(float newDuration)
    {
        duration = newDuration;
    }

    /// <summary>
    /// Puts the target transform at the in pose directly, rather than at a relative offset.
    /// </summary>
    public void ResetScrub()
    {
        scrub = 0f;

        if (applyToTransform != null)
        {
            applyToTransform.position = inTransform.position;
            applyToTransform.rotation = inTransform.rotation;
        }
    }

    public Vector3 GetCurrentPosition()
    {
        return currentPosition;
    }

    public Quaternion GetCurrentRotation()
    {
        return currentRotation;
    }

    /// <summary>
    /// Resets time so the next activation starts from the in pose, then hides the parent scene and
    /// this object.
    /// </summary>
    public void Deactivate()
    {
        currentTime = 0f;
        progress = 0f;
        ResetScrub();
        transform.parent.gameObject.SetActive(false);
        gameObject.SetActive(false);
    }
}
