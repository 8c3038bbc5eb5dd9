/*
 * Finds where projectiles hit something during the last simulation step and creates one collision
 * event entity for each hit that counts. Each step, it casts from a projectile's previous position
 * to its current one, using the projectile's layer mask. Projectiles with penetration info do a
 * multi-hit raycast, sorted nearest first. They walk hit by hit, charging penetration charges for
 * units hit and for distance travelled inside geometry, and stop once the charges run out. Other
 * projectiles use a single linecast or sphere cast and produce at most one event. Both paths build
 * their events through CreateCollisionEvent.
 */
using System;
using System.Collections.Generic;
using PhantomBrigade.Data;
using Entitas;
using PhantomBrigade.Combat.Components;
using PhantomBrigade.Data;
using PhantomBrigade.Linking;
using PhantomBrigade.Combat.View;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using Paths = PhantomBrigade.Data.Paths;
using PhantomBrigade;

namespace PhantomBrigade.Combat.Systems
{
	/// <summary>
	/// Checks projectiles for collisions along the path they moved during the last simulation step
	/// Penetrating projectiles can produce multiple collision events per step
	/// </summary>
	public class ProjectileCollisionSystem : ReactiveSystem<CombatEntity>
	{
		private readonly CombatContext combat;
		/// <summary>
		/// Reused on every step so that fetching the projectile group does not allocate a new list.
		/// </summary>
		private List<CombatEntity> projectileBuffer = new List<CombatEntity>();
		private readonly IGroup<CombatEntity> projectileGroup;

		/// <summary>
		/// RaycastNonAlloc does not return hits in distance order, so this comparer is used to sort
		/// them nearest first before walking them.
		/// </summary>
		private RaycastComparer comparer = new RaycastComparer();
		/// <summary>
		/// Fixed capacity of 100: if a cast hits more colliders than that, the extra hits are not
		/// reported.
		/// </summary>
		private RaycastHit[] raycastHits;

		/// <summary>
		/// Constructor
		/// </summary>
		public ProjectileCollisionSystem(Contexts contexts) : base(contexts.combat)
		{
			combat = contexts.combat;
			// Destroyed projectiles are excluded, so a projectile that was terminated earlier in
			// the step is never checked again.
			projectileGroup = combat.GetGroup(
				CombatMatcher.AllOf(CombatMatcher.ProjectileCollision, CombatMatcher.Position, CombatMatcher.PreviousPosition).NoneOf(CombatMatcher.Destroyed));
			raycastHits = new RaycastHit[100];
		}

		protected override ICollector<CombatEntity> GetTrigger(IContext<CombatEntity> context)
		{
			// Runs whenever the SimulationTime component is added or replaced; Filter drops
			// entities that no longer have it by the time the batch executes.
			return context.CreateCollector(CombatMatcher.SimulationTime);
		}

		protected override bool Filter(CombatEntity entity)
		{
			return entity.hasSimulationTime;
		}

		protected override void Execute(List<CombatEntity> entities)
		{
			// Zero or negative delta skips the whole step, which also keeps CreateCollisionEvent
			// from dividing by zero when it works out the velocity.
			var deltaTime = combat.simulationDeltaTime.f;
			if (deltaTime <= 0f)
				return;

			// Collision checks for each projectile based on its collider layers and position right before and right after
			// Object may not collide if elapsed time is zero even if the movement is tiny

			List<CombatEntity> projectileEntities = projectileGroup.GetEntities(projectileBuffer);
			for (int i = 0; i < projectileEntities.Count; i++)
			{
				CombatEntity projectileEntity = projectileEntities[i];
				// The source entity and its persistent link can both be null; in that case the
				// projectile is treated as not friendly.
				CombatEntity linkedEntity = projectileEntity.hasSourceEntity ? IDUtility.GetCombatEntity(projectileEntity.sourceEntity.combatID) : null;
				var linkedEntityPE = IDUtility.GetLinkedPersistentEntity(linkedEntity);
				var friendlyProjectile = linkedEntityPE != null && CombatUIUtility.IsUnitFriendly(linkedEntityPE);
				var projectileComponent = projectileEntity.projectileCollision;
				var previousPosition = projectileEntity.previousPosition.v;
				var currentPosition = projectileEntity.position.v;

				// Skipping the rest if position didn't change, such as the case when time scale is zero
				if ((previousPosition - currentPosition).sqrMagnitude <= 0f)
					continue;

				// -----> CHECK WITH MULTIPLE TARGETS HIT (penetration / auto-cannon)
				
				if (projectileEntity.hasProjectilePenetrationInfo)
				{
					// The cast distance is the length of this step's movement, so only colliders
					// between the two positions are returned.
					var count = Physics.RaycastNonAlloc(new Ray(previousPosition, currentPosition - previousPosition), raycastHits, (currentPosition - previousPosition).magnitude, projectileComponent.layerMask);
					// Only the first count entries are valid, so only that slice is sorted.
					Array.Sort(raycastHits, 0, count, comparer);

					// The cursor marks where the previously handled hit was, so each segment's
					// length is measured from the last hit rather than from the start.
					var cursorEnd = previousPosition;
					var cursorEndDistance = 0f;
					var penInfo = projectileEntity.projectilePenetrationInfo;
					for (int j = 0; j < count; j++)
					{
						var hit = raycastHits[j];
						// Anything not on the environment layer counts as a unit hit and costs a
						// unit charge, even when no linked combat entity is found for it.
						var hitIsEnvironment = hit.collider.gameObject.layer == LayerMasks.environmentLayerID;
						var hitIsUnit = !hitIsEnvironment;

						if (hitIsUnit)
						{
							var unitComponent = Utilities.GetComponentInChildOrParent<ICombatEntityLink>(hit.collider.transform);
							var unitEntityHit = unitComponent?.GetLinkedCombatEntity();
							if (unitEntityHit is { })
							{
								var unitEntityHitID = unitEntityHit.id.id;

								// Skip unit if it was already hit or if it's part of the same unit composite - for things like cockpits
								var sameLastUnitHit = penInfo.lastUnitHitId == unitEntityHitID;
								var sameSourceUnitComposite = unitEntityHit.hasUnitCompositeLink &&
															  linkedEntity is { hasUnitCompositeLink: true } &&
															  linkedEntity.unitCompositeLink.compositeInstanceKey == unitEntityHit.unitCompositeLink.compositeInstanceKey;
								// Skipped hits cost no charges and move the cursor nowhere. This
								// stops several colliders of one unit, or the shooter's own
								// composite, from each counting as a separate hit.
								if (sameLastUnitHit || sameSourceUnitComposite)
								{
									continue;
								}

								// Remembers the unit so its other colliders further along the same
								// ray are skipped until an environment hit clears this.
								penInfo.lastUnitHitId = unitEntityHit.id.id;

								// Only friendly shooters in the middle of an equipment action
								// record contacts, and only when the acting part carries the
								// spec_penetration tag.
								var penetratesContacts = linkedEntity is { hasCurrentEquipmentAction: true } && friendlyProjectile;
								if (penetratesContacts) 
								{
									var linkedSourceActionEntity = IDUtility.GetActionEntity(linkedEntity.currentEquipmentAction.actionID);
									var linkedSourceActionData = linkedSourceActionEntity.dataLinkAction.data;
									var linkedSourcePart = linkedSourceActionData.dataEquipment != null ? 
										EquipmentUtility.GetPartInUnit(linkedEntityPE, linkedSourceActionData.dataEquipment.partSocket): null;
									if (linkedSourcePart is { } && linkedSourcePart.IsPartTaggedAs("spec_penetration"))
									{
										if (!linkedSourceActionEntity.hasRailgunPenetrateContacts)
											linkedSourceActionEntity.AddRailgunPenetrateContacts(new HashSet<int>());

										var contacts = linkedSourceActionEntity.railgunPenetrateContacts.combatIDs;
										contacts.Add(unitEntityHit.id.id);
										// The existing set is modified and then passed back
										// through Replace so that the component change is still
										// raised.
										linkedSourceActionEntity.ReplaceRailgunPenetrateContacts(contacts);
									}
								}
							}
						}

						// Charges spent before this hit; the difference from the post-segment
						// value is what this hit and segment cost.
						var chargesUsedPreSegment = CalcChargesUsed(penInfo);
						
						// Find out how much of the penetrable distance was spent inside geometry this segment
						var distanceWithinUnit = Mathf.Min(hit.distance - cursorEndDistance, penInfo.insideDistance);
						penInfo.geomPenetrationDist += distanceWithinUnit;
						penInfo.insideDistance -= distanceWithinUnit;

						// Count the unit that was just hit
						if (hitIsUnit)
							penInfo.unitsHit += 1;

						var chargesUsedPostSegment = CalcChargesUsed(penInfo);
						var chargesUsedThisSegment = chargesUsedPostSegment - chargesUsedPreSegment;
						
						// Set cursor position and distance for the next segment
						cursorEnd = hit.point;
						cursorEndDistance = hit.distance;

						// Unit hits, exhausted inside distance or exhausted charges initiate a collision
						// If charges are gone, terminate the projectile
						var initiateCollision = hitIsUnit || penInfo.insideDistance <= 0f || chargesUsedPostSegment >= penInfo.maxPenetrationCharges;
						if (initiateCollision)
						{
							var collisionEvent = CreateCollisionEvent(projectileEntity, previousPosition, currentPosition, deltaTime, hit);
							
							// Damage falls off with charges spent before this hit. Example: a
							// multiplier of 0.5 with 2 charges already used gives a scale of 0.25.
							float scale = Mathf.Pow(penInfo.damageScalingMultipler, chargesUsedPreSegment);
							collisionEvent.AddCollisionDamageScale(scale);
							
							var projectileTerminated = chargesUsedPostSegment >= penInfo.maxPenetrationCharges;
							if (projectileTerminated)
							{
								// The terminating event keeps isCollisionPenetrating false, and no
								// later hits are handled; the tail accounting below still runs
								// from this hit point.
								break;
							}

							collisionEvent.isCollisionPenetrating = true;
						}

						if (hitIsEnvironment)
						{
							// Passing an environment surface refills the inside distance with a
							// fixed amount and clears the last unit id, so a unit behind the wall
							// can be hit again.
							penInfo.insideDistance = 5.1000004f;
							penInfo.lastUnitHitId = IDUtility.invalidID;
						}
					}

					// Check ending segment of the raycast which happens after the iteration ends at the stop point (so that projectile would terminate inside the unit or exit there)
					var distanceBeforeCollision = (cursorEnd - currentPosition).magnitude;
					var distanceWithinUnitLast = Mathf.Min(distanceBeforeCollision, penInfo.insideDistance);

					penInfo.geomPenetrationDist += distanceWithinUnitLast;
					penInfo.insideDistance -= distanceWithinUnitLast;
				}

				// -----> CHECK WITH SIMPLE COLLISION (most projectiles)

				else
				{
					var raycastSuccessful = false;
					var raycastInfo = new RaycastHit();
					// A radius of zero or less means a thin ray; a positive radius sweeps a sphere
					// of that radius along the same segment.
					if (projectileComponent.radius <= 0f)
					{
						raycastSuccessful = Physics.Linecast(previousPosition, currentPosition, out raycastInfo, projectileComponent.layerMask);
					}
					else
					{
						raycastSuccessful =
							Physics.SphereCast(previousPosition, projectileComponent.radius, currentPosition - previousPosition, out raycastInfo,
							(previousPosition - currentPosition).magnitude, projectileComponent.layerMask);
					}

					if (raycastSuccessful)
					{
						if (DataShortcuts.uiDebug.showProjectileCollisions)
						{
							ShapesDrawer.DrawLine(previousPosition, currentPosition, DataShortcuts.uiDebug.colorProjectileCollision, duration: -1f, thickness: 3f, zTest: null);
						}

						CreateCollisionEvent(projectileEntity, previousPosition, currentPosition, deltaTime, raycastInfo);
					}
				}
			}

			// Example: 2 units hit at unitCost 1, plus geometry distance 1.2 with a penetration
			// unit distance of 0.5, gives ceil(2.4) = 3 times geomCost 1. The total is 5 charges.
			int CalcChargesUsed(ProjectilePenetrationInfo info)
			{
				return info.unitsHit * info.unitCost + Mathf.CeilToInt(info.geomPenetrationDist / DataShortcuts.sim.penetrationUnitDistance) * info.geomCost;
			}
		}

		/// <summary>
		/// Builds a new CollisionEnter entity describing one hit and returns it so the penetration
		/// path can add a damage scale.
		/// </summary>
		private CombatEntity CreateCollisionEvent(CombatEntity projectileEntity, Vector3 from, Vector3 to, float deltaTime, RaycastHit hitInfo)
		{
			var entity = combat.CreateEntity();
			entity.CollisionEnter = true;
			entity.ReplaceCollisionSource(projectileEntity.id.id);

			if (projectileEntity.hasSourceEntity)
			{
				entity.ReplaceSourceEntity(projectileEntity.sourceEntity.combatID);
			}

			// The collided entity and trigger source are set only when a CombatView is found on
			// the collider's hierarchy and it links to an entity.
			var hitCollider = Utilities.GetComponentInChildOrParent<CombatView>(hitInfo.collider.transform);
			CombatEntity linkedEntity = null;
			if (hitCollider != null)
			{
				linkedEntity = hitCollider.GetLinkedCombatEntity();
			}

			if (linkedEntity != null)
			{
				entity.ReplaceCollidedEntity(linkedEntity.id.id);
				entity.AddTriggerSource(hitInfo.collider);
			}

			entity.ReplaceCollisionOther(hitInfo.collider.transform);

			Vector3 displacement = to - from;
			// Projectile velocity is taken as zero, so the relative velocity is simply the step
			// displacement over time. Example: a move of (0, 0, 3) in 0.05 s gives (0, 0, 60).
			Vector3 targetVelocity = displacement / deltaTime;
			Vector3 projectileVelocity = Vector3.zero;

			entity.ReplaceCollisionRelativeVelocity(targetVelocity - projectileVelocity);
			entity.ReplaceCollisionContactPoint(hitInfo.point, hitInfo.normal);

			// Points from the current position back to the previous one, the reverse of the travel
			// direction.
			entity.ReplaceCollisionImpactVector(from - to);
			
			return entity;
		}
		
		public class RaycastComparer : IComparer<RaycastHit>
		{
			public int Compare(RaycastHit x, RaycastHit y)
			{
				return x.distance.CompareTo(y.distance);
			}
		}
	}
}
