/*
 * References for one combat strike marker: a directional holder transform, a disc, a polyline, a
 * decal and a custom light.
 */
using PhantomBrigade.Overworld.Components;
using UnityEngine;
using Knife.DeferredDecals;
using Shapes;

public class WorldUIHelperCombatStrike : MonoBehaviour
{
	public Transform holderDirectional;
	public Disc disc;
	public Polyline line;
	public Decal decal;
	public UL_FastLightCustom light;
}
