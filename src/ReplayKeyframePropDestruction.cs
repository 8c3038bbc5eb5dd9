/*
 * Replay keyframe subtype that adds two public integer fields and no behavior.
 */
using UnityEngine;

public class ReplayKeyframePropDestruction : ReplayKeyframe
{
    public int point;
    public int placement;

}
