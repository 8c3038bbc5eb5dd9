/*
 * Draws the world-space combat overlays: melee and dash path previews, weapon range circles and
 * cones with raycast shadow textures and projectile trajectories, scenario state markers (location
 * discs and rectangles, destructible volume outlines with per-cell cubes), splash and strike
 * effects, and map boundary decals. One MonoBehaviour stores itself in a static field in Awake,
 * and the static entry points reach the scene objects through it, many after IsSafe confirms play
 * mode and a live instance. Each visual group is a serialized link object with a holder
 * GameObject, a prefab and an instance collection. Range helpers are keyed by integer id, state
 * markers by string key, and splash and strike instances sit in pooled lists that are reset before
 * each redraw. State markers follow a cycle: OnStateSetup builds them hidden,
 * RefreshStateVisibility or OnStateVisibility shows them, the value, position and ping calls
 * update them, and OnStateLocationCleanup destroys them.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Shapes;
using Knife.DeferredDecals;
using PhantomBrigade;
using PhantomBrigade.Data;
using Area;
using PhantomBrigade.Action.Components;
using PhantomBrigade.Combat;
using PhantomBrigade.Combat.Components;
using PhantomBrigade.Combat.Systems;
using PhantomBrigade.Functions;

public class WorldUICombat : MonoBehaviour
{
	/// <summary>
	/// The one scene instance, assigned in Awake. Static methods dereference it, and IsSafe is the
	/// guard most of them use before doing so; Unity's overloaded null check also treats a
	/// destroyed instance as null.
	/// </summary>
	private static WorldUICombat ins;

	/// <summary>
	/// Serialized link groups. In the methods that check them, a missing link or holder turns that
	/// group's calls into no-ops rather than errors.
	/// </summary>
	public WorldUICombatLinkMelee meleeLink;
	public WorldUICombatLinkDash dashLink;
	public WorldUICombatLinkRange rangeLink;
	public WorldUICombatLinkStateLocation stateLocationLink;
	public WorldUICombatLinkStateVolume stateVolumeLink;
	public WorldUICombatLinkStrike strikeLink;
	public WorldUICombatLinkSplash splashLink;
	public WorldUICombatLinkTargetingDirectional targetingDirectionalLink;
	public WorldUICombatLinkMapBoundaries mapBoundariesLink;

	/// <summary>
	/// Property IDs are resolved once so the per-frame SetFloat, SetVector and SetTexture calls
	/// skip string lookups.
	/// </summary>
	private static int shaderID_ShadowTex = Shader.PropertyToID("_ShadowTex");
	private static int shaderID_ShadowSettings = Shader.PropertyToID("_ShadowSettings");
	private static int shaderID_DecalFillAmount = Shader.PropertyToID("_FillAmount");
	private static int shaderID_DecalFillSettingsRadial = Shader.PropertyToID("_FillSettingsRadial");

	/// <summary>
	/// Scratch lists shared by every OnRangeDisplay call. They are cleared and rebuilt for each
	/// helper's trajectory and handed to that helper's polylines through SetPoints, so nothing
	/// should keep them between calls.
	/// </summary>
	private static List<Vector3> trajectoryPointsMain = new List<Vector3>();
	private static List<Vector3> trajectoryPointsOccluded = new List<Vector3>();

	/// <summary>
	/// Color property IDs written into the material property block applied to each volume cube.
	/// </summary>
	private static readonly int shaderID_ContactColor = Shader.PropertyToID("_ContactColor");
	private static readonly int shaderID_DeepColor = Shader.PropertyToID("_DeepColor");

	/// <summary>
	/// Resets each group at startup. Melee and dash start hidden until painted. The keyed and
	/// pooled groups have their spawned children destroyed and their collections emptied, so no
	/// entry points at a destroyed object. Map boundaries stay hidden until SetPlanningUIActive
	/// turns them on. The directional targeting group is left as authored.
	/// </summary>
	private void Awake()
	{
		// Must run first, because the map-boundary block at the end reads the link through ins.
		ins = this;

		if (meleeLink != null && meleeLink.holder != null)
		{
			meleeLink.holder.SetActive(false);
		}

		if (dashLink != null && dashLink.holder != null)
		{
			dashLink.holder.SetActive(false);
		}

		if (stateLocationLink != null && stateLocationLink.holder != null)
		{
			// ClearChildren destroys the spawned markers, and the four dictionaries are emptied in
			// the same step; without that, later ContainsKey lookups would still find keys that
			// lead to destroyed instances.
			UtilityGameObjects.ClearChildren(stateLocationLink.holder);
			stateLocationLink.instancesStateDisc.Clear();
			stateLocationLink.instancesStateLine.Clear();
			stateLocationLink.instancesRetreatDisc.Clear();
			stateLocationLink.instancesRetreatLine.Clear();
			stateLocationLink.holder.SetActive(true);
		}

		if (stateVolumeLink != null && stateVolumeLink.holder != null)
		{
			UtilityGameObjects.ClearChildren(stateVolumeLink.holder);
			stateVolumeLink.instances.Clear();
			stateVolumeLink.holder.SetActive(true);
		}

		if (rangeLink != null && rangeLink.holder != null)
		{
			UtilityGameObjects.ClearChildren(rangeLink.holder);
			rangeLink.instances.Clear();
			rangeLink.holder.SetActive(true);
		}

		if (strikeLink != null && strikeLink.holder != null)
		{
			UtilityGameObjects.ClearChildren(strikeLink.holder);
			strikeLink.instances.Clear();
			strikeLink.holder.SetActive(true);
		}

		if (splashLink != null && splashLink.holder != null)
		{
			UtilityGameObjects.ClearChildren(splashLink.holder);
			splashLink.instances.Clear();
			splashLink.holder.SetActive(true);
		}

		if (mapBoundariesLink != null && mapBoundariesLink.holder != null)
		{
			ins.mapBoundariesLink.holder.SetActive(false);
		}
	}

	/// <summary>
	/// Returns false outside play mode, before Awake has run, or once the instance has been
	/// destroyed.
	/// </summary>
	public static bool IsSafe()
	{
		return Application.isPlaying && ins != null;
	}

	/// <summary>
	/// Toggles the whole overlay root. Static calls made while the root is inactive still run and
	/// still edit the children.
	/// </summary>
	public static void SetActive(bool active)
	{
		if (!IsSafe())
		{
			return;
		}

		ins.gameObject.SetActive(active);
	}

	/// <summary>
	/// Shows or hides only the planning groups: state locations, state volumes and map boundaries.
	/// Range, splash, strike and path visuals keep their current state.
	/// </summary>
	public static void SetPlanningUIActive(bool active)
	{
		if (!IsSafe())
		{
			return;
		}

		if (ins.stateLocationLink != null && ins.stateLocationLink.holder != null)
		{
			ins.stateLocationLink.holder.SetActive(active);
		}

		if (ins.stateVolumeLink != null && ins.stateVolumeLink.holder != null)
		{
			ins.stateVolumeLink.holder.SetActive(active);
		}

		if (ins.mapBoundariesLink != null && ins.mapBoundariesLink.holder != null)
		{
			ins.mapBoundariesLink.holder.SetActive(active);
		}
	}

	/// <summary>
	/// Draws a melee path as two edge polylines plus a strip of quads that fills the band between
	/// them. The quad count comes from trajectoryPointsIn, and each quad also reads
	/// trajectoryPointsOut at i and i + 1, so the out list needs at least as many points as the in
	/// list.
	/// </summary>
	public static void OnPaintedMeleeChange(List<Vector3> trajectoryPointsIn, List<Vector3> trajectoryPointsMid, List<Vector3> trajectoryPointsOut, List<Color> trajectoryColors)
	{
		if (!IsSafe() || ins.meleeLink == null)
		{
			return;
		}

		var link = ins.meleeLink;
		link.holder.SetActive(true);
		link.polylineTrajectoryStart.SetPoints(trajectoryPointsIn, trajectoryColors);
		link.polylineTrajectoryEnd.SetPoints(trajectoryPointsOut, trajectoryColors);

		int countPoints = trajectoryPointsIn.Count;
		// N points give N - 1 quads. With fewer than 2 points there are no quads, and the
		// first/last indexing inside the rebuild block is skipped.
		int countQuads = countPoints - 1;

		// Quads are destroyed and rebuilt only when the count changes. When it matches, the
		// existing quads are reused and only their corners move, so the edge fade applied below
		// survives across calls. Example: 5 points give 4 quads; quad_0 gets transparent A and D
		// corners (the start edge) and quad_3 gets transparent B and C corners (the end edge).
		if (link.quadInstances.Count != countQuads)
		{
			link.quadInstances.Clear();
			UtilityGameObjects.ClearChildren(link.quadHolder);

			for (int i = 0; i < countQuads; i++)
			{
				Quad quadNew = (Quad)Instantiate(link.quadPrefab, link.quadHolder, false);
				UtilityTransform.SetLocalTransformationToZero(quadNew.transform);
				quadNew.gameObject.SetActive(true);
				quadNew.name = string.Format("quad_{0}", i);
				link.quadInstances.Add(quadNew);
			}

			if (countQuads > 0)
			{
				Quad quadFirst = link.quadInstances[0];
				// Zeroing the alpha on the outer edges makes the band taper out at both ends.
				// Because this runs only on rebuild, it relies on nothing else rewriting these
				// corner colors.
				quadFirst.ColorA = quadFirst.ColorA.WithAlpha(0f);
				quadFirst.ColorD = quadFirst.ColorD.WithAlpha(0f);

				Quad quadLast = link.quadInstances[countQuads - 1];
				quadLast.ColorB = quadLast.ColorB.WithAlpha(0f);
				quadLast.ColorC = quadLast.ColorC.WithAlpha(0f);
			}
		}

		// Quad i spans segment i to i + 1. A and B run along the in edge, then C and D come back
		// along the out edge in reverse, so the corners go around the quad's perimeter instead of
		// crossing it.
		for (int i = 0; i < countQuads; i++)
		{
			Quad quadNew = link.quadInstances[i];
			Vector3 pos1 = trajectoryPointsIn[i];
			Vector3 pos2 = trajectoryPointsIn[i + 1];
			Vector3 pos3 = trajectoryPointsOut[i + 1];
			Vector3 pos4 = trajectoryPointsOut[i];

			quadNew.A = pos1;
			quadNew.B = pos2;
			quadNew.C = pos3;
			quadNew.D = pos4;
		}
	}

	/// <summary>
	/// Hides the melee path only when the link's hide flag is set; otherwise the last painted path
	/// stays on screen.
	/// </summary>
	public static void OnPaintedMeleeEnd()
	{
		if (!IsSafe() || ins.meleeLink == null)
		{
			return;
		}

		var link = ins.meleeLink;
		if (link.hide)
		{
			link.holder.SetActive(false);
		}
	}

	/// <summary>
	/// Lifts the dash path by pathOffset, centers the min and max range discs on its first point,
	/// and picks one state in this priority: too close, collision, too far, clear. The main and
	/// blocked lines receive the same points, and each one's FillDataPrimary x and y set the 0–1
	/// window of the path that it covers. Fewer than two points leaves the display unchanged.
	/// </summary>
	public static void OnPaintedDashChange(List<Vector3> points, bool outOfRangeClose, bool outOfRangeFar, bool collision, float rangeMin, float rangeMax, Vector3 posCollisionHit = default(Vector3), Vector3 posCollisionPath = default(Vector3))
	{
		if (!IsSafe() || ins.dashLink == null || points == null || points.Count < 2)
		{
			return;
		}

		var link = ins.dashLink;
		link.holder.SetActive(true);

		float offsetPrimary = link.softness;
		float offsetSecondary = link.softness * 0.5f;

		Vector3 offset = Vector3.up * link.pathOffset;
		var trajectoryPointsChecked = link.pointsList;

		trajectoryPointsChecked.Clear();
		for (int i = 0, n = points.Count; i < n; i++)
		{
			Vector3 p = points[i];
			trajectoryPointsChecked.Add(p + offset);
		}

		Vector3 pointFirst = trajectoryPointsChecked[0];
		Vector3 pointLast = trajectoryPointsChecked[trajectoryPointsChecked.Count - 1];

		link.rangeTransform.position = pointFirst;
		link.rangeMaxDisc.Radius = rangeMax;

		if (rangeMin > 0f)
		{
			link.rangeMinDisc.gameObject.SetActive(true);
			link.rangeMinDisc.Radius = rangeMin;
		}
		else
		{
			link.rangeMinDisc.gameObject.SetActive(false);
		}

		link.pathMainLine.SetPoints(trajectoryPointsChecked);
		link.pathBlockedLine.SetPoints(trajectoryPointsChecked);

		if (outOfRangeClose)
		{
			// The split fraction is rangeMin over the straight distance between the first and last
			// points, which is clamped to at least 0.1 so coincident endpoints can't divide by
			// zero. Example: rangeMin 10 with endpoints 25 apart gives 0.4; the part before it is
			// drawn as the blocked error line, the rest in the warning color.
			float dist = Mathf.Max(0.1f, (pointLast - pointFirst).magnitude);
			float progress = rangeMin / dist;

			link.pathMainLine.Color = link.colorWarning.WithAlpha(link.alphaSecondary);
			link.pathMainLine.FillDataPrimary = new Vector4(progress + offsetSecondary, 1f - offsetPrimary, offsetPrimary, offsetPrimary);

			link.pathBlockedLine.gameObject.SetActive(true);
			link.pathBlockedLine.Color = link.colorError.WithAlpha(link.alphaPrimary);
			link.pathBlockedLine.FillDataPrimary = new Vector4(offsetPrimary, progress - offsetSecondary, offsetPrimary, offsetPrimary);

			link.collisionPathTransform.gameObject.SetActive(false);
			link.collisionMarkerTransform.gameObject.SetActive(false);

			link.rangeMinDisc.Color = link.colorError.WithAlpha(link.alphaPrimary);
			link.rangeMaxDisc.Color = link.colorValid.WithAlpha(link.alphaSecondary);
		}
		else if (collision)
		{
			// The collision marker sits on the path point lifted by the same offset and faces flat
			// toward the hit point. The meleeCollisionRadius setting is floored at 1 for its disc.
			var collisionLocation = posCollisionPath + offset;
			var collisionHitRadius = Mathf.Max(1f, PhantomBrigade.Data.DataShortcuts.sim.meleeCollisionRadius);
			var collisionRotation = Quaternion.LookRotation(posCollisionPath.GetDirectionFlat(posCollisionHit));

			// progress is the straight distance from the start to the collision over the full
			// start-to-end distance. The main line is drawn up to the collision and the blocked
			// line after it.
			float dist = Mathf.Max(0.1f, (posCollisionPath + offset - pointFirst).magnitude);
			float dist2 = Mathf.Max(0.1f, (pointLast - pointFirst).magnitude);
			float progress = dist / dist2;

			link.pathMainLine.Color = link.colorValid.WithAlpha(link.alphaSecondary);
			link.pathMainLine.FillDataPrimary = new Vector4(offsetPrimary, progress - offsetSecondary, offsetPrimary, offsetPrimary);

			link.pathBlockedLine.gameObject.SetActive(true);
			link.pathBlockedLine.Color = link.colorError.WithAlpha(link.alphaPrimary);
			link.pathBlockedLine.FillDataPrimary = new Vector4(progress + offsetSecondary, 1f - offsetPrimary, offsetPrimary, offsetPrimary);

			link.collisionPathTransform.gameObject.SetActive(true);
			link.collisionMarkerTransform.gameObject.SetActive(true);
			link.collisionMarkerTransform.position = collisionLocation;
			link.collisionMarkerTransform.rotation = collisionRotation;
			link.collisionPathTransform.position = collisionLocation;
			link.collisionPathTransform.rotation = collisionRotation;
			link.collisionPathDisc.Radius = collisionHitRadius;

			link.rangeMinDisc.Color = link.colorValid.WithAlpha(link.alphaSecondary);
			link.rangeMaxDisc.Color = link.colorValid.WithAlpha(link.alphaSecondary);
		}
		else if (outOfRangeFar)
		{
			// The split falls at rangeMax. Example: rangeMax 20 with endpoints 25 apart gives 0.8,
			// so the path is valid up to 0.75 and shown as an error from 0.85 when softness is
			// 0.1.
			float dist = Mathf.Max(0.1f, (pointLast - pointFirst).magnitude);
			float progress = rangeMax / dist;

			link.pathMainLine.Color = link.colorValid.WithAlpha(link.alphaSecondary);
			link.pathMainLine.FillDataPrimary = new Vector4(offsetPrimary, progress - offsetSecondary, offsetPrimary, offsetPrimary);

			link.pathBlockedLine.gameObject.SetActive(true);
			link.pathBlockedLine.Color = link.colorError.WithAlpha(link.alphaPrimary);
			link.pathBlockedLine.FillDataPrimary = new Vector4(progress + offsetSecondary, 1f - offsetPrimary, offsetPrimary, offsetPrimary);

			link.collisionPathTransform.gameObject.SetActive(false);
			link.collisionMarkerTransform.gameObject.SetActive(false);

			link.rangeMinDisc.Color = link.colorValid.WithAlpha(link.alphaSecondary);
			link.rangeMaxDisc.Color = link.colorError.WithAlpha(link.alphaPrimary);
		}
		else
		{
			// Clear path: the main line covers the whole padded window at primary alpha, and the
			// blocked line and collision markers are hidden.
			link.pathMainLine.Color = link.colorValid.WithAlpha(link.alphaPrimary);
			link.pathMainLine.FillDataPrimary = new Vector4(offsetPrimary, 1f - offsetPrimary, offsetPrimary, offsetPrimary);

			link.pathBlockedLine.gameObject.SetActive(false);

			link.collisionPathTransform.gameObject.SetActive(false);
			link.collisionMarkerTransform.gameObject.SetActive(false);

			link.rangeMinDisc.Color = link.colorValid.WithAlpha(link.alphaSecondary);
			link.rangeMaxDisc.Color = link.colorValid.WithAlpha(link.alphaSecondary);
		}
	}

	public static void OnPaintedDashEnd()
	{
		if (!IsSafe() || ins.dashLink == null)
		{
			return;
		}

		var link = ins.dashLink;
		if (link.hide)
		{
			link.holder.SetActive(false);
		}
	}

	/// <summary>
	/// Moves the directional targeting holder to the origin and points its forward axis along
	/// direction. SetActive is called only on a real change.
	/// </summary>
	public static void OnTargetingDirectional(Vector3 origin, Vector3 direction)
	{
		if (!IsSafe() || ins.targetingDirectionalLink == null)
		{
			return;
		}

		var link = ins.targetingDirectionalLink;

		if (!link.holder.activeSelf)
		{
			link.holder.SetActive(true);
		}

		link.holder.transform.position = origin;
		link.holder.transform.forward = direction;
	}

	public static void OnTargetingDirectionalEnd()
	{
		if (!IsSafe() || ins.targetingDirectionalLink == null)
		{
			return;
		}

		var link = ins.targetingDirectionalLink;
		if (link.holder.activeSelf)
		{
			link.holder.SetActive(false);
		}
	}

	/// <summary>
	/// Same as the full overload but discards the occlusion result.
	/// </summary>
	public static void OnRangeDisplay(
		int id,
		int mode,
		Vector3 posOrigin,
		Vector3 posTarget = default(Vector3),
		Vector4 ranges = default(Vector4),
		bool circleVisible = false,
		bool coneVisible = false,
		float coneAngle = 0f,
		bool coneHighlightVisible = false,
		float coneHighlightDistance = 0f,
		bool coneRaycastShadows = false,
		bool coneDefensive = false,
		bool trajectoryVisible = false,
		DataBlockUITrajectory trajectoryData = null,
		bool trajectoryDefensive = false,
		bool coneFalloffVisible = false,
		float coneFalloffOpacity = 0f)
	{
		bool trajectoryOccluded;
		OnRangeDisplay(out trajectoryOccluded, id, mode, posOrigin, posTarget, ranges, circleVisible, coneVisible, coneAngle, coneHighlightVisible, coneHighlightDistance, coneRaycastShadows, coneDefensive, trajectoryVisible, trajectoryData, trajectoryDefensive, coneFalloffVisible, coneFalloffOpacity);
	}

	/// <summary>
	/// Builds a circle-only range display from a part's cached stats. The breakpoints sit at 10%
	/// and 90% of the way from min to max; example: min 10, max 110 gives (10, 20, 100, 110). The
	/// part's effectiveness ranges replace these when present.
	/// </summary>
	public static void OnRangeDisplay(int id, int mode, Vector3 sourcePosition, EquipmentEntity part)
	{
		if (part == null)
		{
			return;
		}

		float rangeMin = DataHelperStats.GetCachedStatForPart("wpn_range_min", part);
		float rangeMax = DataHelperStats.GetCachedStatForPart("wpn_range_max", part);

		Vector4 ranges = new Vector4(rangeMin, Mathf.Lerp(rangeMin, rangeMax, 0.1f), Mathf.Lerp(rangeMin, rangeMax, 0.9f), rangeMax);

		if (part.hasEffectivenessData)
		{
			ranges = part.effectivenessData.ranges;
		}

		bool trajectoryOccluded;
		OnRangeDisplay(out trajectoryOccluded, id, mode, sourcePosition, default(Vector3), ranges, true);
	}

	/// <summary>
	/// Creates or reuses the helper for id, then lays out its range circle, its cone arcs with
	/// optional raycast shadows, and its trajectory from scratch. Callers redraw every frame they
	/// want it visible and hide it with OnRangeEnd. trajectoryOccluded reports whether any part of
	/// the trajectory was split into the occluded line.
	/// </summary>
	public static void OnRangeDisplay(
		out bool trajectoryOccluded,
		int id,
		int mode,
		Vector3 posOrigin,
		Vector3 posTarget = default(Vector3),
		Vector4 ranges = default(Vector4),
		bool circleVisible = false,
		bool coneVisible = false,
		float coneAngle = 0f,
		bool coneHighlightVisible = false,
		float coneHighlightDistance = 0f,
		bool coneRaycastShadows = false,
		bool coneDefensive = false,
		bool trajectoryVisible = false,
		DataBlockUITrajectory trajectoryData = null,
		bool trajectoryDefensive = false,
		bool coneFalloffVisible = false,
		float coneFalloffOpacity = 0f)
	{
		// Assigned before anything else so every early return hands back a defined value, as an
		// out parameter requires.
		trajectoryOccluded = false;

		var link = ins.rangeLink;
		if (link == null || link.holder == null)
		{
			return;
		}

		WorldUICombatRangeHelper helper = null;
		// Helpers are created lazily per id and live until OnRangeCleanup. Every id except -1 gets
		// its own material copies, so fill amounts, shadow textures and settings don't bleed
		// between helpers. Id -1 keeps the material references instantiated from the prefab, so
		// its property changes land on those shared materials.
		if (link.instances.ContainsKey(id))
		{
			helper = link.instances[id];
		}
		else
		{
			helper = Instantiate(link.prefab, link.holder.transform);
			helper.gameObject.SetActive(true);
			helper.name = id.ToString();

			if (id != -1)
			{
				helper.materialRangeArcIn = new Material(link.prefab.materialRangeArcIn);
				helper.materialRangeArcMid = new Material(link.prefab.materialRangeArcMid);
				helper.materialRangeArcOut = new Material(link.prefab.materialRangeArcOut);
				helper.materialRangeNew = new Material(link.prefab.materialRangeNew);
				helper.materialRangeArcFalloff = new Material(link.prefab.materialRangeArcFalloff);
				helper.decalRangeArcIn.DecalMaterial = helper.materialRangeArcIn;
				helper.decalRangeArcMid.DecalMaterial = helper.materialRangeArcMid;
				helper.decalRangeArcOut.DecalMaterial = helper.materialRangeArcOut;
				helper.decalRangeCircleNew.DecalMaterial = helper.materialRangeNew;
				helper.decalRangeArcFalloff.DecalMaterial = helper.materialRangeArcFalloff;
			}

			link.instances.Add(id, helper);
		}

		if (helper == null)
		{
			return;
		}

		helper.gameObject.SetActive(true);

		// A missing or coincident target becomes one unit forward so a direction exists.
		// default(Vector3) is the world origin, so a real target exactly there is treated as
		// missing too.
		if (posTarget == default(Vector3) || posTarget == posOrigin)
		{
			posTarget = posOrigin + Vector3.forward;
		}

		float distance = Vector3.Distance(posOrigin, posTarget);

		Vector3 vectorForward = (posTarget - posOrigin).normalized;
		// The cone needs a horizontal heading. A straight up or down aim has no horizontal part,
		// so world forward is used for it.
		Vector3 vectorForwardFlat = vectorForward.x.RoughlyEqual(0f) && vectorForward.z.RoughlyEqual(0f) ? Vector3.forward : vectorForward.FlattenAndNormalize();

		Transform transform = helper.transform;
		// The helper is reset to the holder's origin with no rotation; its children are positioned
		// in world space below.
		transform.localPosition = Vector3.zero;
		transform.rotation = Quaternion.identity;

		// Lifts the circle decal by half its height so the decal's volume straddles the ground.
		Vector3 o = Vector3.up * (link.decalHeight * 0.5f);
		// Mode 0 is neutral, 1 negative, and any other value positive. Only neutral uses the
		// primary alpha.
		Color colorRange = mode == 0 ? link.colorNeutral : (mode == 1 ? link.colorNegative : link.colorPositive);
		colorRange.a = mode == 0 ? link.alphaPrimary : link.alphaSecondary;

		if (helper.decalRangeCircleNew.gameObject.activeSelf != circleVisible)
		{
			helper.decalRangeCircleNew.gameObject.SetActive(circleVisible);
		}

		// Forces strictly increasing radii at least 0.5 apart, with the inner radius at least 1.
		// Example: ranges (0, 0, 30, 20) become 1, 1.5, 30, 30.5.
		float r0 = Mathf.Max(ranges.x, 1f);
		float r1 = Mathf.Max(ranges.y, r0 + 0.5f);
		float r2 = Mathf.Max(ranges.z, r1 + 0.5f);
		float r3 = Mathf.Max(ranges.w, r2 + 0.5f);
		float r2Falloff = r2;
		float r3Falloff = r3;
		// The circle is capped at radius 200, and its falloff starts at least 3 units inside the
		// edge. Example: r2 199 and r3 200 give a falloff start of 197. The cone below uses the
		// uncapped radii.
		r3Falloff = Mathf.Min(r3Falloff, 200f);
		r2Falloff = Mathf.Min(r2Falloff, r3Falloff - 3f);
		// The decal is scaled by diameter, so twice the capped radius.
		float radius = r3Falloff * 2f;

		// Breakpoints are fractions of the capped radius. Example: radii 10, 20, 100, 110 give
		// inner 10/110 ≈ 0.091, band width (20 − 10)/110 ≈ 0.091, and falloff 1 − 100/110 ≈ 0.091.
		float r0Breakpoint = Mathf.Clamp01(r0 / r3Falloff);
		float r1to2Breakpoint = Mathf.Clamp01((r1 - r0) / r3Falloff);
		float r2to3Falloff = 1f - Mathf.Clamp01(r2Falloff / r3Falloff);
		Vector4 fillSettingsRadial = new Vector4(r0Breakpoint, 1f, r1to2Breakpoint, r2to3Falloff);

		if (circleVisible)
		{
			if (!DataShortcuts.ui.efficiencyPrediction.decalFade)
			{
				// With decalFade off, the four values collapse to two edges: the r1 fraction and
				// the falloff start. The same example gives about (0.18, 0.91, 0, 0).
				fillSettingsRadial = new Vector4(r0Breakpoint + r1to2Breakpoint, 1f - r2to3Falloff, 0f, 0f);
			}

			helper.decalRangeCircleNew.InstancedColor = colorRange;
			helper.materialRangeNew.SetVector(shaderID_DecalFillSettingsRadial, fillSettingsRadial);

			Transform transformRange = helper.decalRangeCircleNew.transform;
			transformRange.localScale = new Vector3(radius, link.decalHeight, radius);
			transformRange.position = posOrigin + o;
		}

		Transform transformConeParent = helper.holderRangeCone;
		Transform transformConeDefensiveParent = helper.holderRangeDefensive;

		// A hidden cone keeps its last material settings until it is shown again. The defensive
		// holder can only be visible together with the cone.
		if (!coneVisible)
		{
			if (transformConeParent.gameObject.activeSelf)
			{
				transformConeParent.gameObject.SetActive(false);
			}

			if (transformConeDefensiveParent.gameObject.activeSelf)
			{
				transformConeDefensiveParent.gameObject.SetActive(false);
			}
		}
		else
		{
			if (!transformConeParent.gameObject.activeSelf)
			{
				transformConeParent.gameObject.SetActive(true);
			}

			if (transformConeDefensiveParent.gameObject.activeSelf != coneDefensive)
			{
				transformConeDefensiveParent.gameObject.SetActive(coneDefensive);
			}

			Decal decalIn = helper.decalRangeArcIn;
			Decal decalMid = helper.decalRangeArcMid;
			Decal decalOut = helper.decalRangeArcOut;
			Decal decalFalloff = helper.decalRangeArcFalloff;

			// The three zone arcs and the falloff arc are alternatives. show is taken before the
			// opacity check, so asking for falloff with opacity at or below 0.01 hides both the
			// zones and the falloff.
			bool show = !coneFalloffVisible;

			coneFalloffOpacity = Mathf.Clamp01(coneFalloffOpacity);
			coneFalloffVisible = coneFalloffVisible && coneFalloffOpacity > 0.01f;

			if (decalFalloff.gameObject.activeSelf != coneFalloffVisible)
			{
				decalFalloff.gameObject.SetActive(coneFalloffVisible);
			}

			if (decalIn.gameObject.activeSelf != show)
			{
				decalIn.gameObject.SetActive(show);
			}

			if (decalMid.gameObject.activeSelf != show)
			{
				decalMid.gameObject.SetActive(show);
			}

			if (decalOut.gameObject.activeSelf != show)
			{
				decalOut.gameObject.SetActive(show);
			}

			// Inspector override that replaces the requested angle for tuning.
			if (link.angleDebugMode)
			{
				coneAngle = link.angleDebug;
			}

			// The angle is clamped to 1–90 degrees and sent as a fraction of a full turn: 45°
			// gives 0.125.
			coneAngle = Mathf.Clamp(coneAngle, 1f, 90f);
			float coneAngleFill = (coneAngle / 360f);
			helper.materialRangeArcIn.SetFloat(shaderID_DecalFillAmount, coneAngleFill);
			helper.materialRangeArcMid.SetFloat(shaderID_DecalFillAmount, coneAngleFill);
			helper.materialRangeArcOut.SetFloat(shaderID_DecalFillAmount, coneAngleFill);
			helper.materialRangeArcFalloff.SetFloat(shaderID_DecalFillAmount, coneAngleFill);

			// Zone bounds as fractions of the full r3, the scale of the cone parent. Example 10,
			// 20, 100, 110: inner 0.09–0.18, middle 0.18–0.91, outer 0.91–1.
			float a0 = r0 / r3;
			float a1 = r1 / r3;
			float a2 = r2 / r3;
			float a3 = 1f;
			Vector4 factorsIn = new Vector4(a0, a1, 1f, 1f);
			Vector4 factorsMid = new Vector4(a1, a2, 1f, 1f);
			Vector4 factorsOut = new Vector4(a2, a3, 1f, 1f);

			helper.materialRangeArcIn.SetVector(shaderID_DecalFillSettingsRadial, factorsIn);
			helper.materialRangeArcMid.SetVector(shaderID_DecalFillSettingsRadial, factorsMid);
			helper.materialRangeArcOut.SetVector(shaderID_DecalFillSettingsRadial, factorsOut);
			helper.materialRangeArcFalloff.SetVector(shaderID_DecalFillSettingsRadial, fillSettingsRadial);

			transformConeParent.position = posOrigin;
			// The parent is yawed by half the cone angle from the flat heading. This pairs with
			// the fill amount and matches the shadow sweep below, which runs from +half to −half
			// around the aim.
			transformConeParent.rotation = Quaternion.LookRotation(vectorForwardFlat) * Quaternion.Euler(0f, coneAngle * 0.5f, 0f);
			// Scaling x and z by r3 lets the arc decals use unit local sizes. Each sits at local
			// (−0.5, h/2, 0.5) with size 1 and grows to the full range.
			transformConeParent.localScale = new Vector3(r3, 1f, r3);

			if (coneDefensive)
			{
				transformConeDefensiveParent.position = posOrigin;
				transformConeDefensiveParent.rotation = transformConeParent.rotation;
			}

			Transform decalInTransform = decalIn.transform;
			Transform decalMidTransform = decalMid.transform;
			Transform decalOutTransform = decalOut.transform;
			Transform decalFalloffTransform = decalFalloff.transform;

			Vector3 localPosition = new Vector3(-0.5f, link.decalHeight * 0.5f, 0.5f);
			decalOutTransform.localPosition = decalFalloffTransform.localPosition = localPosition;
			decalMidTransform.localPosition = localPosition;
			decalInTransform.localPosition = localPosition;

			Vector3 localScale = new Vector3(1f, link.decalHeight, 1f);
			decalOutTransform.localScale = decalFalloffTransform.localScale = localScale;
			decalMidTransform.localScale = localScale;
			decalInTransform.localScale = localScale;

			Color colorIn = mode == 0 ? link.colorArcNeutral : (mode == 1 ? link.colorArcEnemy : link.colorArcFriendly);
			Color colorMid = colorIn;
			Color colorOut = colorIn;
			Color colorFalloff = link.colorArcFalloff.WithAlpha(link.colorArcFalloff.a * coneFalloffOpacity);

			if (coneHighlightVisible)
			{
				// Picks the zone that contains the highlight distance; each zone is half-open on
				// its inner edge, (r0, r1]. Example: distance 50 with radii 10, 20, 100, 110
				// lights the middle zone, and the other two get their miss colors. Distances at or
				// below r0, or beyond r3, light no zone.
				bool coneHighlightVisibleIn = coneHighlightDistance > r0 && coneHighlightDistance <= r1;
				bool coneHighlightVisibleMid = coneHighlightDistance > r1 && coneHighlightDistance <= r2;
				bool coneHighlightVisibleOut = coneHighlightDistance > r2 && coneHighlightDistance <= r3;
				colorIn = coneHighlightVisibleIn ? link.colorArcInHit : link.colorArcInMiss;
				colorMid = coneHighlightVisibleMid ? link.colorArcMidHit : link.colorArcMidMiss;
				colorOut = coneHighlightVisibleOut ? link.colorArcOutHit : link.colorArcOutMiss;
			}

			decalIn.InstancedColor = colorIn;
			decalMid.InstancedColor = colorMid;
			decalOut.InstancedColor = colorOut;
			decalFalloff.InstancedColor = colorFalloff;

			// Sweeps rays across the cone and stores each ray's hit distance in one column of a
			// one-pixel-high texture that the arc materials sample.
			if (coneRaycastShadows)
			{
				Vector3 coneOrigin = posOrigin;
				// The clamped setting divides the angle into samples, and because the angle is at
				// least 1 there is always at least one column. Example: 60° with a setting of 4
				// gives 15 columns.
				int coneResolution = Mathf.Clamp(link.resolutionPerDegree, 1, 12);
				int coneResolutionFinal = Mathf.CeilToInt(coneAngle / coneResolution);

				bool textureExists = helper.shadowTex != null;
				Texture2D texture = helper.shadowTex;

				// The texture is rebuilt only when the column count changes: linear, RGB24, no
				// mipmaps. The old one is destroyed at once, and all four materials are rebound,
				// since this is the only place the texture is assigned.
				if (!textureExists || texture.width != coneResolutionFinal)
				{
					if (textureExists)
					{
						DestroyImmediate(texture);
					}

					texture = new Texture2D(coneResolutionFinal, 1, TextureFormat.RGB24, false, true);
					helper.shadowTex = texture;
					helper.materialRangeArcIn.SetTexture(shaderID_ShadowTex, texture);
					helper.materialRangeArcMid.SetTexture(shaderID_ShadowTex, texture);
					helper.materialRangeArcOut.SetTexture(shaderID_ShadowTex, texture);
					helper.materialRangeArcFalloff.SetTexture(shaderID_ShadowTex, texture);
				}

				if (helper.shadowColors == null || helper.shadowColors.Length != coneResolutionFinal)
				{
					helper.shadowColors = new Color32[coneResolutionFinal];
				}

				// Red 255 encodes no hit within r3, meaning the full range is open in that column.
				Color32 colorShadow = new Color32(255, 0, 0, 0);
				// Dividing by count − 1 puts the first and last rays exactly on the cone edges.
				// Example: 15 columns give t = 0, 1/14, …, 1.
				float step = coneResolutionFinal - 1f;
				Quaternion forwardRotation = Quaternion.LookRotation(vectorForward, Vector3.up);
				Quaternion rayRotation1 = forwardRotation * Quaternion.Euler(0f, coneAngle * 0.5f, 0f);
				Quaternion rayRotation2 = forwardRotation * Quaternion.Euler(0f, coneAngle * -0.5f, 0f);

				for (int i = 0; i < coneResolutionFinal; i++)
				{
					float t = Mathf.Clamp01(i / step);
					var forward = Quaternion.Lerp(rayRotation1, rayRotation2, t) * Vector3.forward;
					var ray = new Ray(coneOrigin, forward);
					RaycastHit raycastHit;

					if (Physics.Raycast(ray, out raycastHit, r3, LayerMasks.simulationProxyAndEnvironmentMask))
					{
						float dist = Vector3.Distance(coneOrigin, raycastHit.point);
						// The hit distance is stored as a 0–255 fraction of r3: a hit at 27.5 with
						// r3 110 stores 63. The Debug lines appear only in the Scene view.
						byte value = (byte)((dist / r3) * 255f);
						helper.shadowColors[i] = new Color32(value, 0, 0, 0);
						Debug.DrawLine(coneOrigin, coneOrigin + forward * dist, Color.yellow);
						Debug.DrawLine(coneOrigin + forward * dist, coneOrigin + forward * r3, Color.red);
					}
					else
					{
						helper.shadowColors[i] = colorShadow;
						Debug.DrawLine(coneOrigin, coneOrigin + forward * r3, Color.green);
					}
				}

				helper.shadowTex.SetPixels32(helper.shadowColors);
				helper.shadowTex.Apply(false, false);
			}

			// Intensity drops to zero when shadows are off, so the arcs ignore a stale texture.
			float shadowIntensity = coneRaycastShadows ? Mathf.Clamp01(link.shadowIntensity) : 0f;

			// Settings are pushed to the materials only when the intensity component changes, so
			// an edit to only the offset or multiplier shows up after the next intensity change.
			if (!helper.shadowSettingsLast.z.RoughlyEqual(shadowIntensity))
			{
				Vector4 vector = new Vector4(link.shadowOffset, link.shadowMultiplier, shadowIntensity, 0f);

				helper.shadowSettingsLast = vector;
				helper.materialRangeArcIn.SetVector(shaderID_ShadowSettings, vector);
				helper.materialRangeArcMid.SetVector(shaderID_ShadowSettings, vector);
				helper.materialRangeArcOut.SetVector(shaderID_ShadowSettings, vector);
				helper.materialRangeArcFalloff.SetVector(shaderID_ShadowSettings, vector);
			}
		}

		var polylineTrajectory = helper.polylineTrajectoryMain;
		var polylineTrajectoryOccluded = helper.polylineTrajectoryOccluded;

		// A trajectory needs more than 3 units of distance, because its first point is placed 3
		// units out from the origin.
		if (trajectoryVisible && distance < 3f)
		{
			trajectoryVisible = false;
		}
		
		if (!trajectoryVisible)
		{
			if (polylineTrajectory.gameObject.activeSelf)
			{
				polylineTrajectory.gameObject.SetActive(false);
			}

			if (polylineTrajectoryOccluded.gameObject.activeSelf)
			{
				polylineTrajectoryOccluded.gameObject.SetActive(false);
			}
		}
		else
		{
			trajectoryPointsMain.Clear();
			trajectoryPointsOccluded.Clear();

			// The start point follows the full aim direction, vertical part included, and not the
			// flattened heading.
			Vector3 posStart = posOrigin + vectorForward * 3f;
			trajectoryPointsMain.Add(posStart);

			float coneOcclusionMinDistance = 0f;

			// Without a usable curve (null, or two keys or fewer), the trajectory is a straight
			// line. With shadows on, one ray toward the target cuts the main line at the hit, and
			// only a hit more than 10 units short becomes an occluded segment. Example: target 50
			// away; a hit at 45 just ends the line, while a hit at 30 adds an occluded part from
			// the hit to the target.
			if (trajectoryData == null || trajectoryData.curve?.curve == null || trajectoryData.curve.curve.length <= 2)
			{
				if (coneRaycastShadows)
				{
					float distFinal = Vector3.Distance(posStart, posTarget);
					Vector3 vectorShadow = (posTarget - posStart).normalized;
					RaycastHit raycastHit;
					if (Physics.Raycast(new Ray(posStart, vectorShadow), out raycastHit, distFinal, LayerMasks.simulationProxyAndEnvironmentMask))
					{
						trajectoryPointsMain.Add(raycastHit.point);

						float distActual = Vector3.Distance(raycastHit.point, posStart);
						coneOcclusionMinDistance = distFinal;

						if (distActual < coneOcclusionMinDistance - 10f)
						{
							trajectoryOccluded = true;
							trajectoryPointsOccluded.Add(raycastHit.point);
							trajectoryPointsOccluded.Add(posTarget);
						}
					}
					else
					{
						trajectoryPointsMain.Add(posTarget);
					}
				}
				else
				{
					trajectoryPointsMain.Add(posTarget);
				}
			}
			else
			{
				// About one point every 3 units, with at least 3 points; the last index receives
				// the exact target. Example: distance 30 gives 10 points, and the loop runs i =
				// 1..9 with i = 9 as the final point.
				float stepDistance = 3f;
				int trajectoryPointCount = Mathf.Max(3, Mathf.RoundToInt(distance / stepDistance));
				int trajectoryPointCountFinal = trajectoryPointCount - 1;
				var curveWrapper = trajectoryData.curve;
				AnimationCurve curveFinal = curveWrapper?.curve;
				float curveScaleFinal = trajectoryData.scale;
				// The first fixedAreaDistance units of arc use the first fixedAreaTime of the
				// curve, and the remaining distance uses the rest. Example: fixed distance 12,
				// fixed time 0.3, distance 30. Arc 6 gives 0.5 × 0.3 = 0.15; arc 21 gives (21 −
				// 12)/18 = 0.5, remapped to 0.65.
				float trajectoryFixedDistanceFinal = Mathf.Max(1f, trajectoryData.fixedAreaDistance);
				float trajectoryFixedTimeFinal = Mathf.Clamp01(trajectoryData.fixedAreaTime);
				float trajectoryArc = 0f;
				float stepDistanceArc = distance - trajectoryFixedDistanceFinal;
				int trajectoryIndexOccluded = 0;

				// A short shot has its target pushed out to the fixed distance so the fixed part
				// of the arc still fits.
				if (distance < trajectoryFixedDistanceFinal)
				{
					posTarget = posOrigin + vectorForward * trajectoryFixedDistanceFinal;
				}

				for (int i = 1; i < trajectoryPointCount; i++)
				{
					// The previous point is the tail of whichever list is growing; once occluded,
					// trajectoryIndexOccluded tracks the tail of the occluded list.
					Vector3 trajectoryPointPrevious = trajectoryOccluded ? trajectoryPointsOccluded[trajectoryIndexOccluded] : trajectoryPointsMain[i - 1];
					Vector3 trajectoryPointFinal;

					bool finalPoint = i >= trajectoryPointCountFinal;

					if (!finalPoint)
					{
						float outPercentStart = trajectoryArc / trajectoryFixedDistanceFinal;
						outPercentStart = Mathf.Clamp01(UtilityMath.RemapToRange(outPercentStart, 0f, 1f, 0f, trajectoryFixedTimeFinal));

						float outPercentEnd = (trajectoryArc - trajectoryFixedDistanceFinal) / stepDistanceArc;
						outPercentEnd = Mathf.Clamp01(UtilityMath.RemapToRange(outPercentEnd, 0f, 1f, trajectoryFixedTimeFinal, 1f));

						float outPercent = trajectoryArc < trajectoryFixedDistanceFinal ? outPercentStart : outPercentEnd;

						// The horizontal position comes from a straight interpolation by i over
						// the point count, and the curve height times scale is added on top.
						float percentP = (float)i / trajectoryPointCount;
						Vector3 trajectoryPointForward = Vector3.Lerp(posStart, posTarget, percentP);
						float trajectoryPointHeight = curveFinal.Evaluate(outPercent) * curveScaleFinal;
						trajectoryPointFinal = new Vector3(trajectoryPointForward.x, trajectoryPointForward.y + trajectoryPointHeight, trajectoryPointForward.z);

						trajectoryArc += stepDistance;
					}
					else
					{
						// If the arc hasn't covered the fixed section by the last step, the line
						// ends without adding the target.
						if (trajectoryArc < trajectoryFixedDistanceFinal)
						{
							break;
						}

						trajectoryPointFinal = posTarget;
					}

					// Two identical consecutive points would make a zero-length segment, so the
					// line stops there.
					if (trajectoryPointFinal == trajectoryPointPrevious)
					{
						break;
					}

					// Every segment except the final one is raycast until the first hit. The hit
					// point closes the main list and opens the occluded list, and all later points
					// go to the occluded list.
					if (coneRaycastShadows && !trajectoryOccluded && !finalPoint)
					{
						float distFinal = Vector3.Distance(trajectoryPointPrevious, trajectoryPointFinal);
						Vector3 vectorShadow = (trajectoryPointFinal - trajectoryPointPrevious).normalized;
						RaycastHit raycastHit;
						if (Physics.Raycast(new Ray(trajectoryPointPrevious, vectorShadow), out raycastHit, distFinal, LayerMasks.simulationProxyAndEnvironmentMask))
						{
							trajectoryOccluded = true;
							trajectoryPointsMain.Add(raycastHit.point);
							trajectoryPointsOccluded.Add(raycastHit.point);
							trajectoryIndexOccluded = 0;
						}
					}

					if (trajectoryOccluded)
					{
						trajectoryPointsOccluded.Add(trajectoryPointFinal);
						trajectoryIndexOccluded += 1;
					}
					else
					{
						trajectoryPointsMain.Add(trajectoryPointFinal);
					}
				}
			}

			if (!polylineTrajectory.gameObject.activeSelf)
			{
				polylineTrajectory.gameObject.SetActive(true);
			}

			polylineTrajectory.SetPoints(trajectoryPointsMain);

			// Colors are assigned only on a change, which avoids a property write each frame.
			Color colorTrajectory = mode == 0 ? link.colorTrajectoryNeutral : (mode == 1 ? link.colorTrajectoryEnemy : link.colorTrajectoryFriendly);
			if (colorTrajectory != polylineTrajectory.Color)
			{
				polylineTrajectory.Color = colorTrajectory;
			}

			if (trajectoryOccluded)
			{
				if (!polylineTrajectoryOccluded.gameObject.activeSelf)
				{
					polylineTrajectoryOccluded.gameObject.SetActive(true);
				}

				polylineTrajectoryOccluded.SetPoints(trajectoryPointsOccluded);

				Color colorTrajectoryOccluded = mode == 0 ? link.colorTrajectoryOccludedNeutral : (mode == 1 ? link.colorTrajectoryOccludedEnemy : link.colorTrajectoryOccludedFriendly);
				if (colorTrajectoryOccluded != polylineTrajectoryOccluded.Color)
				{
					polylineTrajectoryOccluded.Color = colorTrajectoryOccluded;
				}

				// Sets the dash count of the occluded line from the full distance. Example:
				// distance 30 with dashStep 2 gives 15.
				var step = distance / Mathf.Max(0f, link.dashStep);
				polylineTrajectoryOccluded.FillDataSecondary = new Vector4(step, 0f, 0f, 0f);
			}
			else
			{
				if (polylineTrajectoryOccluded.gameObject.activeSelf)
				{
					polylineTrajectoryOccluded.gameObject.SetActive(false);
				}
			}
		}
	}

	/// <summary>
	/// Hides every helper except idException and the ids in the set. The helpers stay in the
	/// dictionary for reuse, and a null set does nothing.
	/// </summary>
	public static void OnRangeEnd(HashSet<int> idExceptions, int idException = IDUtility.invalidID)
	{
		var link = ins.rangeLink;
		if (link == null || link.holder == null || idExceptions == null)
		{
			return;
		}

		foreach (var pair in link.instances)
		{
			int idLoop = pair.Key;
			if (idException != idLoop && !idExceptions.Contains(idLoop))
			{
				// Only GameObject state changes inside the loop, never the dictionary itself,
				// which enumeration requires.
				var pieceHelper = link.instances[idLoop];
				if (pieceHelper != null)
				{
					if (pieceHelper.gameObject.activeSelf)
					{
						pieceHelper.gameObject.SetActive(false);
					}
				}
			}
		}
	}

	/// <summary>
	/// With no target id, hides all helpers except idException; with a target id, hides only that
	/// helper, and idException plays no part.
	/// </summary>
	public static void OnRangeEnd(int idTargeted = IDUtility.invalidID, int idException = IDUtility.invalidID)
	{
		var link = ins.rangeLink;
		if (link == null || link.holder == null)
		{
			return;
		}

		if (idTargeted == IDUtility.invalidID)
		{
			foreach (var pair in link.instances)
			{
				if (pair.Key != idException)
				{
					var pieceHelper = pair.Value;
					if (pieceHelper != null)
					{
						if (pieceHelper.gameObject.activeSelf)
						{
							pieceHelper.gameObject.SetActive(false);
						}
					}
				}

			}
		}
		else if (link.instances.ContainsKey(idTargeted))
		{
			var pieceHelper = link.instances[idTargeted];
			if (pieceHelper != null)
			{
				if (pieceHelper.gameObject.activeSelf)
				{
					pieceHelper.gameObject.SetActive(false);
				}
			}
		}
	}

	/// <summary>
	/// Destroys every helper and forgets the ids, so the next OnRangeDisplay for any id
	/// instantiates a fresh helper.
	/// </summary>
	public static void OnRangeCleanup()
	{
		var link = ins.rangeLink;
		if (link != null && link.holder != null)
		{
			UtilityGameObjects.ClearChildren(link.holder);
			link.instances.Clear();
			link.holder.SetActive(true);
		}
	}

	/// <summary>
	/// Clears the volume markers as well as the location markers, but returns early when the
	/// location link is missing, even if volumes exist.
	/// </summary>
	public static void OnStateLocationCleanup()
	{
		if (!IsSafe() || ins.stateLocationLink == null)
		{
			return;
		}

		if (ins.stateLocationLink != null && ins.stateLocationLink.holder != null)
		{
			UtilityGameObjects.ClearChildren(ins.stateLocationLink.holder);
			ins.stateLocationLink.instancesStateDisc.Clear();
			ins.stateLocationLink.instancesStateLine.Clear();
			ins.stateLocationLink.instancesRetreatDisc.Clear();
			ins.stateLocationLink.instancesRetreatLine.Clear();
			ins.stateLocationLink.holder.SetActive(true);
		}

		if (ins.stateVolumeLink != null && ins.stateVolumeLink.holder != null)
		{
			UtilityGameObjects.ClearChildren(ins.stateVolumeLink.holder);
			ins.stateVolumeLink.instances.Clear();
			ins.stateVolumeLink.holder.SetActive(true);
		}
	}

	/// <summary>
	/// Rebuilds every marker for the current scenario: clear everything, set up each non-null
	/// state, then apply visibility. Clearing first matters because setup adds keys that must be
	/// new.
	/// </summary>
	private void TestScenarioSetup()
	{
		DataContainerScenario scenario = ScenarioUtility.GetCurrentScenario();
		if (scenario == null)
		{
			return;
		}

		OnStateLocationCleanup();

		if (scenario.statesProc != null)
		{
			foreach (var kvp in scenario.statesProc)
			{
				var state = kvp.Value;
				if (state == null)
				{
					continue;
				}

				var key = kvp.Key;
				OnStateSetup(key, state);
			}
		}

		RefreshStateVisibility();
	}

	/// <summary>
	/// Builds markers for one state from the first kind that matches: a visible world location
	/// (disc or rectangle), unit checks (a disc around a target unit or position), or a visible
	/// volume. Location markers end up inactive and volume holders start inactive, so
	/// RefreshStateVisibility or OnStateVisibility has to show them. The location and volume
	/// branches use Dictionary.Add, so a repeat key throws until OnStateLocationCleanup has run.
	/// </summary>
	public static void OnStateSetup(string key, DataBlockScenarioState state)
	{
		if (!IsSafe() || ins.stateLocationLink == null || ins.stateLocationLink.prefabStateDisc == null || ins.stateLocationLink.prefabStateLine == null || string.IsNullOrEmpty(key) || state == null)
		{
			return;
		}

		if (state.location != null && state.location.visibleInWorld)
		{
			var link = ins.stateLocationLink;

			// A state key becomes a location name through the combat context's mapping, and then a
			// location in the current area. A missing mapping or location creates nothing.
			var locatonKeysToNames = Contexts.sharedInstance.combat.hasScenarioStateLocations ? Contexts.sharedInstance.combat.scenarioStateLocations.s : (SortedDictionary<string, string>)null;
			if (locatonKeysToNames != null && locatonKeysToNames.ContainsKey(key))
			{
				var locationName = locatonKeysToNames[key];
				var locationFormal = ScenarioUtility.GetLocationFromCurrentArea(locationName);
				if (locationFormal != null)
				{
					Vector3 worldPosition = locationFormal.point;
					// Rectangles take both sizes; circles use sizeX as their radius.
					if (locationFormal.rect)
					{
						var inst = Instantiate(link.prefabStateLine, link.holder.transform);
						link.instancesStateLine.Add(key, inst);
						ConfigureScenarioRect(inst, link.colorFalse.WithAlpha(0.5f), worldPosition, link.offset, locationFormal.sizeX, locationFormal.sizeY);
					}
					else
					{
						var inst = Instantiate(link.prefabStateDisc, link.holder.transform);
						link.instancesStateDisc.Add(key, inst);
						ConfigureScenarioCircle(inst, link.colorFalse.WithAlpha(0.5f), worldPosition, link.offset, locationFormal.sizeX, link.dashSpacingFalse, 1f);
					}
				}
			}
		}
		else if (state.unitChecks != null && state.unitChecks.Count > 0)
		{
			var link = ins.stateLocationLink;

			foreach (var unitCheck in state.unitChecks)
			{
				if (unitCheck.actionPlanned == null)
				{
					continue;
				}

				var action = unitCheck.actionPlanned;

				if (action.targetUnit != null)
				{
					var entityCombat = IDUtility.GetLinkedCombatEntity(IDUtility.GetPersistentEntity(action.targetUnit.nameInternal));
					if (entityCombat != null)
					{
						Vector3 worldPosition = entityCombat.position.v;
						// A fixed radius around the unit's position at setup time; later movement
						// needs OnStatePosition.
						float worldRadius = 4.5f;

						var inst = Instantiate(link.prefabStateDisc, link.holder.transform);
						// Each unit check writes under the same state key, so the last drawable
						// check keeps the marker.
						link.instancesStateDisc[key] = inst;
						ConfigureScenarioCircle(inst, link.colorFalse.WithAlpha(0.5f), worldPosition, link.offset, worldRadius, link.dashSpacingFalse, 1f);
					}
				}
				else if (action.targetPosition != null)
				{
					Vector3 worldPosition = action.targetPosition.position;
					float worldRadius = action.targetPosition.radius;

					var inst = Instantiate(link.prefabStateDisc, link.holder.transform);
					link.instancesStateDisc[key] = inst;
					ConfigureScenarioCircle(inst, link.colorFalse.WithAlpha(0.5f), worldPosition, link.offset, worldRadius, link.dashSpacingFalse, 1f);
				}
			}
		}
		else if (state.volume != null && state.volume.visibleInWorld)
		{
			var link = ins.stateVolumeLink;

			var volumeKeysToNames = Contexts.sharedInstance.combat.hasScenarioStateVolume ? Contexts.sharedInstance.combat.scenarioStateVolume.s : (SortedDictionary<string, string>)null;
			var areaManager = CombatSceneHelper.ins.areaManager;
			var boundsFull = areaManager.boundsFull;
			var pointsList = areaManager.points;
			var pointsCount = areaManager.points.Count;

			if (volumeKeysToNames != null && volumeKeysToNames.ContainsKey(key))
			{
				var volumeName = volumeKeysToNames[key];
				var volumeFormal = ScenarioUtility.GetVolumeFromCurrentArea(volumeName);
				if (volumeFormal != null)
				{
					var outlineInstance = Instantiate(link.prefabOutline, link.holder.transform);
					outlineInstance.gameObject.SetActive(true);

					// Keeps what OnStateVolumeChange needs later: the volume's grid origin and
					// size, and the cube renderers keyed by spot index.
					WorldUICombatStateVolumeInstance volumeHelper = new WorldUICombatStateVolumeInstance()
					{
						stateKey = key,
						volumeKey = volumeName,
						origin = volumeFormal.origin,
						size = volumeFormal.size,
						outline = outlineInstance,
						renderers = new Dictionary<int, MeshRenderer>()
					};

					link.instances.Add(key, volumeHelper);

					GameObject volumeHolder = new GameObject(key);
					// The per-volume holder starts inactive, and OnStateVisibility toggles this
					// object, so the outline and cubes parented under it show and hide together.
					volumeHolder.SetActive(false);
					Transform volumeHolderTransform = volumeHolder.transform;
					volumeHolderTransform.parent = link.holder.transform;
					UtilityTransform.SetLocalTransformationToZero(volumeHolderTransform);
					volumeHelper.gameObject = volumeHolder;

					outlineInstance.transform.parent = volumeHolderTransform;

					Vector3Int boundsOrigin = volumeFormal.origin;
					// The far corner is inclusive: origin + size − 1. Example: origin (2, 1, 4)
					// with size (3, 2, 3) gives (4, 2, 6).
					Vector3Int boundsOppositeCorner = volumeFormal.origin + volumeFormal.size - Vector3Int.size1x1x1;

					// Grid cells map to world space at 3 units each with y negated. The example
					// above gives A (6, −3, 12) and B (12, −6, 18); the 1.53 padding then moves
					// them to (4.47, −1.47, 10.47) and (13.53, −7.53, 19.53).
					Vector3 outlinePointA = new Vector3(boundsOrigin.x, -boundsOrigin.y, boundsOrigin.z) * 3f;
					Vector3 outlinePointB = new Vector3(boundsOppositeCorner.x, -boundsOppositeCorner.y, boundsOppositeCorner.z) * 3f;

					outlinePointA = outlinePointA + new Vector3(-1f, 1f, -1f) * 1.53f;
					outlinePointB = outlinePointB + new Vector3(1f, -1f, 1f) * 1.53f;

					// With those corners, outlineDimensions is (−9.06, 6.06, −9.06), so the
					// vertical lines run 6.06 down, and outlineFirstFloor is the top-face center
					// (9, −1.47, 15).
					Vector3 outlineDimensions = outlinePointA - outlinePointB;
					Vector3 outlineDimensionsVertical = new Vector3(0f, -outlineDimensions.y, 0f);

					Vector3 outlineFirstFloor = outlinePointA + new Vector3(-outlineDimensions.x * 0.5f, 0f, -outlineDimensions.z * 0.5f);
					Vector3 outlineFloorSpacing = new Vector3(0f, -3f, 0f);

					Polyline pVertical1 = outlineInstance.polylinesVertical[0];
					Polyline pVertical2 = outlineInstance.polylinesVertical[1];
					Polyline pVertical3 = outlineInstance.polylinesVertical[2];
					Polyline pVertical4 = outlineInstance.polylinesVertical[3];

					float outlineOffsetPrimary = -link.outlineOffsetPrimary;
					// The four top corners, each pushed outward by the configured offset. The
					// offset is negated because A is the minimum corner: a positive setting moves
					// forward-right to −x, −z and back-left to +x, +z past the far edge.
					Vector3 settingForwardRightPrimaryPoint = outlinePointA + new Vector3(outlineOffsetPrimary, 0f, outlineOffsetPrimary);
					Vector3 settingForwardLeftPrimaryPoint = outlinePointA + new Vector3(outlineOffsetPrimary, 0f, -outlineDimensions.z - outlineOffsetPrimary);
					Vector3 settingBackLeftPrimaryPoint = outlinePointA + new Vector3(-outlineDimensions.x - outlineOffsetPrimary, 0f, -outlineDimensions.z - outlineOffsetPrimary);
					Vector3 settingBackRightPrimaryPoint = outlinePointA + new Vector3(-outlineDimensions.x - outlineOffsetPrimary, 0f, outlineOffsetPrimary);
					// The horizontal polylines are placed at the top-face center, so their points
					// are given relative to it.
					Vector3 settingForwardRightPrimaryPointDeflated = settingForwardRightPrimaryPoint - outlineFirstFloor;
					Vector3 settingForwardLeftPrimaryPointDeflated = settingForwardLeftPrimaryPoint - outlineFirstFloor;
					Vector3 settingBackLeftPrimaryPointDeflated = settingBackLeftPrimaryPoint - outlineFirstFloor;
					Vector3 settingBackRightPrimaryPointDeflated = settingBackRightPrimaryPoint - outlineFirstFloor;

					float outlineOffsetSecondary = -link.outlineOffsetSecondary;
					Vector3 settingForwardRightSecondaryPoint = outlinePointA + new Vector3(outlineOffsetSecondary, 0f, outlineOffsetSecondary);
					Vector3 settingForwardLeftSecondaryPoint = outlinePointA + new Vector3(outlineOffsetSecondary, 0f, -outlineDimensions.z - outlineOffsetSecondary);
					Vector3 settingBackLeftSecondaryPoint = outlinePointA + new Vector3(-outlineDimensions.x - outlineOffsetSecondary, 0f, -outlineDimensions.z - outlineOffsetSecondary);
					Vector3 settingBackRightSecondaryPoint = outlinePointA + new Vector3(-outlineDimensions.x - outlineOffsetSecondary, 0f, outlineOffsetSecondary);
					Vector3 settingForwardRightSecondaryPointDeflated = settingForwardRightSecondaryPoint - outlineFirstFloor;
					Vector3 settingForwardLeftSecondaryPointDeflated = settingForwardLeftSecondaryPoint - outlineFirstFloor;
					Vector3 settingBackLeftSecondaryPointDeflated = settingBackLeftSecondaryPoint - outlineFirstFloor;
					Vector3 settingBackRightSecondaryPointDeflated = settingBackRightSecondaryPoint - outlineFirstFloor;

					// The vertical lines start at the four primary corners; their second point is
					// set below to drop by the volume height, fading toward the bottom.
					pVertical1.transform.position = settingForwardRightPrimaryPoint;
					pVertical2.transform.position = settingForwardLeftPrimaryPoint;
					pVertical3.transform.position = settingBackLeftPrimaryPoint;
					pVertical4.transform.position = settingBackRightPrimaryPoint;

					// A positive mood uses the friendly palette, a negative one the hostile
					// palette, and zero the neutral palette.
					int mood = state.mood;

					Color colorStart = link.colorNeutralSurface;
					Color colorEnd = link.colorNeutralDeep;

					if (mood > 0)
					{
						colorStart = link.colorFriendlySurface;
						colorEnd = link.colorFriendlyDeep;
					}
					else if (mood < 0)
					{
						colorStart = link.colorHostileSurface;
						colorEnd = link.colorHostileDeep;
					}

					Color color = colorStart;
					Color colorFaded = colorStart.WithAlpha(0.1f);

					foreach (var polylineVertical in outlineInstance.polylinesVertical)
					{
						polylineVertical.SetPointColor(0, color);
						polylineVertical.SetPointColor(1, colorFaded);
						polylineVertical.SetPointPosition(1, outlineDimensionsVertical);
					}

					// Each horizontal polyline is a ring 3 units below the one before. The first
					// ring uses the primary offset and the others the secondary one. Six points
					// start and end at the middle of the right edge to close the loop. Color fades
					// from the surface color to 0.1 alpha across the rings: with 3 rings, percent
					// goes 0, 0.5, 1.
					for (int i = 0, countHorizontal = outlineInstance.polylinesHorizontal.Count; i < countHorizontal; i++)
					{
						Polyline p = outlineInstance.polylinesHorizontal[i];
						p.transform.position = outlineFirstFloor + i * outlineFloorSpacing;

						if (i == 0)
						{
							Vector3 outlinePointMiddle = (settingForwardRightPrimaryPointDeflated + settingBackRightPrimaryPointDeflated) * 0.5f;
							p.SetPointPosition(0, outlinePointMiddle);
							p.SetPointPosition(1, settingForwardRightPrimaryPointDeflated);
							p.SetPointPosition(2, settingForwardLeftPrimaryPointDeflated);
							p.SetPointPosition(3, settingBackLeftPrimaryPointDeflated);
							p.SetPointPosition(4, settingBackRightPrimaryPointDeflated);
							p.SetPointPosition(5, outlinePointMiddle);
						}
						else
						{
							Vector3 outlinePointMiddle = (settingForwardRightSecondaryPointDeflated + settingBackRightSecondaryPointDeflated) * 0.5f;
							p.SetPointPosition(0, outlinePointMiddle);
							p.SetPointPosition(1, settingForwardRightSecondaryPointDeflated);
							p.SetPointPosition(2, settingForwardLeftSecondaryPointDeflated);
							p.SetPointPosition(3, settingBackLeftSecondaryPointDeflated);
							p.SetPointPosition(4, settingBackRightSecondaryPointDeflated);
							p.SetPointPosition(5, outlinePointMiddle);
						}

						float percent = 0f;
						if (countHorizontal > 1)
						{
							percent = Mathf.Clamp01((float)i / (countHorizontal - 1));
						}

						Color colorH = Color.Lerp(color, colorFaded, percent);
						p.Color = colorH;
					}

					// One block is reused across volumes and refilled with this volume's surface
					// and deep colors before it is applied to each cube.
					if (link.mpb == null)
					{
						link.mpb = new MaterialPropertyBlock();
					}

					link.mpb.Clear();
					link.mpb.SetColor(shaderID_ContactColor, colorStart);
					link.mpb.SetColor(shaderID_DeepColor, colorEnd);

					var sizeFormal = volumeFormal.size;
					int indicesVolume = sizeFormal.x * sizeFormal.y * sizeFormal.z;

					// Walks every cell of the volume and skips cells outside the area's point
					// list, empty cells, and points that are not destructible or are indirectly
					// indestructible. Each remaining point gets one cube, named key_cell_spot and
					// registered under its spot index.
					for (int indexVolume = indicesVolume - 1; indexVolume >= 0; indexVolume--)
					{
						var localPos = AreaUtility.GetVolumePositionFromIndex(indexVolume, sizeFormal);
						var internalPos = localPos + volumeFormal.origin;
						var internalIndex = AreaUtility.GetIndexFromInternalPosition(internalPos, boundsFull);

						if (internalIndex >= 0 && internalIndex < pointsCount)
						{
							var volumePoint = pointsList[internalIndex];

							if (volumePoint.pointState == AreaVolumePointState.Empty || !volumePoint.destructible || volumePoint.indestructibleIndirect)
							{
								continue;
							}

							var instanceCube = Instantiate(link.prefabPointCube, link.holder.transform);
							instanceCube.name = string.Format("{0}_{1}_{2}", key, indexVolume, volumePoint.spotIndex);
							volumeHelper.renderers.Add(volumePoint.spotIndex, instanceCube);

							Transform cubeTransform = instanceCube.transform;
							cubeTransform.position = volumePoint.pointPositionLocal;
							cubeTransform.parent = volumeHolderTransform;
							instanceCube.gameObject.SetActive(true);

							instanceCube.SetPropertyBlock(link.mpb);
						}
					}

					// Sets cube visibility against the current destruction state right away,
					// before the first external update.
					OnStateVolumeChange(key);
				}
			}
		}
	}

	/// <summary>
	/// The outer disc takes the color, radius and dash spacing, and the inner disc sits 0.5 inside
	/// it. The decal spans the diameter at height 16. The decal and light take only the hue of
	/// color through SetHue. The instance is left inactive for the visibility pass to decide.
	/// </summary>
	private static void ConfigureScenarioCircle(WorldUIHelperStateLocationDisc instance, Color color, Vector3 position, float offset, float radius, float dashSpacingInner, float dashSpacingOuter)
	{
		if (instance == null)
		{
			return;
		}

		instance.discOuter.Color = color;
		instance.discOuter.Radius = radius;
		instance.discOuter.DashSpacing = dashSpacingOuter;
		instance.discOuterStatic.Radius = radius;
		instance.discInner.Radius = radius - 0.5f;
		instance.discInner.DashSpacing = dashSpacingInner;

		var hsb = new HSBColor(color);
		instance.decal.gameObject.SetActive(true);
		instance.decal.transform.localScale = new Vector3(radius * 2f, 16f, radius * 2f);
		instance.decal.InstancedColor = instance.decal.InstancedColor.SetHue(hsb.h);
		instance.light.color = instance.light.color.SetHue(hsb.h);
		instance.transform.position = position + Vector3.up * offset;
		instance.gameObject.SetActive(false);
	}

	/// <summary>
	/// A closed four-corner outline centered on the marker, with sizeY running along world z, plus
	/// a nearly transparent fill (alpha 0.02). Example: 10 × 6 gives corners at x ±5, z ±3. The
	/// instance is left inactive.
	/// </summary>
	private static void ConfigureScenarioRect(WorldUIHelperStateLocationLine instance, Color color, Vector3 position, float offset, float sizeX, float sizeY)
	{
		if (instance == null)
		{
			return;
		}

		float halfX = sizeX * 0.5f;
		float halfY = sizeY * 0.5f;

		Vector3 p1 = new Vector3(-halfX, 0f, -halfY);
		Vector3 p2 = new Vector3(halfX, 0f, -halfY);
		Vector3 p3 = new Vector3(halfX, 0f, halfY);
		Vector3 p4 = new Vector3(-halfX, 0f, halfY);

		instance.line.Color = color;
		instance.line.SetPoints(new[] { p1, p2, p3, p4 });
		instance.line.Closed = true;

		instance.rectangle.Color = color.WithAlpha(0.02f);
		instance.rectangle.Width = sizeX;
		instance.rectangle.Height = sizeY;

		instance.transform.position = position + Vector3.up * offset;
		instance.gameObject.SetActive(false);
	}

	/// <summary>
	/// A marker shows only while its key is in the combat scope dictionary and its kind counts as
	/// visible. Location and volume states always count here. For unit checks, each check that has
	/// a target overwrites the flag, so the last such check decides, filtered by the current UI
	/// mode and its state-value requirements. The scope and value components are read without
	/// presence checks.
	/// </summary>
	public static void RefreshStateVisibility()
	{
		DataContainerScenario scenario = ScenarioUtility.GetCurrentScenario();
		if (scenario == null || scenario.statesProc == null)
		{
			return;
		}

		CombatContext combat = Contexts.sharedInstance.combat;
		var scopeDict = combat.scenarioStateScope.s;
		var valueDict = combat.scenarioStateValues.s;
		var uiMode = Contexts.sharedInstance.input.combatUIMode.e;

		foreach (var kvp in scenario.statesProc)
		{
			string key = kvp.Key;
			DataBlockScenarioState state = kvp.Value;

			bool active = scopeDict.ContainsKey(key);
			bool visible = false;

			// Check location
			if (state.location != null)
			{
				visible = true;
			}
			// Check volume
			else if (state.volume != null)
			{
				visible = true;
			}
			// Check unit checks (Targeting)
			else if (state.unitChecks != null && state.unitChecks.Count > 0)
			{
				foreach (var check in state.unitChecks)
				{
					if (check.actionPlanned != null)
					{
						var action = check.actionPlanned;
						if (action.targetUnit != null || action.targetPosition != null)
						{
							visible = true;

							// Check UI Mode
							if (action.targetVisibleModes != null && !action.targetVisibleModes.Contains(uiMode))
							{
								visible = false;
							}

							// Check State Values (Nested)
							if (action.targetVisibleStateValues != null)
							{
								if (!ScenarioUtility.AreStateRequirementsPassed(action.targetVisibleStateValues))
								{
									visible = false;
								}
							}
						}
					}
				}
			}

			OnStateVisibility(key, active && visible);
		}
	}

	/// <summary>
	/// Applies one flag to every marker kind registered under the key; keys with no markers are
	/// ignored.
	/// </summary>
	public static void OnStateVisibility(string key, bool visible)
	{
		if (!IsSafe() || string.IsNullOrEmpty(key))
		{
			return;
		}

		// Location Links (Disc/Line)
		if (ins.stateLocationLink != null)
		{
			var link = ins.stateLocationLink;
			if (link.instancesStateDisc != null && link.instancesStateDisc.ContainsKey(key))
			{
				var inst = link.instancesStateDisc[key];
				if (inst != null)
				{
					inst.gameObject.SetActive(visible);
				}
			}

			if (link.instancesStateLine != null && link.instancesStateLine.ContainsKey(key))
			{
				var inst = link.instancesStateLine[key];
				if (inst != null)
				{
					inst.gameObject.SetActive(visible);
				}
			}
		}

		// Volume Links
		if (ins.stateVolumeLink != null)
		{
			var link = ins.stateVolumeLink;
			if (link.instances != null && link.instances.ContainsKey(key))
			{
				var inst = link.instances[key];
				if (inst != null)
				{
					inst.gameObject.SetActive(visible);
				}
			}
		}
	}

	/// <summary>
	/// Picks the color: not possible gives the disabled color; possible gives the positive or
	/// negative color; all at 0.5 alpha, with the rectangle fill at 0.02.
	/// </summary>
	public static void OnRetreatVisibility(string key, bool visible, bool possible, bool positive)
	{
		if (!IsSafe() || ins.stateLocationLink == null || string.IsNullOrEmpty(key))
		{
			return;
		}

		var link = ins.stateLocationLink;
		if (string.IsNullOrEmpty(key))
		{
			return;
		}

		Color color = possible ? (positive ? link.colorRetreatPositive : link.colorRetreatNegative) : link.colorRetreatDisabled;
		color = color.WithAlpha(0.5f);

		if (link.instancesRetreatDisc != null && link.instancesRetreatDisc.ContainsKey(key))
		{
			var inst = link.instancesRetreatDisc[key];
			if (inst != null)
			{
				inst.discOuter.Color = color;
				inst.gameObject.SetActive(visible);
			}
		}

		if (link.instancesRetreatLine != null && link.instancesRetreatLine.ContainsKey(key))
		{
			var inst = link.instancesRetreatLine[key];
			if (inst != null)
			{
				inst.line.Color = color;
				inst.rectangle.Color = color.WithAlpha(0.02f);
				inst.gameObject.SetActive(visible);
			}
		}
	}

	/// <summary>
	/// Moves a location disc or rectangle to position, lifted by the link offset; volume markers
	/// are unaffected.
	/// </summary>
	public static void OnStatePosition(string key, Vector3 position)
	{
		if (!IsSafe() || ins.stateLocationLink == null || string.IsNullOrEmpty(key))
		{
			return;
		}

		var link = ins.stateLocationLink;
		if (string.IsNullOrEmpty(key))
		{
			return;
		}

		if (link.instancesStateDisc != null && link.instancesStateDisc.ContainsKey(key))
		{
			var inst = link.instancesStateDisc[key];
			if (inst != null)
			{
				inst.transform.position = position + Vector3.up * link.offset;
			}
		}

		if (link.instancesStateLine != null && link.instancesStateLine.ContainsKey(key))
		{
			var inst = link.instancesStateLine[key];
			if (inst != null)
			{
				inst.transform.position = position + Vector3.up * link.offset;
			}
		}
	}

	/// <summary>
	/// A false value uses colorFalse. A true value uses colorProgress, switching to colorTrue once
	/// progress reaches 0.99. The outer disc's tween runs until that point. The inner disc's dash
	/// spacing shrinks as progress grows: progress 0.25 gives 0.75. The decal shows only while the
	/// value is false.
	/// </summary>
	public static void OnStateValue(string key, bool value, float progress)
	{
		if (!IsSafe() || ins.stateLocationLink == null || string.IsNullOrEmpty(key))
		{
			return;
		}

		var link = ins.stateLocationLink;
		if (string.IsNullOrEmpty(key))
		{
			return;
		}

		if (link.instancesStateDisc != null && link.instancesStateDisc.ContainsKey(key))
		{
			var inst = link.instancesStateDisc[key];
			if (inst != null)
			{
				// 0.99 counts as complete, so a value that stops just short of 1 still reads as
				// done.
				bool isComplete = progress >= 0.99f;
				Color color = (value ? (isComplete ? link.colorTrue : link.colorProgress) : link.colorFalse).WithAlpha(0.5f);
				float dashSpacing = (value ? (isComplete ? link.dashSpacingTrue : link.dashSpacingProgress) : link.dashSpacingFalse);
				bool tweenEnabled = !value || !isComplete;

				inst.discOuter.Color = color;
				inst.discOuter.DashSpacing = dashSpacing;
				inst.tweenOuter.enabled = tweenEnabled;
				inst.discInner.DashSpacing = 1f - Mathf.Clamp01(progress);

				var hsb = new HSBColor(color);
				float diameter = inst.discOuter.Radius * 2f;
				inst.decal.gameObject.SetActive(!value);
				inst.decal.transform.localScale = new Vector3(diameter, 16f, diameter);
				inst.decal.InstancedColor = inst.decal.InstancedColor.SetHue(hsb.h);
				inst.light.color = inst.light.color.SetHue(hsb.h);
			}
		}

		if (link.instancesStateLine != null && link.instancesStateLine.ContainsKey(key))
		{
			var inst = link.instancesStateLine[key];
			if (inst != null)
			{
				bool isComplete = progress >= 0.99f;
				Color color = (value ? (isComplete ? link.colorTrue : link.colorProgress) : link.colorFalse).WithAlpha(0.5f);
				inst.line.Color = color;
				inst.rectangle.Color = color.WithAlpha(0.02f);
			}
		}
	}

	/// <summary>
	/// Walks the volume's cells against the current area points. A cube renderer is enabled only
	/// while its point still has volume and is not fully destroyed, and the remaining fraction is
	/// surviving surfaces over all surfaces: 8 surfaces with 2 destroyed gives 0.75. Renderers are
	/// looked up by each cell's area point index.
	/// </summary>
	public static void OnStateVolumeChange(string key)
	{
		if (!IsSafe() || ins.stateVolumeLink == null || string.IsNullOrEmpty(key))
		{
			return;
		}

		var link = ins.stateVolumeLink;
		if (link.instances == null || !link.instances.ContainsKey(key))
		{
			return;
		}

		var inst = link.instances[key];
		if (inst == null)
		{
			return;
		}

		float progress = 0f;
		int surfaces = 0;
		int destroyedSurfaces = 0;

		var areaManager = CombatSceneHelper.ins.areaManager;
		if (areaManager == null)
		{
			return;
		}

		var boundsFull = areaManager.boundsFull;
		var boundsState = inst.size;
		int count = boundsState.x * boundsState.y * boundsState.z;
		var pointsList = areaManager.points;
		int pointsCount = areaManager.points.Count;

		for (int indexVolume = 0; indexVolume < count; indexVolume++)
		{
			var localPos = AreaUtility.GetVolumePositionFromIndex(indexVolume, boundsState);
			var internalPos = localPos + inst.origin;
			var internalIndex = AreaUtility.GetIndexFromInternalPosition(internalPos, boundsFull);

			if (internalIndex >= 0 && internalIndex < pointsCount)
			{
				var volumePoint = pointsList[internalIndex];
				bool hasVolume = volumePoint.pointState != AreaVolumePointState.Empty && volumePoint.destructible && !volumePoint.indestructibleIndirect;
				bool isVisible = hasVolume && volumePoint.pointState != AreaVolumePointState.FullDestroyed;

				if (inst.renderers.TryGetValue(internalIndex, out MeshRenderer renderer))
				{
					renderer.enabled = isVisible;
				}

				if (hasVolume)
				{
					surfaces += 1;
				}

				if (hasVolume && volumePoint.pointState == AreaVolumePointState.FullDestroyed)
				{
					destroyedSurfaces += 1;
				}
			}
		}

		if (surfaces > 0)
		{
			progress = 1f - Mathf.Clamp01(destroyedSurfaces / (float)surfaces);
		}

		progress = Mathf.Clamp01(progress);
	}

	/// <summary>
	/// Hides every splash instance and returns them all to the available pool. Call it before a
	/// frame's redraws; otherwise each redraw takes a further instance or instantiates a new one.
	/// </summary>
	public static void OnActionSplashReset()
	{
		if (!IsSafe() || ins.splashLink == null)
		{
			return;
		}

		var link = ins.splashLink;

		foreach (var splashInstance in link.instances)
		{
			splashInstance.gameObject.SetActive(false);
		}

		var available = link.instancesAvailable;
		available.Clear();
		available.AddRange(ins.splashLink.instances);
	}

	/// <summary>
	/// Draws a splash for each area-of-effect function whose trigger time has passed, during the
	/// 0.25 s after that trigger. The trigger time is action start + timeNormalized × duration.
	/// Example: start 10, duration 4, timeNormalized 0.5 gives 12; at 12.1 the progress is 0.4, and
	/// after 12.25 nothing is drawn.
	/// </summary>
	public static void OnActionSplashRedraw(CombatEntity unitCombat, ActionEntity action, float simulationTime)
	{
		if (action == null || !action.hasStartTime || !action.hasDuration || action.isDestroyed || action.isDisposed || !action.hasFunctionsTimed)
		{
			return;
		}

		var functions = action.functionsTimed.list;
		int functionCount = functions.Count;
		float actionTimeStart = action.startTime.f;
		float actionTimeDuration = action.duration.f;

		for (int i = 0; i < functionCount; i++)
		{
			FunctionTimed functionTimed = functions[i];
			if (functionTimed == null || functionTimed.functions == null)
			{
				continue;
			}

			float actionTimeFunction = actionTimeStart + functionTimed.timeNormalized * actionTimeDuration;

			if (simulationTime < actionTimeFunction)
			{
				continue;
			}

			float simulationTimeSinceFunction = simulationTime - actionTimeFunction;

			for (int j = 0, fCount = functionTimed.functions.Count; j < fCount; j++)
			{
				var functionRaw = functionTimed.functions[j];

				if (functionRaw == null)
				{
					continue;
				}

				if (functionRaw is CombatAreaOfEffect functionAreaOfEffect)
				{
					//Work out the ring size and progress based on the singular specific function timing
					float time = 0.25f * 1f;

					if (simulationTime > actionTimeFunction + time)
					{
						continue;
					}

					float progress = Mathf.Clamp01(simulationTimeSinceFunction / 0.25f);
					float radius = functionAreaOfEffect.radius;

					// The splash center is the unit's projected position, plus its center offset
					// when it has one, plus the effect offset rotated by the unit's rotation.
					Vector3 spawnPosition = unitCombat.projectedPosition.v;

					if (unitCombat.hasLocalCenterPoint)
					{
						//Always offset by configured center point
						spawnPosition += UnitUtilities.GetCenterOffset(unitCombat);
					}

					if (unitCombat.hasRotation)
					{
						spawnPosition = spawnPosition + unitCombat.rotation.q * functionAreaOfEffect.offset;
					}

					OnSplashRedraw(spawnPosition, radius, progress, true);
				}
			}
		}
	}

	/// <summary>
	/// Takes the last available pooled instance, or instantiates one when the pool is empty. The
	/// size eases out over the first quarter of progress and fades over the last quarter. Example:
	/// progress 0.1 gives size 1 − 0.6⁴ ≈ 0.87 at full strength; progress 0.875 gives full size at
	/// half strength.
	/// </summary>
	public static void OnSplashRedraw(Vector3 origin, float radius, float progress, bool showOutline)
	{
		if (!IsSafe() || ins.splashLink == null)
		{
			return;
		}

		var link = ins.splashLink;
		var available = link.instancesAvailable;
		WorldUIHelperCombatSplash instance = null;

		int availableCount = available.Count;
		if (availableCount > 0)
		{
			instance = available[availableCount - 1];
			available.RemoveAt(availableCount - 1);
		}
		else
		{
			instance = (WorldUIHelperCombatSplash)Instantiate(link.prefab, link.holder.transform);
			link.instances.Add(instance);
		}

		if (!instance.gameObject.activeSelf)
		{
			instance.gameObject.SetActive(true);
		}

		instance.transform.position = origin;

		progress = Mathf.Clamp01(progress);
		float progress2 = 1f - Mathf.Clamp01(progress * 4f);

		float progressSizeCurve = 1f - Mathf.Pow(progress2, 4f);
		float progressFadeOutCurve = 1f - Mathf.Clamp01((progress - 0.75f) * 4f);
		float progressStrength = Mathf.Lerp(0f, 1f, progressSizeCurve) * progressFadeOutCurve;

		instance.light.range = Mathf.Lerp(1f, radius, progressSizeCurve);
		instance.light.intensity = Mathf.Lerp(0f, 1f, progressStrength);

		if (showOutline)
		{
			instance.disc.Radius = Mathf.Lerp(1f, radius, progressSizeCurve);
			instance.disc.DashSpacing = 1f - progressSizeCurve;
			instance.disc.Color = instance.disc.Color.WithAlpha(progressStrength);

			if (!instance.disc.enabled)
			{
				instance.disc.enabled = true;
			}
		}
		else
		{
			if (instance.disc.enabled)
			{
				instance.disc.enabled = false;
			}
		}
	}

	/// <summary>
	/// Resets its own pool, then draws one instance for each firing that is live, from its local
	/// start until start + travel time + explosion duration. The disc tracks travel progress, and
	/// the light and fade track the impact window after travel.
	/// </summary>
	public static void OnStrikeRedraw(List<CombatStrikeHelper.StrikeJob> jobs, float simulationTime)
	{
		if (!IsSafe() || ins.strikeLink == null)
		{
			return;
		}

		var link = ins.strikeLink;

		foreach (var strikeInstance in link.instances)
		{
			strikeInstance.gameObject.SetActive(false);
		}

		var available = link.instancesAvailable;
		available.Clear();
		available.AddRange(ins.strikeLink.instances);

		for (int k = 0, kn = jobs.Count; k < kn; k++)
		{
			var job = jobs[k];
			if (job.firings == null)
			{
				continue;
			}

			for (int i = job.firings.Count - 1; i >= 0; i--)
			{
				var firing = job.firings[i];
				float simulationTimeAtAction = simulationTime - job.startTime;

				if (simulationTimeAtAction < firing.startTimeLocal)
				{
					continue;
				}

				float simulationTimeAtStart = simulationTimeAtAction - firing.startTimeLocal;
				// The explosion duration is floored at 0.01 so the impact progress division can't
				// hit zero.
				float impactTime = Mathf.Max(0.01f, link.explosionDuration);

				//Projectiles need to take extra time to disappear depending on their time to travel
				float impactTimeProjectilesSkipped = firing.startTimeLocal + Mathf.Max(0f, firing.travelTimeExpected);
				float impactTimeProjectilesSkippedEnd = impactTimeProjectilesSkipped + impactTime;

				if (simulationTimeAtAction > impactTimeProjectilesSkippedEnd)
				{
					continue;
				}

				WorldUIHelperCombatStrike instance = null;

				int availableCount = available.Count;
				if (availableCount > 0)
				{
					instance = available[availableCount - 1];
					available.RemoveAt(availableCount - 1);
				}
				else
				{
					instance = (WorldUIHelperCombatStrike)Instantiate(link.prefab, link.holder.transform);
					link.instances.Add(instance);
				}

				if (!instance.gameObject.activeSelf)
				{
					instance.gameObject.SetActive(true);
				}

				//Setup origin position, estimated hit position, range

				Transform instanceTransform = instance.transform;
				instanceTransform.forward = job.directionOrigin;

				Vector3 strikePosition = firing.positionHitPredicted;
				instanceTransform.position = strikePosition;

				instance.holderDirectional.LookAt(firing.positionStartPredicted);

				//Setup visuals based on phase

				float impactProgress = Mathf.Clamp01((simulationTimeAtAction - impactTimeProjectilesSkipped) / impactTime);
				float impactProgressEnd = Mathf.Pow(impactProgress, 4f);
				float impactProgressStart = Mathf.Pow(1f - impactProgress, 4f);
				instance.light.range = Mathf.Lerp(6f, 0.01f, impactProgressStart);
				instance.light.intensity = Mathf.Lerp(1f, 0f, impactProgressEnd);

				// Disc progress covers the travel time: one second into a 2 s flight gives 0.5.
				// The fourth-power fade-in keeps the disc faint (alpha 0.0625 at that point) until
				// close to arrival.
				float discProgress = Mathf.Clamp01(simulationTimeAtStart / Mathf.Max(0.01f, firing.travelTimeExpected));
				float discProgressStart = Mathf.Pow(discProgress, 4f);
				float discProgressEnd = 1f - discProgress;
				instance.disc.Radius = Mathf.Lerp(link.discRadiusRange.x, link.discRadiusRange.y, discProgress);
				instance.disc.DashSpacing = discProgressEnd;

				float visualsProgress = Mathf.Lerp(0f, 1f, discProgressStart * (1f - impactProgressEnd));
				instance.disc.Color = instance.disc.Color.WithAlpha(visualsProgress);
				instance.line.Color = instance.line.Color.WithAlpha(visualsProgress);
				instance.decal.Fade = visualsProgress;

				// The directional holder faces the predicted start. Offsetting it along its
				// forward by the remaining travel fraction starts it back toward the shooter and
				// brings it onto the hit point as the firing arrives.
				instance.holderDirectional.position = instance.transform.position + link.directionalOffsetBase + instance.holderDirectional.forward * link.directionOffsetDistance * discProgressEnd;
			}
		}
	}

	/// <summary>
	/// Only hides the instances; OnStrikeRedraw refills the available pool itself on its next call.
	/// </summary>
	public static void OnStrikeEnd()
	{
		if (!IsSafe() || ins.strikeLink == null)
		{
			return;
		}

		var link = ins.strikeLink;

		foreach (var strikeInstance in link.instances)
		{
			strikeInstance.gameObject.SetActive(false);
		}
	}

	/// <summary>
	/// Plays a punch-eased 0→1 tween over pingDuration on the marker's GameObject, ignoring time
	/// scale so it still runs when the game is paused or slowed. Any running tween on that object
	/// is cancelled first, so repeated pings restart the pulse.
	/// </summary>
	public static void OnStatePing(string key)
	{
		if (!IsSafe() || ins.stateLocationLink == null || string.IsNullOrEmpty(key))
		{
			return;
		}

		var link = ins.stateLocationLink;
		if (string.IsNullOrEmpty(key))
		{
			return;
		}

		if (link.instancesStateDisc != null && link.instancesStateDisc.ContainsKey(key))
		{
			var inst = link.instancesStateDisc[key];
			if (inst != null)
			{
				var go = inst.gameObject;
				LeanTween.cancelIfTweening(go);
				LTDescr t = LeanTween.value(go, 0f, 1f, link.pingDuration);
				t.setEasePunch();
				t.setOnUpdate(m => AnimateDiscPing(m, inst.discOuter));
				t.setIgnoreTimeScale(true);
			}
		}

		if (link.instancesStateLine != null && link.instancesStateLine.ContainsKey(key))
		{
			var inst = link.instancesStateLine[key];
			if (inst != null)
			{
				var go = inst.gameObject;
				LeanTween.cancelIfTweening(go);
				LTDescr t = LeanTween.value(go, 0f, 1f, link.pingDuration);
				t.setEasePunch();
				t.setOnUpdate(m => AnimateLinePing(m, inst.line));
				t.setIgnoreTimeScale(true);
			}
		}
	}

	public static void OnRetreatPing(string key)
	{
		if (!IsSafe() || ins.stateLocationLink == null || string.IsNullOrEmpty(key))
		{
			return;
		}

		var link = ins.stateLocationLink;
		if (string.IsNullOrEmpty(key))
		{
			return;
		}

		if (link.instancesRetreatDisc != null && link.instancesRetreatDisc.ContainsKey(key))
		{
			var inst = link.instancesRetreatDisc[key];
			if (inst != null)
			{
				var go = inst.gameObject;
				LeanTween.cancelIfTweening(go);
				LTDescr t = LeanTween.value(go, 0f, 1f, link.pingDuration);
				t.setEasePunch();
				t.setOnUpdate(m => AnimateDiscPing(m, inst.discOuter));
				t.setIgnoreTimeScale(true);
			}
		}

		if (link.instancesRetreatLine != null && link.instancesRetreatLine.ContainsKey(key))
		{
			var inst = link.instancesRetreatLine[key];
			if (inst != null)
			{
				var go = inst.gameObject;
				LeanTween.cancelIfTweening(go);
				LTDescr t = LeanTween.value(go, 0f, 1f, link.pingDuration);
				t.setEasePunch();
				t.setOnUpdate(m => AnimateLinePing(m, inst.line));
				t.setIgnoreTimeScale(true);
			}
		}
	}

	/// <summary>
	/// Scales the disc from 1 to 1.25 and its thickness from 0.25 to 1 as the tween value goes from
	/// 0 to 1.
	/// </summary>
	private static void AnimateDiscPing(float value, object arg)
	{
		Disc d = arg as Disc;
		if (d == null)
		{
			return;
		}

		d.transform.localScale = Vector3.one * Mathf.Lerp(1f, 1.25f, value);
		d.Thickness = Mathf.Lerp(0.25f, 1f, value);
	}

	/// <summary>
	/// Same pulse for rectangle outlines, with a smaller scale range of 1 to 1.05, since the
	/// outline spans the full rectangle.
	/// </summary>
	private static void AnimateLinePing(float value, object arg)
	{
		Polyline p = arg as Polyline;
		if (p == null)
		{
			return;
		}

		p.transform.localScale = Vector3.one * Mathf.Lerp(1f, 1.05f, value);
		p.Thickness = Mathf.Lerp(0.25f, 1f, value);
	}

	/// <summary>
	/// Frees the per-helper shadow textures created with new Texture2D in OnRangeDisplay.
	/// </summary>
	public void OnDestroy()
	{
		if (rangeLink != null && rangeLink.instances != null)
		{
			foreach (var kvp in rangeLink.instances)
			{
				var inst = kvp.Value;
				if (inst.shadowTex != null)
				{
					Destroy(inst.shadowTex);
				}
				Destroy(inst);
			}
		}
	}

	/// <summary>
	/// Places the four edge decals at the midpoints of the map rectangle, each 50 units tall.
	/// Example: 100 × 60 gives (50, 0, 60), (50, 0, 0), (100, 0, 30) and (0, 0, 30). The link needs
	/// at least four transforms.
	/// </summary>
	public static void OnConfigureMapBoundaries(float sizeX, float sizeZ)
	{
		if (!IsSafe())
		{
			return;
		}

		var list = ins.mapBoundariesLink.decalTransform;
		list[0].position = new Vector3(sizeX * 0.5f, 0f, sizeZ);
		list[1].position = new Vector3(sizeX * 0.5f, 0f, 0f);
		list[2].position = new Vector3(sizeX, 0f, sizeZ * 0.5f);
		list[3].position = new Vector3(0f, 0f, sizeZ * 0.5f);

		foreach (var trans in list)
		{
			trans.localScale = new Vector3(sizeX, 50f, 1f);
		}
	}
}
