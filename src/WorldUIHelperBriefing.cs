/*
 * Collects a briefing view's shapes (disc, cone, sphere, line, polyline) and its ambient light as
 * serialized fields.
 */
using PhantomBrigade.Overworld.Components;
using UnityEngine;
using Shapes;

public class WorldUIHelperBriefing : MonoBehaviour
{
	public Disc disc;
	public Cone cone;
	public Sphere sphere;
	public Line line;
	public Polyline polyline;
	public UL_FastLight lightAmbient;
}
