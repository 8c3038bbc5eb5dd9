/*
 * Groups the inner and outer discs, a static outer disc, the rotation tween for the outer disc, a
 * decal and a light into one location marker, with no logic of its own.
 */
using PhantomBrigade.Overworld.Components;
using UnityEngine;
using Shapes;
using Knife.DeferredDecals;

public class WorldUIHelperStateLocationDisc : MonoBehaviour
{
    public Disc discInner;
    public Disc discOuter;
    public Disc discOuterStatic;
    public TweenRotation tweenOuter;
    public Decal decal;
    public UL_FastLight light;
}
