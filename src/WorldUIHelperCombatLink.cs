/*
 * Holds serializable settings and references for combat world-UI elements: melee trajectories,
 * attack and weapon ranges, dash paths, state locations and volumes, strikes, splashes and map
 * boundaries. Each class extends WorldUILink and so also carries a holder object. Most of them
 * hold prefabs together with dictionaries or lists of spawned instances, keyed by int or string.
 * The melee link also has UpdateColors, which pushes its configured colors onto its polylines and
 * quads and fades the outer edges of the quad strip.
 */
using System;
using System.Collections.Generic;
using UnityEngine;
using Shapes;
using Knife.DeferredDecals;

[Serializable]
public class WorldUICombatLinkMelee : WorldUILink
{
    /// <summary>
    /// Trajectory and highlight each use three polyline segments that share one HDR color.
    /// </summary>
    [ColorUsageAttribute(true, true)] public Color polylineTrajectoryColor;
    public Polyline polylineTrajectoryStart;
    public Polyline polylineTrajectoryMid;
    public Polyline polylineTrajectoryEnd;

    [ColorUsageAttribute(true, true)] public Color polylineHighlightColor;
    public Polyline polylineHighlightStart;
    public Polyline polylineHighlightMid;
    public Polyline polylineHighlightEnd;

    [ColorUsageAttribute(true, true)] public Color quadColor;
    public Quad quadPrefab;
    public Transform quadHolder;

    /// <summary>
    /// UpdateColors treats the first and last entries as the two ends of a strip.
    /// </summary>
    public List<Quad> quadInstances = new List<Quad>();

    public float pathOffset = 1f;
    public float softnessTrajectory = 0.1f;
    public float softnessHighlight = 0.1f;
    public float fillBiasHighlight = 0.01f;

    public bool hide;

    /// <summary>
    /// NonSerialized keeps the list out of saved data. It starts with four zero vectors, so indices
    /// 0 to 3 are valid without Add.
    /// </summary>
    [NonSerialized]
    public List<Vector3> pointsList = new List<Vector3>(new Vector3[4]);

    /// <summary>
    /// Requires all six polylines and quadPrefab to be assigned; a null among them throws before
    /// anything after it is colored.
    /// </summary>
    void UpdateColors()
    {
        polylineTrajectoryStart.Color = polylineTrajectoryColor;
        polylineTrajectoryMid.Color = polylineTrajectoryColor;
        polylineTrajectoryEnd.Color = polylineTrajectoryColor;

        polylineHighlightStart.Color = polylineHighlightColor;
        polylineHighlightMid.Color = polylineHighlightColor;
        polylineHighlightEnd.Color = polylineHighlightColor;

        // The prefab gets the same color as the live instances.
        quadPrefab.Color = quadColor;

        // An empty list skips both the loop and the edge fade.
        if (quadInstances.Count > 0)
        {
            // The whole-quad color is set first, and the per-corner alpha changes below are
            // applied after it.
            foreach (Quad instance in quadInstances)
            {
                instance.Color = quadColor;
            }

            // The first quad's A and D corners get alpha 0, and the last quad's B and C corners do
            // too. With a single quad, first and last are the same object, so all four corners end
            // up transparent.
            Quad quadFirst = quadInstances[0];
            quadFirst.ColorA = UtilityColor.WithAlpha(quadFirst.ColorA, 0);
            quadFirst.ColorD = UtilityColor.WithAlpha(quadFirst.ColorD, 0);

            int last = quadInstances.Count - 1;
            Quad quadLast = quadInstances[last];
            quadLast.ColorB = UtilityColor.WithAlpha(quadLast.ColorB, 0);
            quadLast.ColorC = UtilityColor.WithAlpha(quadLast.ColorC, 0);
        }
    }
}

[Serializable]
public class WorldUICombatLinkAttackRange : WorldUILink
{
    /// <summary>
    /// Circle and arc decals sit under separate holder objects, so each group can be toggled as a
    /// unit.
    /// </summary>
    public GameObject holderRangeCircle;
    public Decal decalRangeCircleMin;
    public Decal decalRangeCircleMax;

    public GameObject holderRangeArc;

    public Decal decalRangeArcIn;
    public Decal decalRangeArcMid;
    public Decal decalRangeArcOut;

    /// <summary>
    /// Each material pairs by name with one of the three arc decals.
    /// </summary>
    public Material materialRangeArcIn;
    public Material materialRangeArcMid;
    public Material materialRangeArcOut;
}

[Serializable]
public class WorldUICombatLinkRange : WorldUILink
{ 
    public WorldUICombatRangeHelper prefab;
    /// <summary>
    /// Spawned range helpers are kept by int key, and each instance comes from the single prefab.
    /// </summary>
    public Dictionary<int, WorldUICombatRangeHelper> instances = new Dictionary<int, WorldUICombatRangeHelper>();

    public float decalHeight = 36;

    /// <summary>
    /// multiplierMax defaults to 0 unless it is set in the inspector, while multiplierMin defaults
    /// to 0.25.
    /// </summary>
    public float multiplierMax;
    public float multiplierMin = 0.25f;
    public bool angleDebugMode;
    /// <summary>
    /// angleDebug defaults to 30 and sits next to the angleDebugMode flag.
    /// </summary>
    public float angleDebug = 30;

    public Color colorArcNeutral;
    public Color colorArcEnemy;
    public Color colorArcFriendly;

    public Color colorArcInMiss;
    public Color colorArcInHit;

    public Color colorArcMidMiss;
    public Color colorArcMidHit;
    
    public Color colorArcOutMiss;
    public Color colorArcOutHit;

    public Color colorArcFalloff;

    /// <summary>
    /// Two alpha levels, 0.25 and 0.1, separate primary from secondary elements.
    /// </summary>
    public float alphaPrimary = 0.25f;
    public float alphaSecondary = 0.1f;

    /// <summary>
    /// Trajectory colors come in neutral, enemy and friendly variants, each with a separate
    /// occluded HDR version.
    /// </summary>
    [ColorUsageAttribute(true, true)] public Color colorTrajectoryNeutral;
    [ColorUsageAttribute(true, true)] public Color colorTrajectoryEnemy;
    [ColorUsageAttribute(true, true)] public Color colorTrajectoryFriendly;

    [ColorUsageAttribute(true, true)] public Color colorTrajectoryOccludedNeutral;
    [ColorUsageAttribute(true, true)] public Color colorTrajectoryOccludedEnemy;
    [ColorUsageAttribute(true, true)] public Color colorTrajectoryOccludedFriendly;

    /// <summary>
    /// Both resolution settings are integers, defaulting to 1 and 4.
    /// </summary>
    public int resolutionPerDegree = 1;
    public int resolutionStep = 4;

    public float shadowOffset = 0.05f;
    public float shadowMultiplier = 15f;
    public float shadowIntensity = 0.7f;

    [ColorUsageAttribute(true, true)] public Color colorNeutral;
    [ColorUsageAttribute(true, true)] public Color colorPositive;
    [ColorUsageAttribute(true, true)] public Color colorNegative;

    public float dashStep = 3f;
}

[Serializable]
public class WorldUICombatLinkDash : WorldUILink
{
    public Polyline pathMainLine;
    public Polyline pathBlockedLine;

    public Transform rangeTransform;
    public Disc rangeMinDisc;
    public Disc rangeMaxDisc;

    public Transform collisionPathTransform;
    public Disc collisionPathDisc;
    public Transform collisionHitTransform;
    public Disc collisionHitDisc;
    public Transform collisionMarkerTransform;

    public float pathOffset = 1f;
    public float softness = 0.1f;
    public float alphaPrimary = 0.25f;
    public float alphaSecondary = 0.1f;

    /// <summary>
    /// ColorUsage(false, true) allows HDR intensity but hides alpha in the inspector.
    /// </summary>
    [ColorUsageAttribute(false, true)] public Color colorValid;
    [ColorUsageAttribute(false, true)] public Color colorWarning;
    [ColorUsageAttribute(false, true)] public Color colorError;

    public bool hide;

    /// <summary>
    /// Pre-filled with three zero vectors, so indices 0 to 2 exist from the start. It is not
    /// serialized.
    /// </summary>
    [NonSerialized]
    public List<Vector3> pointsList = new List<Vector3>(new Vector3[3]);
}

[Serializable]
public class WorldUICombatLinkStateLocation : WorldUILink
{
    public WorldUIHelperStateLocationDisc prefabStateDisc;
    public WorldUIHelperStateLocationLine prefabStateLine;
    public WorldUIHelperStateLocationDisc prefabRetreatDisc;
    public WorldUIHelperStateLocationLine prefabRetreatLine;
    /// <summary>
    /// Four dictionaries, one for each prefab kind, all keyed by string. Each starts empty.
    /// </summary>
    public Dictionary<string, WorldUIHelperStateLocationDisc> instancesStateDisc = new Dictionary<string, WorldUIHelperStateLocationDisc>();
    public Dictionary<string, WorldUIHelperStateLocationLine> instancesStateLine = new Dictionary<string, WorldUIHelperStateLocationLine>();
    public Dictionary<string, WorldUIHelperStateLocationDisc> instancesRetreatDisc = new Dictionary<string, WorldUIHelperStateLocationDisc>();
    public Dictionary<string, WorldUIHelperStateLocationLine> instancesRetreatLine = new Dictionary<string, WorldUIHelperStateLocationLine>();

    public float offset = 1f;
    public float pingDuration = 1;
    /// <summary>
    /// dashSpacingTrue defaults to 0, while the progress and false states default to 0.25 and 0.5.
    /// </summary>
    public float dashSpacingTrue;
    public float dashSpacingProgress = 0.25f;
    public float dashSpacingFalse = 0.5f;

    [ColorUsageAttribute(false, true)] public Color colorTrue;
    [ColorUsageAttribute(false, true)] public Color colorProgress;
    [ColorUsageAttribute(false, true)] public Color colorFalse;

    [ColorUsageAttribute(false, true)] public Color colorRetreat;
    [ColorUsageAttribute(false, true)] public Color colorRetreatPositive;
    [ColorUsageAttribute(false, true)] public Color colorRetreatNegative;
    [ColorUsageAttribute(false, true)] public Color colorRetreatDisabled;
}

/// <summary>
/// Records one spawned state volume: its string keys, an integer-grid origin and size, and its
/// scene objects.
/// </summary>
[Serializable]
public class WorldUICombatStateVolumeInstance
{
    public string stateKey;
    public string volumeKey;
    public Vector3Int origin;
    public Vector3Int size;
    public GameObject gameObject;
    public WorldUIHelperStateVolumeOutline outline;
    /// <summary>
    /// Has no initializer, so it stays null until it is assigned.
    /// </summary>
    public Dictionary<int, MeshRenderer> renderers;
}

[Serializable]
public class WorldUICombatLinkStateVolume : WorldUILink
{
    public MeshRenderer prefabPointCube;
    public WorldUIHelperStateVolumeOutline prefabOutline;
    /// <summary>
    /// Spawned volumes are kept by string key, and each instance bundles the objects created for
    /// that volume.
    /// </summary>
    public Dictionary<string, WorldUICombatStateVolumeInstance> instances = new Dictionary<string, WorldUICombatStateVolumeInstance>();

    public float outlineOffsetPrimary = 1f;
    public float outlineOffsetSecondary = 0.5f;

    [ColorUsageAttribute(true, true)] public Color colorOutlineTop;
    [ColorUsageAttribute(true, true)] public Color colorOutlineBottom;
    [ColorUsageAttribute(true, true)] public Color colorOutlineTopVertical;
    [ColorUsageAttribute(true, true)] public Color colorOutlineBottomVertical;

    /// <summary>
    /// Integrity gradients are split into surface and deep variants, matching the paired faction
    /// colors below.
    /// </summary>
    public Gradient gradientIntegritySurface;
    public Gradient gradientIntegrityDeep;

    public Color colorNeutralSurface;
    public Color colorNeutralDeep;
    public Color colorFriendlySurface;
    public Color colorFriendlyDeep;
    public Color colorHostileSurface;
    public Color colorHostileDeep;

    /// <summary>
    /// NonSerialized and not created here, so it stays null until it is assigned.
    /// </summary>
    [NonSerialized]
    public MaterialPropertyBlock mpb;
}

[Serializable]
public class WorldUICombatLinkStrike : WorldUILink
{
    public WorldUIHelperCombatStrike prefab;
    /// <summary>
    /// Spawned strike helpers are kept in one list and the available ones in a second list.
    /// </summary>
    public List<WorldUIHelperCombatStrike> instances = new List<WorldUIHelperCombatStrike>();
    public List<WorldUIHelperCombatStrike> instancesAvailable = new List<WorldUIHelperCombatStrike>();

    /// <summary>
    /// The pair defaults to x 6 and y 0.5, so the first value is larger than the second.
    /// </summary>
    public Vector2 discRadiusRange = new Vector2(6f, 0.5f);

    /// <summary>
    /// Defaults to the world up vector, with a separate distance of 12.
    /// </summary>
    public Vector3 directionalOffsetBase = new Vector3(0, 1, 0);
    public float directionOffsetDistance = 12;
    public float explosionDuration = 0.5f;
}

[Serializable]
public class WorldUICombatLinkSplash : WorldUILink
{
    public WorldUIHelperCombatSplash prefab;
    /// <summary>
    /// Splash helpers use the same two-list layout as strikes.
    /// </summary>
    public List<WorldUIHelperCombatSplash> instances = new List<WorldUIHelperCombatSplash>();
    public List<WorldUIHelperCombatSplash> instancesAvailable = new List<WorldUIHelperCombatSplash>();
}

/// <summary>
/// Adds no fields, so it carries only the inherited holder.
/// </summary>
[Serializable]
public class WorldUICombatLinkTargetingDirectional : WorldUILink
{

}

[Serializable]
public class WorldUICombatLinkMapBoundaries : WorldUILink
{
    /// <summary>
    /// Has no initializer, so it is null until it is assigned.
    /// </summary>
    public List<Transform> decalTransform;
}
