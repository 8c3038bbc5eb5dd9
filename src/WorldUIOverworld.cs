/*
 * Draws overworld map overlays through a static singleton: province border lines, movement path
 * lines, reinforcement arrows and a targeting line. Awake registers the instance and clears
 * anything left under each link's holder, and the static entry points check IsSafe before they
 * touch ins. The province, path and reinforcement links each cache spawned helpers in a dictionary
 * keyed by province key or entity id. Helpers are created lazily on first use, then updated,
 * hidden, or destroyed only when asked to remove one permanently. Line geometry comes from
 * GetOffsetPoints, which shifts a point list sideways and upward into a shared buffer.
 */
using System;
using System.Collections.Generic;
using PhantomBrigade;
using PhantomBrigade.Data;
using PhantomBrigade.Data.UI;
using PhantomBrigade.Overworld;
using PhantomBrigade.Overworld.Components;
using UnityEngine;
using Shapes;

#region Province Link
/// <summary>
/// Settings and cache for province border overlays. Each Vector2 offset pair is passed to
/// GetOffsetPoints as a lateral shift (x) and a vertical lift (y). Each Vector4 fill value is
/// copied onto a line's FillDataPrimary or FillDataSecondary.
/// </summary>
[Serializable] public class WorldUIOverworldLinkProvince : WorldUILink
{
	/// <summary>
	/// Ring object shown only at navigation level 1, moved to the configured origin and scaled to
	/// its diameter.
	/// </summary>
	public UnityEngine.GameObject navigationRingHolder;
    public Vector2 offsetsOuter;
    public Vector2 offsetsInner;
    public Vector2 offsetsWar;
    public Vector2 offsetsEscalation;
    /// <summary>
    /// Height step between stacked escalation lines: line i sits i steps up, plus up to one more
    /// step scaled by how far the current level has filled.
    /// </summary>
    public float offsetEscalationPerStep;

    public Vector4 fillDataOuterPrimary;
    public Vector4 fillDataOuterSecondary;

    public Vector4 fillDataInnerPrimary;
    public Vector4 fillDataInnerSecondary;

	public Vector4 fillDataWarPrimary;
	public Vector4 fillDataWarSecondary;

    /// <summary>
    /// Escalation fill at lerp 0. New lines start here, and OnProvinceEscalationChanged blends each
    /// line toward the matching To value.
    /// </summary>
    public Vector4 fillDataEscalationPrimaryFrom;
    public Vector4 fillDataEscalationSecondaryFrom;

    public Vector4 fillDataEscalationPrimaryTo;
    public Vector4 fillDataEscalationSecondaryTo;

    public WorldUIHelperProvinceLines prefab;

    /// <summary>
    /// Last navigation feature level applied. -1 marks none applied, and RefreshFeatureDependentUI
    /// skips its work while the reported level equals this value.
    /// </summary>
    public int navigationLevelLast = -1;

    /// <summary>
    /// Spawned province helpers keyed by province key; filled lazily by GetProvinceHelper and
    /// emptied by Awake and ClearEverything.
    /// </summary>
    public Dictionary<string, WorldUIHelperProvinceLines> instances = new Dictionary<string, WorldUIHelperProvinceLines>();

    private void UpdateFillData()
    {
        foreach (var kvp in instances)
        {
            WorldUIHelperProvinceLines instance = kvp.Value;
            if (instance == null)
                continue;

            instance.lineOuter.FillDataPrimary = fillDataOuterPrimary;
            instance.lineOuter.FillDataSecondary = fillDataOuterSecondary;
            
            instance.lineInner.FillDataPrimary = fillDataInnerPrimary;
            instance.lineInner.FillDataSecondary = fillDataInnerSecondary;

			instance.lineWar.FillDataPrimary = fillDataWarPrimary;
			instance.lineWar.FillDataSecondary = fillDataWarSecondary;

			foreach (var line in instance.linesEscalation)
            {
                line.FillDataPrimary = fillDataEscalationPrimaryFrom;
                line.FillDataSecondary = fillDataEscalationSecondaryFrom;
            }
        }
    }
}
#endregion

#region Path Link
/// <summary>
/// Settings and cache for movement path lines, one Polyline per overworld entity id. offset only
/// lifts the path points vertically and never shifts them sideways.
/// </summary>
[Serializable] public class WorldUIOverworldLinkPath : WorldUILink
{
    public Vector4 fillDataPrimary;
    public Vector4 fillDataSecondary;

    public Polyline prefab;
    public float offset = 2f;

    /// <summary>
    /// Hidden lines stay in this dictionary for reuse until removed permanently or cleared.
    /// </summary>
    public Dictionary<int, Polyline> instances = new Dictionary<int, Polyline>();
}
#endregion

#region Reinforcements
/// <summary>
/// Settings and cache for reinforcement arrows keyed by overworld entity id. The horizontal offsets
/// trim the arrow away from source and target, scaled down while the two are within 12 units.
/// </summary>
[Serializable] public class WorldUIOverworldLinkReinforcement : WorldUILink
{
    public Vector4 fillDataPrimary;
    public Vector4 fillDataSecondary;
    public WorldUIHelperReinforcement prefab;
    public float offsetVertical = 2f;
    public float offsetHorizontalSource = 8f;
    public float offsetHorizontalTarget = 12f;

    public Dictionary<int, WorldUIHelperReinforcement> instances = new Dictionary<int, WorldUIHelperReinforcement>();
}
#endregion

#region Targeting
/// <summary>
/// One shared targeting line rather than a pooled set. holderSource sits at the source facing the
/// target, holderTarget sits at the target, and offset lifts both ends.
/// </summary>
[Serializable] public class WorldUIOverworldLinkTargeting: WorldUILink
{
    public float offset;
    public Polyline line;
    public Transform holderSource;
    public Transform holderTarget;
}
#endregion

public class WorldUIOverworld : MonoBehaviour
{
	/// <summary>
	/// Set in Awake; every static method reaches the scene object through this field.
	/// </summary>
	private static WorldUIOverworld ins;

	public WorldUIOverworldLinkProvince provinceLink;
	public WorldUIOverworldLinkPath pathLink;
    public WorldUIOverworldLinkReinforcement reinforcementLink;
    public WorldUIOverworldLinkTargeting targetingLink;

    /// <summary>
    /// Registers the singleton and clears each holder's children together with its dictionary, so
    /// cached entries never point at objects that were removed. The targeting holder starts hidden
    /// until OnTargetingUpdate shows it.
    /// </summary>
    private void Awake()
	{
		ins = this;

		if (provinceLink != null && provinceLink.holder != null)
		{
			UtilityGameObjects.ClearChildren(provinceLink.holder);
			provinceLink.instances.Clear();
		}

		if (pathLink != null && pathLink.holder != null)
		{
			UtilityGameObjects.ClearChildren(pathLink.holder);
			pathLink.instances.Clear();
		}

        if (reinforcementLink != null && reinforcementLink.holder != null)
        {
            UtilityGameObjects.ClearChildren(reinforcementLink.holder);
            reinforcementLink.instances.Clear();
        }

        if (targetingLink != null)
        {
            targetingLink.holder.SetActive(false);
        }
    }

    /// <summary>
    /// Because ins is a UnityEngine.Object, this check also fails once the object has been
    /// destroyed, not only before Awake or outside play mode.
    /// </summary>
    public static bool IsSafe()
    {
        return Application.isPlaying && ins != null;
    }

    /// <summary>
    /// Toggles the whole overlay object. ins stays set while it is inactive, so the static update
    /// calls keep changing cached visuals while they are hidden.
    /// </summary>
    public static void SetActive(bool active)
    {
        if (!IsSafe())
            return;
    
        ins.gameObject.SetActive(active);
    }

    /// <summary>
    /// Drops every cached province, path and reinforcement visual by emptying the dictionaries and
    /// the holders' children. It resets the navigation level so the next RefreshFeatureDependentUI
    /// applies visibility again, and leaves the targeting line alone.
    /// </summary>
    public static void ClearEverything()
    {
        if (ins.provinceLink != null)
        {
            ins.provinceLink.navigationLevelLast = -1;

            ins.provinceLink.instances.Clear();

            if (ins.provinceLink.holder != null)
            {
                UtilityGameObjects.ClearChildren(ins.provinceLink.holder);
            }
        }

        if (ins.pathLink != null)
        {
            ins.pathLink.instances.Clear();

            if (ins.pathLink.holder != null)
            {
                UtilityGameObjects.ClearChildren(ins.pathLink.holder);
            }
        }

        if (ins.reinforcementLink != null)
        {
            ins.reinforcementLink.instances.Clear();

            if (ins.reinforcementLink.holder != null)
            {
                UtilityGameObjects.ClearChildren(ins.reinforcementLink.holder);
            }
        }
    }

    /// <summary>
    /// Buffer returned when reusePoints is true; the next reusing call clears and refills it, so a
    /// returned list is only valid until then.
    /// </summary>
    private static List<Vector3> pointsReused = new List<Vector3>();

    /// <summary>
    /// Returns the points lifted by offsetVertical and shifted sideways by offsetLateral, taking
    /// neighbors as on a closed loop. For each point, the directions from the previous point and to
    /// the next (each passed through UtilityVector3.Flatten and normalized) are averaged,
    /// normalized and crossed with up to get a horizontal perpendicular. Where the line doubles
    /// back, the average is zero, normalized gives zero, and that point gets no sideways shift.
    /// </summary>
    private static List<Vector3> GetOffsetPoints(List<Vector3> points, float offsetLateral, float offsetVertical, bool addWrapPoint, bool reusePoints)
    {
        Vector3 currPoint = Vector3.zero;
        Vector3 nextPoint = Vector3.zero;
        Vector3 prevPoint = Vector3.zero;
        Vector3 offsetSummary = new Vector3(0.0f, offsetVertical, 0.0f);

        int pointCount = points.Count;
        // Capacity leaves room for the wrap point. The shared buffer is cleared rather than
        // allocated, so results from earlier reusing calls are lost here.
        List<Vector3> outputList = reusePoints
            ? pointsReused
            : new List<Vector3>(addWrapPoint ? pointCount + 1 : pointCount);
        outputList.Clear();

        // A near-zero lateral offset skips the neighbor math, so open paths (OnPathReplaced passes
        // 0) never use the wrap-around neighbors that suit only closed borders.
        bool zeroHorizontalOffset = UtilityMath.RoughlyEqual(offsetLateral, 0.0f);
        if (!zeroHorizontalOffset)
        {
            int maxIndex = points.Count - 1;
            for (int i = 0, cnt = points.Count; i < cnt; i++)
            {
                currPoint = points[i];
                // Neighbors wrap around: the last point pairs with the first as its next point,
                // and the first pairs with the last as its previous point.
                nextPoint = (i < maxIndex ? points[i + 1] : points[0]);
                prevPoint = (i > 0 ? points[i - 1] : points[maxIndex]);

                var v1 = UtilityVector3.Flatten(currPoint - prevPoint).normalized;
                var v2 = UtilityVector3.Flatten(nextPoint - currPoint).normalized;
                // Example with prev (0,0,0), curr (10,0,0), next (10,0,10): v1 = (1,0,0) and v2 =
                // (0,0,1), and their normalized average is about (0.707,0,0.707). Crossing with up
                // gives (-0.707,0,0.707), so a lateral offset of 2 moves curr by about
                // (-1.414,0,1.414).
                Vector3 proposedOffset = Vector3.Cross((((v1 + v2) * 0.5f).normalized), Vector3.up);

                outputList.Add(currPoint + proposedOffset * offsetLateral + offsetSummary);
            }
        }
        else
        {
            for (int i = 0, cnt = points.Count; i < cnt; i++)
            {     
                outputList.Add(points[i] + offsetSummary);
            }
        }

        // Appending a copy of the first point makes the drawn line end where it started.
        if (addWrapPoint)
        {
            outputList.Add(outputList[0]);
        }

        return outputList;
    }

    /// <summary>
    /// Returns the cached helper for a province, or creates and fully configures it on the first
    /// request. It returns null with success false if the singleton, link, prefab or province data
    /// is missing, or if the border has fewer than 3 points. Later calls return the cached helper
    /// as it is, so offsets changed afterward don't reshape lines that already exist.
    /// </summary>
    private static WorldUIHelperProvinceLines GetProvinceHelper(DataContainerOverworldProvinceBlueprint province, out bool success)
	{
        success = false;

        if (!IsSafe() || ins.provinceLink == null || ins.provinceLink.prefab == null || 
                        province == null || province.key == null || province.border == null || province.border.Count < 3)
		{
			return null;
		}

        WorldUIOverworldLinkProvince prefabLink = ins.provinceLink;
        WorldUIHelperProvinceLines helper = null;

        if (!prefabLink.instances.ContainsKey(province.key))
		{
            // Parented under the link holder, so Awake and ClearEverything remove it along with
            // the other children.
            helper = GameObject.Instantiate(prefabLink.prefab, prefabLink.holder.transform);
            prefabLink.instances.Add(province.key, helper);
            helper.name = province.key;

            #region Visuals
            List<Vector3> points;

            // All four GetOffsetPoints calls share pointsReused, so each result is handed to
            // SetPoints before the next call overwrites it.
            points = GetOffsetPoints(province.border, prefabLink.offsetsOuter.x, prefabLink.offsetsOuter.y, true, true);
            helper.lineOuter.SetPoints(points);
            helper.lineOuter.FillDataPrimary = prefabLink.fillDataOuterPrimary;
            helper.lineOuter.FillDataSecondary = prefabLink.fillDataOuterSecondary;

            points = GetOffsetPoints(province.border, prefabLink.offsetsInner.x, prefabLink.offsetsInner.y, true, true);
            helper.lineInner.SetPoints(points);
            helper.lineInner.FillDataPrimary = prefabLink.fillDataInnerPrimary;
            helper.lineInner.FillDataSecondary = prefabLink.fillDataInnerSecondary;

            points = GetOffsetPoints(province.border, prefabLink.offsetsWar.x, prefabLink.offsetsWar.y, true, true);
            helper.lineWar.SetPoints(points);
            helper.lineWar.FillDataPrimary = prefabLink.fillDataWarPrimary;
            helper.lineWar.FillDataSecondary = prefabLink.fillDataWarSecondary;

            // Every escalation line gets the same shape; OnProvinceEscalationChanged separates
            // them afterward through their local positions.
            points = GetOffsetPoints(province.border, prefabLink.offsetsEscalation.x, prefabLink.offsetsEscalation.y, true, true);
            foreach (var line in helper.linesEscalation)
            {
                line.SetPoints(points);
                line.FillDataPrimary = prefabLink.fillDataEscalationPrimaryFrom;
                line.FillDataSecondary = prefabLink.fillDataEscalationSecondaryFrom;
            }
            #endregion
        }
        else
        {
            helper = prefabLink.instances[province.key];
        }

        success = true;
        return helper;
    }

    /// <summary>
    /// Recolors a province's outer and inner borders with ProvinceBorder faction colors, creating
    /// the helper if it doesn't exist yet. The two lookups differ only by the extra false argument.
    /// </summary>
    public static void OnProvinceFactionChanged(DataContainerOverworldProvinceBlueprint province, string faction)
	{
        var helper = GetProvinceHelper(province, out bool success);
		if (!success)
			return;

        Color colorOuter = DataHelperUI.GetFactionColor("ProvinceBorder", faction);
        Color colorInner = DataHelperUI.GetFactionColor("ProvinceBorder", faction, false);

        helper.lineOuter.Color = colorOuter;
        helper.lineInner.Color = colorInner;
    }

    public static void OnProvinceEscalationChanged(DataContainerOverworldProvinceBlueprint province, float escalation, int escalationLevel)
    {
        var helper = GetProvinceHelper(province, out bool success);
        if (!success)
            return;

        var prefabLink = ins.provinceLink;
        var escalationSteps = DataShortcuts.escalation.escalationThresholds;

        for (var i = helper.linesEscalation.Count - 1; i >= 0; i--)
        {
            var line = helper.linesEscalation[i];

            // If level is over the current threshold, disable the line
            if (i > escalationLevel)
            {
                line.enabled = false;
                continue;
            }

            // Calculate value within the range of the previous and current thresholds, then lerp between colors & offsets
            var lerp = 1f;

            if (i == escalationLevel)
            {
                var prevIndex = escalationLevel - 1;
                // Level 0 has no previous threshold, so its range starts at 0, and a level past
                // the end of the table ends at 1.
                var prevThreshold = UtilityMath.IsValidIndex(prevIndex, escalationSteps) ? escalationSteps[prevIndex] : 0f;
                var nextIndex = escalationLevel;
                var nextThreshold = UtilityMath.IsValidIndex(nextIndex, escalationSteps) ? escalationSteps[nextIndex] : 1f;
                lerp = Mathf.Clamp01((escalation - prevThreshold) / (nextThreshold - prevThreshold));
            }

            // A lerp of 0.01 or less hides the line, so a level that has just been reached shows
            // nothing until escalation rises past the previous threshold. Position and fill are
            // still updated while it is hidden.
            line.enabled = (lerp > 0.01f);
            line.transform.localPosition = new Vector3(0f,
                i * prefabLink.offsetEscalationPerStep + prefabLink.offsetEscalationPerStep * lerp, 0f);

            line.FillDataPrimary = Vector4.Lerp(prefabLink.fillDataEscalationPrimaryFrom, prefabLink.fillDataEscalationPrimaryTo, lerp);
            line.FillDataSecondary = Vector4.Lerp(prefabLink.fillDataEscalationSecondaryFrom, prefabLink.fillDataEscalationSecondaryTo, lerp);
        }
    }

    /// <summary>
    /// Enables the war line only on the province whose key matches the overworld entity linked to
    /// the current province at war, and disables it everywhere else. It walks all province
    /// blueprints rather than the cached helpers, so any valid province without a helper gets one
    /// created here.
    /// </summary>
    public static void OnProvinceAtWarChanged()
	{
        if (!IsSafe() || ins.provinceLink == null)
            return;

        var prefabLink = ins.provinceLink;
        var data = DataMultiLinker<DataContainerOverworldProvinceBlueprint>.data;
        var contextOverworld = Contexts.sharedInstance.overworld;

        // With no province at war, or an id that resolves to no linked entity, atWar stays false
        // and every war line is disabled.
        var persistentEntityWar = contextOverworld.hasProvinceAtWar ? IDUtility.GetPersistentEntity(contextOverworld.provinceAtWar.persistentID) : null;
        var entityOverworldWar = persistentEntityWar != null ? IDUtility.GetLinkedOverworldEntity(persistentEntityWar) : null;

        bool atWar = entityOverworldWar != null;
        string currentDataKey = atWar ? entityOverworldWar.dataKeyOverworldProvince.s : null;

        foreach (var kvp in data)
		{
            var helper = GetProvinceHelper(kvp.Value, out bool success);
			if (!success)
                continue;

            bool currentProvinceAtWar = atWar && currentDataKey == kvp.Key;
            helper.lineWar.enabled = currentProvinceAtWar;
        }
    }

    /// <summary>
    /// Applies the navigation feature level, doing nothing when the level hasn't changed since the
    /// last call. Level 1 shows the navigation ring and hides every province, level 2 shows only
    /// province_00, and level 3 or higher shows all provinces. Any other level hides the ring and
    /// every province. Only helpers that already exist are filtered, so helpers created later are
    /// left alone until the level changes again.
    /// </summary>
    public static void RefreshFeatureDependentUI()
    {
        if (!IsSafe() || ins.provinceLink == null)
            return;

        var prefabLink = ins.provinceLink;

        OverworldUtility.IsFeatureUnlocked("feature_nav", out int level);
        if (prefabLink.navigationLevelLast == level)
            return;

        prefabLink.navigationLevelLast = level;

        bool allowNavigation = level == 1;
        bool allowDefaultProvince = level >= 2;
        bool allowAllProvinces = level >= 3;

        // Navigation ring visibility and placement = mark/scale based on origin/radius

        prefabLink.navigationRingHolder.gameObject.SetActive(allowNavigation);

        if (allowNavigation)
        {
            var configOrigin = DataShortcuts.overworld.navRestrictionOrigin;
            var configRadius = DataShortcuts.overworld.navRestrictionRadius;
            // The configured origin is a 2D value mapped onto world x and z; the ring keeps its
            // current height.
            prefabLink.navigationRingHolder.transform.position = new Vector3(configOrigin.x, prefabLink.navigationRingHolder.transform.position.y, configOrigin.y);
            // x and z scale become the diameter (radius 40 gives 80), and y scale is kept.
            prefabLink.navigationRingHolder.transform.localScale = new Vector3(configRadius * 2f, prefabLink.navigationRingHolder.transform.localScale.y, configRadius * 2f);
        }

        // Provinces - either show all provinces or only the default one

        foreach (var kvp in prefabLink.instances)
        {
            bool showProvince = allowAllProvinces || (allowDefaultProvince && kvp.Key == "province_00");
            var go = kvp.Value.gameObject;

            // Compares first, so SetActive is only called on objects whose state actually changes.
            if (go.activeSelf != showProvince)
                go.SetActive(showProvince);
        }
    }

    /// <summary>
    /// Builds or rebuilds an entity's path line from its full point list. The player base always
    /// qualifies. Other entities need the enemy path setting plus a position, path and destination
    /// node. They must then either be the selected entity while in vision range and recognized, or
    /// belong to the Phantoms faction. Points are lifted by the link offset with no sideways shift
    /// and no wrap point.
    /// </summary>
    public static void OnPathReplaced(OverworldEntity entityOverworld)
	{
		if (!IsSafe() || ins.pathLink == null || entityOverworld == null)
			return;

		// Determine whether to create a path visual

		int id = entityOverworld.id.id;
		bool playerControlled = entityOverworld == IDUtility.playerBaseOverworld;
        bool visualSafe = playerControlled;

        var entityPersistent = IDUtility.GetLinkedPersistentEntity(entityOverworld);
        bool entityPersistentHostile = entityPersistent != null && entityPersistent.hasFaction && entityPersistent.faction.s == "Phantoms";

        if (!playerControlled)
        {
            if (!DataShortcuts.overworld.pathVisualEnemy)
                return;

            bool hasPath = entityOverworld.hasPosition && entityOverworld.hasPath && entityOverworld.hasDestinationNodeId;
            if (hasPath)
            {
                // Enemy path discovery/replacement only if: player has the interface open and vision range/entity meta allow it

                var contextOverworld = Contexts.sharedInstance.overworld;
                var idSelected = contextOverworld.hasSelectedEntity ? contextOverworld.selectedEntity.id : IDUtility.invalidID;

                bool visible =
                    (
                        (idSelected == id && entityOverworld.isInPlayerVisionRange && entityOverworld.isPlayerRecognized)
                    );

                // Paths of entities in the Phantoms faction are shown without the above constraint

                if (visible || entityPersistentHostile)
                {
                    visualSafe = true;
                }
            }
        }

        if (!visualSafe)
            return;

        var points = entityOverworld.path.points;

        // Fewer than two points can't form a segment, so nothing is created or updated.
        if (entityOverworld.path.points == null || entityOverworld.path.points.Count < 2)
			return;

		// Get or create new visual
		var prefabLink = ins.pathLink;
		var instance = (Polyline)null;

		if (!prefabLink.instances.ContainsKey(id))
		{
            // The prefab only matters when creating a line; an existing instance is still updated
            // without it.
            if (prefabLink.prefab == null)
                return;

            instance = GameObject.Instantiate(prefabLink.prefab, prefabLink.holder.transform);
			prefabLink.instances.Add(id, instance);
			instance.name = IDUtility.ToLog(entityOverworld);
		}
		else
		{
			instance = prefabLink.instances[id];
		}

		var pathOffsetPoints = GetOffsetPoints(points, 0f, prefabLink.offset, false, true);
        instance.SetPoints(pathOffsetPoints);
        instance.FillDataPrimary = prefabLink.fillDataPrimary;
        instance.FillDataSecondary = prefabLink.fillDataSecondary;

        // Passes the hostile flag instead of a faction name, so Phantoms paths and all other paths
        // get different border colors.
        var color = DataHelperUI.GetFactionColor("ProvinceBorder", entityPersistentHostile);
        instance.Color = color;

        if (!instance.gameObject.activeSelf)
            instance.gameObject.SetActive(true);
    }

	/// <summary>
	/// Checks path visibility again for an entity. A non-player entity that is selected, in vision
	/// range, recognized and has path data gets its progress updated, which creates the line if
	/// needed. Any other entity reaching the end has its line hidden, not destroyed. While
	/// pathVisualEnemy is off, non-player lines are left as they are.
	/// </summary>
	public static void OnPathRefresh(OverworldEntity entityOverworld)
	{
		if (!IsSafe() || ins.pathLink == null || entityOverworld == null)
			return;

		bool playerControlled = entityOverworld == IDUtility.playerBaseOverworld;

        if (!playerControlled)
        {
            if (!DataShortcuts.overworld.pathVisualEnemy)
                return;

            int id = entityOverworld.id.id;
            var contextOverworld = Contexts.sharedInstance.overworld;
            var idSelected = contextOverworld.hasSelectedEntity ? contextOverworld.selectedEntity.id : IDUtility.invalidID;
            bool visible = 
                (
                    idSelected == id && entityOverworld.isInPlayerVisionRange && entityOverworld.isPlayerRecognized
                    && entityOverworld.hasPosition && entityOverworld.hasPath && entityOverworld.hasDestinationNodeId
                );

            if (visible)
            {
                OnPathProgress(entityOverworld);
                return;
            }
        }

        OnPathRemoved(entityOverworld.id.id);
    }

	/// <summary>
	/// Sets how much of an entity's path line is filled according to the distance already
	/// travelled. It first creates the line through OnPathReplaced when none exists. Travelled
	/// distance is the full lengths of the segments already passed, plus the straight distance from
	/// the current segment's start point to the entity, divided by the total path length.
	/// </summary>
	public static void OnPathProgress(OverworldEntity entityOverworld)
	{
		if (!IsSafe() || ins.pathLink == null)
			return;

        if (entityOverworld == null || !entityOverworld.hasPath || !entityOverworld.hasDestinationNodeId || !entityOverworld.hasPosition)
			return;

        var persistentEntity = IDUtility.GetLinkedPersistentEntity(entityOverworld);
        if (persistentEntity == null)
			return;

        var path = entityOverworld.path;
        var points = path.points;
        var id = entityOverworld.id.id;

		// Update visual progress if it does exist / lazy create if it doesn't

		var prefabLink = ins.pathLink;
		var instance = (Polyline)null;

		if (!prefabLink.instances.ContainsKey(id))
		{
			OnPathReplaced(entityOverworld);

            // Still missing means the entity failed OnPathReplaced's checks or had too few points,
            // so there is nothing to fill.
            if (!prefabLink.instances.ContainsKey(id))
				return;
		}

		// Determine current point & total progress
		// - destination node id points to the node the entity should be moving towards, but for this math
		//   we also need the node the entity is currently traveling away from

		int index = entityOverworld.destinationNodeId.i - 1;
		float length = 0.0f;

		// Example: segment lengths [4, 6, 10] with total 20 and destination node 2 give index 1,
		// so length = 4 + the distance from points[1]. At 3 units along, lengthDelta = 7 / 20 =
		// 0.35. If index matches no segment, for example with destination node 0, every segment
		// length is summed.
		for (int i = 0, cnt = points.Count - 1; i < cnt; i++)
		{
			float l = path.lengthsPerSegment[i];
			if (i == index)
			{
                Vector3 from = points[i];
                Vector3 to = entityOverworld.position.v;
                length += Vector3.Distance(from, to);
				break;
			}
			else
			{
				length += l;
			}
		}

		float lengthDelta = length / path.lengthTotal;

		// Update fill amounts

		instance = prefabLink.instances[id];
        // Entities without a faction take the Invaders branch.
        string faction = persistentEntity.hasFaction ? persistentEntity.faction.s : "Invaders";

        // Non-Invader lines push fill x forward by the progress (0.35 adds 0.35 to x). Invader
        // lines instead pull fill y back by the share still remaining (0.35 subtracts 0.65 from
        // y). The secondary fill is left as OnPathReplaced set it.
        if (faction != "Invaders")
        {
            instance.FillDataPrimary = new Vector4(lengthDelta + prefabLink.fillDataPrimary.x, 					// x
                                                   prefabLink.fillDataPrimary.y,									// y
												   prefabLink.fillDataPrimary.z, prefabLink.fillDataPrimary.w);		// z & w
        }
        else
        {
            instance.FillDataPrimary = new Vector4(prefabLink.fillDataPrimary.x,								// x
                                                   prefabLink.fillDataPrimary.y - (1f - lengthDelta),				// y
												   prefabLink.fillDataPrimary.z, prefabLink.fillDataPrimary.w);		// z & w
        }

        // Shows the line again if an earlier non-permanent OnPathRemoved hid it.
        if (!instance.gameObject.activeSelf)
            instance.gameObject.SetActive(true);
    }

    /// <summary>
    /// By default hides an entity's path line and keeps it cached for reuse. With permanently set,
    /// it destroys the object and removes the dictionary entry, so a later call creates the line
    /// again. Unknown ids and invalidID are ignored.
    /// </summary>
    public static void OnPathRemoved(int overworldID, bool permanently = false)
	{
		if (!IsSafe() || ins.pathLink == null || overworldID == IDUtility.invalidID)
			return;

		var prefabLink = ins.pathLink;

        if (!prefabLink.instances.ContainsKey(overworldID))
		{
			return;
		}

		var instance = prefabLink.instances[overworldID];

        if (permanently)
        {
            GameObject.Destroy(instance.gameObject);
            prefabLink.instances.Remove(overworldID);
        }
        else
        {
            if (instance.gameObject.activeSelf)
                instance.gameObject.SetActive(false);
        }
	}

    /// <summary>
    /// Shows, places or hides the reinforcement arrow from origin to target. It is shown only if
    /// the entity isn't Phantoms, its detection meter points at the player base, it is in vision
    /// range and has detection status 1 or 2, it is interactable and not deployed, the gap exceeds
    /// 3 units, and the trimmed range is positive. Whenever the arrow's visibility flips, the
    /// selection info view is asked to refresh. Without blueprint data or processed reinforcements
    /// it returns before hiding anything.
    /// </summary>
    public static void OnReinforcementChange(OverworldEntity entity, Vector3 origin, Vector3 target)
    {
        if (!IsSafe() || ins.reinforcementLink == null || entity == null || !entity.hasDataLinkOverworldEntityBlueprint)
            return;

        var id = entity.id.id;
        var blueprint = entity.dataLinkOverworldEntityBlueprint;

        if (blueprint.data.reinforcementsProcessed == null)
            return;

        var entityPersistent = IDUtility.GetLinkedPersistentEntity(entity);
        bool entityPersistentHostile = entityPersistent != null && entityPersistent.hasFaction && entityPersistent.faction.s == "Phantoms";

        int idPlayer = IDUtility.playerBaseOverworld.id.id;
        bool reinforcesPlayer = (entity.hasPlayerDetectionMeter ? entity.playerDetectionMeter.idOverworld : IDUtility.invalidID) == idPlayer;
        bool inVisionRange = entity.isInPlayerVisionRange;
        int meterState = entity.hasPlayerDetectionStatus ? (int)entity.playerDetectionStatus.state : 0;
        bool meterComplete = meterState == 2;
        bool meterRisk = meterState == 1;
        bool meterVisible = meterComplete || meterRisk;
        bool isInteractable = !entity.isDeployed && entity.isInteractable;

        var prefabLink = ins.reinforcementLink;

        Vector3 diff = target - origin;
        float distance = diff.magnitude;
        Vector3 dir = diff.normalized;

        // Align source and target positions to fit within the overall displayed range (offsets based on how close source and target are)

        float proximity = Mathf.Clamp01(distance / 12f);
        float range = distance - (prefabLink.offsetHorizontalSource + prefabLink.offsetHorizontalTarget) * proximity;

        bool show = !entityPersistentHostile && reinforcesPlayer && range > 0f && distance > 3f && inVisionRange && meterVisible && isInteractable;

        WorldUIHelperReinforcement helper = null;
        bool exists = prefabLink.instances.ContainsKey(id);

        if (!show)
        {
            if (!exists)
                return;

            helper = prefabLink.instances[id];

            if (helper.gameObject.activeSelf)
			{
                helper.gameObject.SetActive(false);
                CIViewOverworldSelectionInfo.ins.OnEntityRefreshIfHostileGarrison();
            }

            return;
        }

        if (!exists)
        {
            if (prefabLink.prefab == null)
                return;

            helper = GameObject.Instantiate(prefabLink.prefab, prefabLink.holder.transform);
            prefabLink.instances.Add(id, helper);
            helper.name = id.ToString();
        }
        else
        {
            helper = prefabLink.instances[id];
        }

        // Both ends rise by the same amount, so dir, computed before the lift, still points from
        // source to target.
        Vector3 offsetVertical = Vector3.up * prefabLink.offsetVertical;
        origin = origin + offsetVertical;
        target = target + offsetVertical;

        if (!helper.gameObject.activeSelf)
		{
            helper.gameObject.SetActive(true);
            CIViewOverworldSelectionInfo.ins.OnEntityRefreshIfHostileGarrison();
        }

        // Transform parent holds both segments
        helper.transform.localPosition = origin;
        // Local z now points toward the target, so the z offsets and z scale below run along the
        // arrow; distance > 3 ensures dir isn't zero.
        helper.transform.forward = dir;

        // Polyline offsets source
        helper.polyline.transform.localPosition = new Vector3(0f, 0f, prefabLink.offsetHorizontalSource);
        // The line starts at the source offset and is stretched along z by range, so it ends
        // exactly where the cone is placed below.
        helper.polyline.transform.localScale = new Vector3(1f, 1f, range);

        // Cone offsets source + distance of the main polyline section
        helper.cone.transform.localPosition = new Vector3(0f, 0f, prefabLink.offsetHorizontalSource + range);
    }

    /// <summary>
    /// Hides or, with permanently set, destroys and forgets an entity's reinforcement arrow. Unlike
    /// the hide in OnReinforcementChange, it does not notify the selection info view.
    /// </summary>
    public static void OnReinforcementRemoved(int overworldID, bool permanently = false)
    {
        if (!IsSafe() || ins.reinforcementLink == null || overworldID == IDUtility.invalidID)
            return;

        var prefabLink = ins.reinforcementLink;

        if (!prefabLink.instances.ContainsKey(overworldID))
        {
            return;
        }

        var instance = prefabLink.instances[overworldID];

        if (permanently)
        {
            GameObject.Destroy(instance.gameObject);
            prefabLink.instances.Remove(overworldID);
        }
        else
        {
            if (instance.gameObject.activeSelf)
                instance.gameObject.SetActive(false);
        }
    }

    /// <summary>
    /// Shows the targeting line and places it between from and to, with both ends lifted by the
    /// link offset. The source holder moves to from and turns toward to, the target holder moves to
    /// to, and the line's z scale is set to the distance between them.
    /// </summary>
    public static void OnTargetingUpdate(Vector3 from, Vector3 to, float rangeMin, float rangeMax)
    {
        if (!IsSafe() || ins.targetingLink == null)
            return;

        var helper = ins.targetingLink;

        if (!helper.holder.activeSelf)
			helper.holder.SetActive(true);

        var offsetVertical = Vector3.up * helper.offset;
        from += offsetVertical;
        to += offsetVertical;

        float distance = Vector3.Distance(from, to);

        helper.holderSource.position = from;
        helper.holderSource.LookAt(to);

        helper.holderTarget.position = to;

        helper.line.transform.localScale = new Vector3(1f, 1f, distance);
    }

    /// <summary>
    /// Hides the targeting holder; the next OnTargetingUpdate shows it again.
    /// </summary>
    public static void OnTargetingEnd()
    {
        if (!IsSafe() || ins.targetingLink == null)
            return;

        var helper = ins.targetingLink;

        if (helper.holder.activeSelf)
            helper.holder.SetActive(false);
    }

    public void OnDestroy()
	{

	}
}
