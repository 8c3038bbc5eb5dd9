/*
 * Checks two combat rules: how damage events pick their target and hit side, and how an exploding
 * projectile damages the level. Units are set up through CombatUnit on the shared contexts, and
 * the splash test reuses AreaTests.Load for a one-row level.
 */
using System.Collections.Generic;
using PhantomBrigade;
using PhantomBrigade.Combat.Components;
using PhantomBrigade.Combat.Systems;
using PhantomBrigade.Data;
using UnityEngine;
using Xunit;

namespace Tests.Combat
{
    [Collection("Combat")]
    public class CombatRulesTests
    {
        [Fact]
        public void DamageEventsAimAtUnitsCompositePartsPassHitsOnAndTheSideHitFollowsFacing()
        {
            using var receiver = new CombatUnit("tank", new Dictionary<string, float>(), ("core", 100f, 0f, 1));
            var combat = CombatUnit.Contexts.combat;
            var sender = combat.CreateEntity();
            sender.isUnitTag = true;
            sender.AddUnitCompositeDamageSender(receiver.combat.id.id);
            var prop = combat.CreateEntity();

            // An id with no entity and a plain entity with no unit tag both yield an event without
            // a target.
            Assert.False(CombatUtilities.CreateDamageEvent(DamageEventGroup.Splash, -5).hasEventTargetEntity);
            Assert.False(CombatUtilities.CreateDamageEvent(DamageEventGroup.Splash, prop.id.id).hasEventTargetEntity);
            // The sender forwards hits to the receiver through its composite damage sender id, so
            // the event targets the receiver's combat id.
            var passed = CombatUtilities.CreateDamageEvent(DamageEventGroup.Splash, sender.id.id);
            Assert.True(passed.isDamageEvent);
            Assert.Equal(DamageEventGroup.Splash, passed.damageGroup.e);
            Assert.Equal(receiver.combat.id.id, passed.eventTargetEntity.combatID);

            // A receiver with no persistent unit behind it doesn't take the hit for the sender.
            sender.ReplaceUnitCompositeDamageSender(prop.id.id);
            // Pointed at the plain entity, the sender falls back to targeting itself.
            Assert.Equal(sender.id.id, CombatUtilities.CreateDamageEvent(DamageEventGroup.Splash, sender.id.id).eventTargetEntity.combatID);

            // The side hit: front within 60 degrees of facing, back beyond 120, the sides between.
            var facingEast = Quaternion.Euler(0f, 90f, 0f);
            // Builds a direction the given degrees clockwise from east; positive offsets come out
            // on the right, negative on the left.
            string From(float degreesFromFacing) => CombatUtilities.GetHitDirection(facingEast, Quaternion.Euler(0f, 90f + degreesFromFacing, 0f) * Vector3.forward);
            Assert.Equal("front", From(0f));
            Assert.Equal("front", From(-55f));
            Assert.Equal("right", From(65f));
            Assert.Equal("right", From(115f));
            Assert.Equal("left", From(-65f));
            Assert.Equal("back", From(125f));
            Assert.Equal("back", From(180f));
            Assert.Equal("left", From(-115f));
        }

        [Fact]
        public void ExplodingProjectileDamagesTheLevelAroundItByTheWeaponImpactRadius()
        {
            // Four cells in a row, at world x 0, 3, 6 and 9.
            var area = AreaTests.Load(new Vector3Int(4, 1, 1), new[] { Vector3Int.zero, Vector3Int.right, new Vector3Int(2, 0, 0), new Vector3Int(3, 0, 0) });
            var contexts = CombatUnit.Contexts;
            var weapon = contexts.equipment.CreateEntity();
            weapon.isPart = true;
            weapon.AddStatCache(new Dictionary<string, float> { ["wpn_impact_radius"] = 6f });
            var system = new ProjectileSplashImpactSystem(contexts);

            var projectile = contexts.combat.CreateEntity();
            // Exponent 1 makes damage fall off linearly with distance; the radius comes from the
            // parent weapon's wpn_impact_radius stat of 6.
            projectile.AddDataLinkSubsystemProjectile(new DataBlockSubsystemProjectile_V2 { splashImpact = new DataBlockProjectileSplashImpact { exponent = 1f } });
            projectile.AddParentPart(weapon.id.id);
            projectile.AddInflictedImpact(0.5f);
            projectile.isImpactSplash = true;
            projectile.AddProjectileDestructionPosition(new Vector3(3f, 0f, 0f));
            system.Execute();

            // The blast at world x 3 hits cell 1 fully (0.5 off), cells 0 and 2 at 3 units with
            // half (0.25 off), and cell 3 at 6 units, the edge, with none.
            Assert.Equal(new[] { 0.75f, 0.5f, 0.75f, 1f }, area.points.ConvertAll(p => Mathf.Round(p.integrity * 100f) / 100f));
            // Execute clears the splash flag, so a second run with a new destruction position
            // leaves the level unchanged.
            Assert.False(projectile.isImpactSplash);
            projectile.ReplaceProjectileDestructionPosition(new Vector3(3f, 0f, 0f));
            system.Execute();
            Assert.Equal(0.5f, area.points[1].integrity, 4); // once per destruction

            projectile.Destroy();
            weapon.Destroy();
        }
    }
}
