/*
 * Outer, inner and war border polylines plus a list of escalation polylines for one province;
 * WorldUIOverworld spawns one per province and fills its points.
 */
using System.Collections.Generic;
using PhantomBrigade.Overworld.Components;
using UnityEngine;
using Shapes;

public class WorldUIHelperProvinceLines : MonoBehaviour
{
	public Polyline lineOuter;
	public Polyline lineInner;
	public Polyline lineWar;
	public List<Polyline> linesEscalation;
}
