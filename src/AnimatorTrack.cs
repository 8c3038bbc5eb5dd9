/*
 * Timeline track bound to an Animator that holds AnimatorClip clips. Its mixer is an
 * AnimatorMixerBehaviour script playable with one input per clip on the track.
 */
using System.Runtime.CompilerServices;
using UnityEngine;
using UnityEngine.Timeline;
using UnityEngine.Playables;

[TrackColor(0.4980392f, 0.9882354f, 0.8941177f)]
[TrackClipType(typeof(AnimatorClip))]
[TrackBindingType(typeof(Animator))]
public class AnimatorTrack : TrackAsset
{
	public override Playable CreateTrackMixer(PlayableGraph graph, GameObject go, int inputCount)
	{
		return ScriptPlayable<AnimatorMixerBehaviour>.Create(graph, inputCount);
	}
}
