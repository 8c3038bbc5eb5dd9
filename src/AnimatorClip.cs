/*
 * Timeline clip asset that reports looping support and creates each playable from its template
 * AnimatorBehaviour, so the template's ClipStartTime is what the mixer reads for that clip.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;
using UnityEngine.Timeline;

[Serializable]
public class AnimatorClip : PlayableAsset, ITimelineClipAsset
{
    public AnimatorBehaviour template = new AnimatorBehaviour ();
    
    public ClipCaps clipCaps
        { get { return ClipCaps.Looping; } }
    
    public override Playable CreatePlayable (PlayableGraph graph, GameObject owner)
    {
        var playable = ScriptPlayable<AnimatorBehaviour>.Create (graph, template);
        playable.GetBehaviour ();
        return playable;
    }
}
