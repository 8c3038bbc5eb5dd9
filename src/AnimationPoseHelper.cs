/*
 * Component that runs in the editor and holds an animator reference, a clip index, clip time
 * settings limited by inspector ranges, and last-seen values.
 */
using UnityEngine;

[ExecuteInEditMode]
public class AnimationPoseHelper : MonoBehaviour
{
    public Animator animator = null;
    [Range(0f,50f)] public int animationClipIndex = 0;
    [Range(0f,1f)] public float animationClipTimeRounding = 0;
    [Range(0f,1f)] public float animationClipTime = 0;
    /// <summary>
    /// Both start at -10, below any value the ranged fields allow.
    /// </summary>
    float animationClipIndexLast = -10f;
    float animationClipTimeLast = -10f;
}
