/*
 * Timeline playable behaviour that only carries a clip start time; its creation hook does nothing.
 */
using System;
using UnityEngine;
using UnityEngine.Playables;

[Serializable]
public class AnimatorBehaviour : PlayableBehaviour
{
    public float ClipStartTime;

    public override void OnPlayableCreate (Playable playable)
    {

    }
}
