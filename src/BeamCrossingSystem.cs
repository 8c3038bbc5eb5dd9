/*
 * Each time simulation time changes, finds pairs of energy beams that pass within a configured
 * distance of each other and damages the area where they cross. It copies every beam projection
 * into two parallel buffers, keeps pairs that are not parent and child and whose expanded bounding
 * boxes overlap, then computes closest points for those pairs. For each pair close enough, it
 * draws a sphere at the midpoint and sends one splash damage event to each unit overlapping that
 * sphere. It then applies area damage there as well.
 */
using System.Collections.Generic;
using System;
using Entitas;
using PhantomBrigade;
using PhantomBrigade.Combat.Components;
using UnityEngine;
using Debug = UnityEngine.Debug;
using PhantomBrigade.Data;
using PhantomBrigade.Linking;
using PhantomBrigade.Combat.Systems;

public class BeamCrossingSystem : ReactiveSystem<CombatEntity>
{
    private CombatContext combat;
    /// <summary>
    /// Entitas keeps this group current, so it holds every combat entity that has an energy beam
    /// projection at the moment Execute runs.
    /// </summary>
    private IGroup<CombatEntity> beamGroup;

    /// <summary>
    /// Parallel to beamInfoBuffer: index i in both lists describes the same beam, because both are
    /// filled in the same loop.
    /// </summary>
    private readonly List<BeamInfoHeader> beamInfoBufferH = new List<BeamInfoHeader>();
    private readonly List<BeamInfo> beamInfoBuffer = new List<BeamInfo>();
    /// <summary>
    /// Index pairs (i, j) into the two buffers, always with j &lt; i.
    /// </summary>
    private readonly List<(int, int)> potentialCollisions = new List<(int, int)>();
    /// <summary>
    /// OverlapSphereNonAlloc fills at most this many entries, so colliders beyond 1000 in one
    /// sphere are not seen.
    /// </summary>
    private readonly Collider[] castHits = new Collider[1000];
    /// <summary>
    /// Cleared for each sphere, so it only prevents repeat damage within one crossing.
    /// </summary>
    private readonly HashSet<int> damagedEntIds = new HashSet<int>();

    private struct AABB
    {
        public Vector3 min;
        public Vector3 max;
    }

    public BeamCrossingSystem(Contexts contexts) : base(contexts.combat)
    {
        combat = Contexts.sharedInstance.combat;
        beamGroup = contexts.combat.GetGroup(CombatMatcher.AllOf(CombatMatcher.EnergyBeamProjection));
    }

    /// <summary>
    /// The collector fires on SimulationTime changes, and Execute works on all beams whichever
    /// entities were collected.
    /// </summary>
    protected override ICollector<CombatEntity> GetTrigger(IContext<CombatEntity> context)
    {
        return context.CreateCollector(CombatMatcher.SimulationTime);
    }

    protected override bool Filter(CombatEntity entity)
    {
        return entity.hasSimulationTime;
    }

    /// <summary>
    /// Separating-axis test: any axis where one box ends before the other begins rejects the pair.
    /// Equal edges count as overlap because the comparisons are strict.
    /// </summary>
    bool TestAABBOverlap(in AABB a, in AABB b)
    {
        if (a.min.z > b.max.z) return false;
        if (b.min.z > a.max.z) return false;
        if (a.min.y > b.max.y) return false;
        if (b.min.y > a.max.y) return false;
        if (a.min.x > b.max.x) return false;
        if (b.min.x > a.max.x) return false;
        return true;
    }

    protected override void Execute(List<CombatEntity> entities)
    {
        // Sorts the two points into min and max corners, then grows the box by offset on every
        // side. For example, (0,0,0) and (10,2,0) with offset 2 give min (-2,-2,-2) and max
        // (12,4,2).
        AABB MakeAABB(Vector3 pt1, Vector3 pt2, float offset)
        {
            AABB aabb = new AABB();
            aabb.min = new Vector3(Mathf.Min(pt1.x, pt2.x), Mathf.Min(pt1.y, pt2.y), Mathf.Min(pt1.z, pt2.z));
            aabb.max = new Vector3(Mathf.Max(pt1.x, pt2.x), Mathf.Max(pt1.y, pt2.y), Mathf.Max(pt1.z, pt2.z));
            aabb.min.x -= offset;
            aabb.min.y -= offset;
            aabb.min.z -= offset;
            aabb.max.x += offset;
            aabb.max.y += offset;
            aabb.max.z += offset;
            return aabb;
        }

        // A zero or negative distance turns the whole check off, before any buffer is touched.
        float minDistance = DataShortcuts.sim.beamSingularityGenerationDistance;
        if (minDistance <= 0f)
            return;

        float time = combat.simulationTime.f;
        float dt = combat.simulationDeltaTime.f;

        beamInfoBuffer.Clear();
        beamInfoBufferH.Clear();
        potentialCollisions.Clear();

        // create buffers
        foreach (CombatEntity entity in beamGroup)
        {
            var projection = entity.energyBeamProjection;
            var beamInfo = new BeamInfo
            {
                from = projection.startPt,
                to = projection.endPt,
                minExtent = 1f,
            };

            var beamInfoH = new BeamInfoHeader
            {
                entityId = entity.id.id,
                childId = entity.hasBeamChild ? entity.beamChild.entId : IDUtility.invalidID,
                aabb = MakeAABB( beamInfo.from,  beamInfo.to,  minDistance / 2)
            };
            beamInfoBuffer.Add(beamInfo);
            beamInfoBufferH.Add(beamInfoH);
        }

        // calculate potential collisions
        for (int i = 0; i < beamInfoBuffer.Count; i++)
        {
            for (int j = 0; j < beamInfoBuffer.Count; j++)
            {
                // Keeps only j < i, so each unordered pair is tested once and no beam is paired
                // with itself. Three beams give (1,0), (2,0) and (2,1).
                if (j >= i)
                    continue;

                // Drops the pair when either beam is the other's recorded child.
                bool matching = (beamInfoBufferH[i].childId != beamInfoBufferH[j].entityId) &&
                                (beamInfoBufferH[i].entityId != beamInfoBufferH[j].childId);
                if (!matching)
                    continue;

                bool aabbCheck = TestAABBOverlap(beamInfoBufferH[i].aabb, beamInfoBufferH[j].aabb);
                if (!aabbCheck)
                    continue;

                potentialCollisions.Add((i, j));
            }
        }

        // check potential collisions
        foreach ((int, int) potentialCollision in potentialCollisions)
        {
            // Get beam refs
            var beam1 = beamInfoBuffer[potentialCollision.Item1];
            var beam2 = beamInfoBuffer[potentialCollision.Item2];

            // Find closest points
            (float, float) closestPoints = BeamCrossingUtils.TestCollision(beam1, beam2);
            Vector3 pt1 = beam1.from + (beam1.to - beam1.from) * closestPoints.Item1;
            Vector3 pt2 = beam2.from + (beam2.to - beam2.from) * closestPoints.Item2;

            // Check radial distance
            if ((pt2 - pt1).sqrMagnitude > minDistance * minDistance)
            {
                continue;
            }

            // Process beam energy sphere
            Vector3 pt = (pt1 + pt2) / 2;
            float radius = DataShortcuts.sim.beamSingularityRadius;
            ShapesDrawer.DrawSphere(pt, radius, new Color(1f, 0.3f, 0f, 0.3f), 0f);
            // Looks up both beam entities again by id, and the first beam of the pair supplies the
            // damage owner.
            ProcessBeamEnergySphere(
                IDUtility.GetCombatEntity(beamInfoBufferH[potentialCollision.Item1].entityId),
                IDUtility.GetCombatEntity(beamInfoBufferH[potentialCollision.Item2].entityId),
                dt, pt, radius);
        }
    }

    void ProcessBeamEnergySphere(CombatEntity beamEnt1, CombatEntity beamEnt2, float dt, Vector3 pos, float radius)
    {
        // The owner comes from the first beam only and is invalidID when it has none.
        int ownerId = beamEnt1.hasOwnerEntity ? beamEnt1.ownerEntity.ownerId : IDUtility.invalidID;

        //level
        int level = 0;
        int levelCount = 0;
        if (beamEnt1.hasLevel)
        {
            level += beamEnt1.level.i;
            levelCount++;
        }
        if (beamEnt2.hasLevel)
        {
            level += beamEnt2.level.i;
            levelCount++;
        }
        // Integer average over only the beams that have a level: levels 3 and 4 give 7 / 2 = 3,
        // and no levels leave 0.
        if (levelCount > 0)
            level /= levelCount;

        // damage
        float damage = 0f;
        int damageCount = 0;
        if (beamEnt1.hasInflictedDamage)
        {
            damage += beamEnt1.inflictedDamage.f;
            damageCount++;
        }
        if (beamEnt2.hasInflictedDamage)
        {
            damage += beamEnt2.inflictedDamage.f;
            damageCount++;
        }
        // Float average over only the beams that carry damage, then scaled. For example, 10 and 20
        // give 15 times the multiplier, and none gives 0.
        if (damageCount > 0)
            damage /= damageCount;
        damage *= DataShortcuts.sim.beamSingularityDamageMultiplier;

        //damage
        damagedEntIds.Clear();
        {
            int overlapCount = Physics.OverlapSphereNonAlloc(pos, radius, castHits, LayerMasks.beamMask);
            for (int i = 0; i < overlapCount; i++)
            {
                var hit = castHits[i];

                // The link may sit on the hit collider's own object, a child or a parent.
                ICombatEntityLink entLink = Utilities.GetComponentInChildOrParent<ICombatEntityLink>(hit.transform);
                CombatEntity ent = null;
                if (entLink != null)
                {
                    ent = entLink.GetLinkedCombatEntity();
                    if (ent != null && ent.isUnitTag && !damagedEntIds.Contains(ent.id.id))
                    {
                        damagedEntIds.Add(ent.id.id);
                        // Direction from the sphere centre toward the unit, which is passed
                        // negated as the event's facing.
                        Vector3 impact = (ent.position.v - pos).normalized.Flatten();
                        Vector3 spawnPos = ent.GetCenterPoint();
                        DamageEntity(ownerId, ent, damage, level, spawnPos, -impact);
                    }
                }
            }
        }

        //area damage
        int hitCount;
        // Area damage uses the same centre and radius as the unit damage.
        CombatSceneHelper.ins.areaManager.ApplyDamageToRadius(pos, DataShortcuts.sim.beamSingularityAreaDamage, radius, 2f, out hitCount);
    }

    /// <summary>
    /// Creates a splash-group damage event aimed at the damaged entity. It carries the source,
    /// level, amount, facing and position, is flagged as splash and optimal, and is returned to the
    /// caller.
    /// </summary>
    CombatEntity DamageEntity(int damageSourceId, CombatEntity damagedEntity, float damage, int level, Vector3 pos, Vector3 impactVector)
    {
        CombatEntity dmgEvent = CombatUtilities.CreateDamageEvent(DamageEventGroup.Splash, damagedEntity.id.id);
        dmgEvent.AddEventSourceEntity(damageSourceId);
        dmgEvent.AddLevel(level);
        dmgEvent.AddInflictedDamage(damage);
        dmgEvent.AddFacing(impactVector);
        dmgEvent.AddPosition(pos);
        dmgEvent.isDamageSplash = true;
        dmgEvent.isDamageOptimal = true;

        return dmgEvent;
    }

    // Beam solver
    public struct BeamInfo
    {
        public Vector3 from;
        public Vector3 to;
        public float minExtent;
    }

    /// <summary>
    /// Ids and bounds stay beside BeamInfo rather than in it, so the solver receives only geometry.
    /// </summary>
    private struct BeamInfoHeader
    {
        public int childId;
        public int entityId;
        public AABB aabb;
    }
}
