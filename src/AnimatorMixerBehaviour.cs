using UnityEngine;
using UnityEngine.Playables;

/// <summary>
/// Samples the bound Animator's single clip directly, at a time set by the strongest-weighted
/// input.
/// </summary>
public class AnimatorMixerBehaviour : PlayableBehaviour
{
    AnimationClip animation;
    /// <summary>
    /// The strongest weight is reset every frame, so the input with the highest weight in the
    /// current frame sets the clip start.
    /// </summary>
    float strongestInputWeight = 0;
    float strongestClipStart = 0;
    RuntimeAnimatorController runtimeAnimController;
    string strongestName = "";

    // NOTE: This function is called at runtime and edit time.  Keep that in mind when setting the values of properties.
    public override void ProcessFrame(Playable playable, FrameData info, object playerData)
    {
        var trackBinding = playerData as Animator;
        if (!trackBinding) { return; }
        // Uses the root playable's time, which is the timeline's time rather than this clip's
        // local time.
        var endTime = playable.GetGraph().GetRootPlayable(0).GetTime();
        int inputCount = playable.GetInputCount();
        strongestInputWeight = 0;
        // Get largest clip value to sample
        for (int i = 0; i < inputCount; i++)
        {
            float inputWeight = playable.GetInputWeight(i);
            ScriptPlayable<AnimatorBehaviour> inputPlayable = (ScriptPlayable<AnimatorBehaviour>)playable.GetInput(i);
            AnimatorBehaviour input = inputPlayable.GetBehaviour();
            if (inputWeight > strongestInputWeight)
            {
                strongestInputWeight = inputWeight;
                strongestClipStart = input.ClipStartTime;
            }
        }

        // Nothing is sampled unless some input has a nonzero weight this frame.
        if (strongestInputWeight != 0)
        {

            runtimeAnimController = trackBinding.runtimeAnimatorController;
            // Check that there are animation clips in the state machine
            if (!runtimeAnimController)
            {
                return;
            }
            else if (runtimeAnimController.animationClips.Length < 1)
            {
                Debug.Log("Animator doesn't have any animation clips in it. Make sure there's ONE anim clip in the graph.");
                return;
            }
            else if (runtimeAnimController.animationClips.Length > 1)
            {
                Debug.Log("Animator has too many animation clips in it. Make sure there's only ONE anim clip in the graph.");
                return;
            }
            if (trackBinding.isActiveAndEnabled)
            {
                animation = runtimeAnimController.animationClips[0];
                // For example, a root time of 12, clip start of 10 and clip length of 4 give 0.5.
                // Values above 1 are passed on unchanged.
                float normalizedTime = (((float)endTime - strongestClipStart) / animation.length);
                // sample data
                trackBinding.Play(0, 0, normalizedTime);
                if (Application.isEditor)
                {
                    // Applies the sampled pose at once. This runs in any editor session, play mode
                    // included.
                    trackBinding.Update(Time.deltaTime);
                }
            }
        }
    }
}
