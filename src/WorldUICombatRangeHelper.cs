/*
 * Holds serialized references for showing combat range and trajectory: range decals and their
 * materials, holder transforms for defensive and cone ranges, main and occluded trajectory
 * polylines, and a shadow color buffer with its texture and last settings. It has no methods, so
 * code that reads these fields does the work.
 */
using PhantomBrigade.Overworld.Components;
using UnityEngine;
using UnityEngine.Rendering;
using Knife.DeferredDecals;
using Shapes;

public class WorldUICombatRangeHelper : MonoBehaviour
{
	public Decal decalRangeCircleNew;
	public Decal decalRangeArcFalloff;

	[Space(4f)]
	public Transform holderRangeDefensive;
	public Transform holderRangeCone;

	[Space(4f)]
	public Decal decalRangeArcIn;
	public Decal decalRangeArcMid;
	public Decal decalRangeArcOut;

	public Material materialRangeArcIn;
	public Material materialRangeArcMid;
	public Material materialRangeArcOut;

	[Space(4f)]
	public Material materialRangeNew;
	public Material materialRangeArcFalloff;

	[Space(4f)]
	public Shapes.Polyline polylineTrajectoryMain;
	public Shapes.Polyline polylineTrajectoryOccluded;

	public Color32[] shadowColors;
	public Texture2D shadowTex;
	public Vector4 shadowSettingsLast;
}
