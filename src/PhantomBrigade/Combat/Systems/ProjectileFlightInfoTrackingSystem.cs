/*
 * Keeps per-step flight state for projectiles and drives their fade, range and priming feedback.
 * On each simulation-time change, projectiles that already have destruction progress advance their
 * fade. They are flagged destroyed once progress reaches 1 or they drift too far from the point
 * where they were destroyed. Flying projectiles add to their flight time and distance, and are
 * checked against their part's min and max range stats for priming and expiration. Expired ids are
 * collected and triggered after the loop. RefreshVisuals is static, shares the static groups and
 * buffer, and then pushes fade, range, fuel and priming values to each projectile's visuals.
 */
using System;
using System.Collections.Generic;
using PhantomBrigade.Data;
using Entitas;
using PhantomBrigade.Combat.Components;
using PhantomBrigade.Data;
using PhantomBrigade.Linking;
using UnityEngine;
using UnityEngine.Rendering.PostProcessing;
using Paths = PhantomBrigade.Data.Paths;

namespace PhantomBrigade.Combat.Systems
{
	/// <summary>
	/// Updates flight info for flying projectiles - the one with no destruction entry yet
	/// </summary>
	public class ProjectileFlightInfoTrackingSystem : ReactiveSystem<CombatEntity>
	{
		/// <summary>
		/// Static and assigned in the constructor, so RefreshVisuals can only run after an instance
		/// has been built; the last instance built sets the context and groups it uses.
		/// </summary>
		private static CombatContext combat;
		/// <summary>
		/// Ids of projectiles past their expiry range, gathered during the flying pass and
		/// triggered afterwards.
		/// </summary>
		private static List<int> projectilesToTrigger = new List<int>();
		/// <summary>
		/// A single buffer shared by every pass; each GetEntities call refills it, so a pass must
		/// finish with the list before the next one fetches.
		/// </summary>
		private static List<CombatEntity> projectilesBuffer = new List<CombatEntity>();

		private static IGroup<CombatEntity> groupFlying;
		private static IGroup<CombatEntity> groupDestroyed;

		/// <summary>
		/// Constructor
		/// </summary>
		public ProjectileFlightInfoTrackingSystem(Contexts contexts) : base(contexts.combat)
		{
			combat = contexts.combat;
			// Flying means the projectile has flight info and neither destruction component; once
			// either one is added, it moves to the destroyed group's handling.
			groupFlying = combat.GetGroup(
				CombatMatcher.AllOf(CombatMatcher.Position, CombatMatcher.FlightInfo, CombatMatcher.AssetLink).
				NoneOf(CombatMatcher.ProjectileDestructionProgress, CombatMatcher.ProjectileDestructionPosition));
			groupDestroyed = combat.GetGroup(CombatMatcher.AllOf(CombatMatcher.Position, CombatMatcher.DataLinkSubsystemProjectile, CombatMatcher.ProjectileDestructionProgress, CombatMatcher.ProjectileDestructionPosition, CombatMatcher.AssetLink));
		}

		protected override ICollector<CombatEntity> GetTrigger(IContext<CombatEntity> context)
		{
			return context.CreateCollector(CombatMatcher.SimulationTime);
		}

		protected override bool Filter(CombatEntity entity)
		{
			return entity.hasSimulationTime;
		}

		protected override void Execute(List<CombatEntity> entities)
		{
			// There is no early exit on zero delta; with zero delta, progress and speed-based
			// distance simply do not advance.
			var deltaTime = combat.simulationDeltaTime.f;
			projectilesToTrigger.Clear();

			// Squared fade distance is the allowed deviation of a destroyed projectile from its destruction position

			var distanceErrorSqr = Mathf.Pow(DataShortcuts.anim.fxFadeDistance, 2f);
			var progressIncrement = DataShortcuts.anim.fxFadeSpeed * deltaTime;
			foreach (var e in groupDestroyed.GetEntities(projectilesBuffer))
			{
				if (e.isDestroyed)
					continue;

				// Subsystem fade settings, when present, replace both the global fade distance and
				// the global fade speed for that projectile.
				var animationFade = e.dataLinkSubsystemProjectile.data?.animationFade;
				var customFade = animationFade != null;
				var distanceErrorSqrCurrent = animationFade != null ? Mathf.Pow(animationFade.distance, 2f) : distanceErrorSqr;
				var progressIncrementCurrent = customFade ? animationFade.speed * deltaTime : progressIncrement;

				var progressNew = e.projectileDestructionProgress.f + progressIncrementCurrent;
				// Example: progress 0.9 plus speed 2 times a delta of 0.1 gives 1.1, so the
				// projectile is flagged destroyed without storing the new progress.
				if (progressNew >= 1f)
				{
					e.isDestroyed = true;
					continue;
				}

				e.ReplaceProjectileDestructionProgress(progressNew);
				var deviationSqr = (e.projectileDestructionPosition.v - e.position.v).sqrMagnitude;
				if (deviationSqr > distanceErrorSqrCurrent)
				{
					e.isDestroyed = true;
					continue;
				}
			}

			// Time and distance traveled are tracked here and fed to visual controller of each projectile to provide better feedback like with scales
			var groupFlyingList = groupFlying.GetEntities(projectilesBuffer);
			var missilesFlyingCount = 0;
			foreach (var projectileEntity in groupFlyingList)
			{
				if (projectileEntity.isDestroyed)
				{
					continue;
				}

				var flightInfoCurrent = projectileEntity.flightInfo;
				var time = flightInfoCurrent.time + deltaTime;
				var distance = flightInfoCurrent.distance;
				var distancePosition = flightInfoCurrent.positionLast;
				var position = projectileEntity.position.v;

				// When a current speed exists, distance grows by speed times delta regardless of
				// how far the body actually moved; otherwise it grows by the straight-line
				// distance since the last stored position.
				if (projectileEntity.hasMovementSpeedCurrent)
                {
					distance += projectileEntity.movementSpeedCurrent.f * deltaTime;
				}
                else
                {
					distance += Vector3.Distance(distancePosition, position);
				}

				// Storing the current position as the last one means the next step's positional
				// fallback measures only that step's movement.
				projectileEntity.ReplaceFlightInfo(time, distance, flightInfoCurrent.origin, position);

				// Range processing needs the parent part and subsystem data
				if (projectileEntity.hasParentPart && projectileEntity.hasDataLinkSubsystemProjectile)
				{
					var equipmentEntity = IDUtility.GetEquipmentEntity(projectileEntity.parentPart.equipmentID);
					var subsystemData = projectileEntity.dataLinkSubsystemProjectile.data;
					// This continue also skips the replay transform update at the end of the loop
					// for this projectile.
					if (equipmentEntity == null || subsystemData == null)
						continue;

					if (subsystemData.range != null)
					{
						var minRange = Mathf.Max(0f, DataHelperStats.GetCachedStatForPart("wpn_range_min", equipmentEntity));
						var maxRange = Mathf.Max(0f, DataHelperStats.GetCachedStatForPart("wpn_range_max", equipmentEntity));

						// Example: a max range of 100 with a multiplier of 1.2 queues the
						// projectile for expiration once its distance reaches 120.
						if (subsystemData.range.destroyAfterRange &&
						    maxRange * subsystemData.range.destroyAfterRangeMultiplier - distance <= 0f)
						{
							projectilesToTrigger.Add(projectileEntity.id.id);
						}

						// Priming happens once, on the first step the distance reaches the min
						// range; the primed flag prevents it from repeating.
						if (subsystemData.range.deactivateBeforeRange &&
						    !projectileEntity.isProjectilePrimed &&
						    minRange - distance <= 0f)
						{
							projectileEntity.isProjectilePrimed = true;
							var assetLinker = projectileEntity.assetLink.instance;

							// Visual feedback: projectile fading in
							if (assetLinker.fxHelperProjectile != null)
							{
								assetLinker.fxHelperProjectile.SetRange(1f);
							}

							// Audio feedback: sound
							var guidanceAudio = subsystemData.guidanceAudio;
							if (guidanceAudio is { } && projectileEntity.hasAuthoritativeRigidbody &&
							    !string.IsNullOrEmpty(guidanceAudio.soundOnPriming))
							{
								var t = projectileEntity.authoritativeRigidbody.rb.rb.transform;
								AudioUtility.CreateLinkedAudioEvent(guidanceAudio.soundOnPriming, t);
							}
						}
					}

					// Projectiles with guidance data are counted as missiles in flight for the
					// achievement check below.
					if (subsystemData.guidanceData != null)
					{
						missilesFlyingCount += 1;
					}
				}

				CombatReplayHelper.OnProjectileTransform(projectileEntity);
			}

			// Achievement check
			if (missilesFlyingCount > 100)
			{
				AchievementHelper.UnlockAchievementEntity(combat, "missile_massacre");
			}

			// Some projectiles may have been flagged at this point - run further checks on them
			if (projectilesToTrigger.Count > 0)
			{
				// Each id is looked up again and skipped if the entity no longer exists. A primed
				// projectile is un-primed after being triggered by expiration.
				foreach (var id in projectilesToTrigger)
				{
					var e = combat.GetEntityWithId(id);
					if (e is {})
					{
						ProjectileUtility.TriggerProjectile(e, ProjectileTriggerSource.Expiration);
						if (e.isProjectilePrimed)
						{
							e.isProjectilePrimed = false;
						}
					}
				}
			}

			RefreshVisuals();
		}

		/// <summary>
		/// Also callable from outside Execute to resync visuals without advancing any state.
		/// </summary>
		public static void RefreshVisuals()
		{
			// Squared fade distance is the allowed deviation of a destroyed projectile from its destruction position
			var distanceErrorSqr = Mathf.Pow(DataShortcuts.anim.fxFadeDistance, 2f);

			// Progress visual update for destroyed projectiles so that if destruction was triggered last frame the animator would turn off
			// Also catching projectiles that were moved around so much they couldn't make it all the way to where they were intended to be destroyed
			foreach (var e in groupDestroyed.GetEntities(projectilesBuffer))
			{
				if (e.isDestroyed)
					continue;

				var animationFade = e.dataLinkSubsystemProjectile.data?.animationFade;
				var distanceErrorSqrCurrent = animationFade != null ? Mathf.Pow(animationFade.distance, 2f) : distanceErrorSqr;

				var progress = e.projectileDestructionProgress.f;
				var deviationSqr = (e.projectileDestructionPosition.v - e.position.v).sqrMagnitude;
				var assetLinker = e.assetLink.instance;

				if (assetLinker.fxTween != null)
				{
					// Both terms fall from 1 to 0 as deviation or progress grows, and the smaller
					// one is halved, so the tween stays within 0 to 0.5. Example: deviation ratio
					// 0.25 gives 0.75, progress 0.4 gives 0.6, so the tween gets 0.3.
					var visualProgress1 = 1f - Mathf.Clamp01(deviationSqr / distanceErrorSqrCurrent);
					var visualProgress2 = 1f - progress;
					var visualProgress = Mathf.Min(visualProgress1, visualProgress2) * 0.5f;
					assetLinker.fxTween.Animate(visualProgress, true);
				}
				else if (assetLinker.fxHelperProjectile != null)
				{
					// For in-place destruction, the distance term is pinned at 1, so only the fade
					// progress drives the destruction value.
					var dt = assetLinker.fxHelperProjectile.destructionInPlace ? 1f : Mathf.Clamp01(deviationSqr / distanceErrorSqrCurrent);
					var dp = progress;
					var d = Mathf.Min(dt, dp);
					assetLinker.fxHelperProjectile.SetDestruction(d);
				}
			}

			// Visual updates for flying projectiles regarding their changing distance - may scale or mask
			foreach (var projectileEntity in groupFlying.GetEntities(projectilesBuffer))
			{
				if (projectileEntity.isDestroyed)
				{
					continue;
				}

				var travelDistance = projectileEntity.flightInfo.distance;
				if (projectileEntity.hasParentPart && projectileEntity.hasDataLinkSubsystemProjectile)
				{
					var equipmentEntity = IDUtility.GetEquipmentEntity(projectileEntity.parentPart.equipmentID);
					var subsystemData = projectileEntity.dataLinkSubsystemProjectile.data;
					// This continue also skips the priming animation below for this projectile.
					if (equipmentEntity == null || subsystemData == null)
						continue;

					var minRange = Mathf.Max(0f, DataHelperStats.GetCachedStatForPart("wpn_range_min", equipmentEntity));
					var maxRange = Mathf.Max(0f, DataHelperStats.GetCachedStatForPart("wpn_range_max", equipmentEntity));
					var maxLifetime = Mathf.Max(0f, DataHelperStats.GetCachedStatForPart("wpn_proj_lifetime", equipmentEntity));
					var guidanceAudio = subsystemData.guidanceAudio;
					Transform t = null;
					if (guidanceAudio is {} && projectileEntity.hasAuthoritativeRigidbody)
					{
						t = projectileEntity.authoritativeRigidbody.rb.rb.transform;
					}

					// Synchronized sound - simulate missile engines running out of fuel
					if (projectileEntity.hasTimeToLive && guidanceAudio is {} && t != null)
					{
						var projectileLifetime = projectileEntity.timeToLive.f;
						// A zero lifetime stat falls back to 1 to avoid dividing by zero. Example:
						// 1.5 s left of a 3 s lifetime syncs a fuel value of 0.5.
						var maxProjectileLifetime = maxLifetime > 0f ? maxLifetime : 1f;
						var projectileTimeRatio = Mathf.Clamp01(projectileLifetime / maxProjectileLifetime);
						AudioUtility.CreateLinkedAudioSyncUpdate("missile_fuel", projectileTimeRatio, t);
					}

					// Continuous change - visuals follow the damage falloff between min and max range
					if (projectileEntity.isProjectileFalloffAnimated)
					{
						var damageRatio = DataHelperStats.GetDamageAtDistance(subsystemData, travelDistance, minRange, maxRange);

						var assetLinker = projectileEntity.assetLink.instance;
						if (assetLinker.fxTween != null)
						{
							// Example: a damage ratio of 0.5 maps to a tween value of 0.75, and
							// anything outside the 0 to 1 range is clamped.
							var visualProgress = Mathf.Clamp01((damageRatio + 1f) * 0.5f);
							assetLinker.fxTween.Animate(visualProgress, true);
						}
						else if (assetLinker.fxHelperProjectile != null)
						{
							assetLinker.fxHelperProjectile.SetRange(damageRatio);
						}

						if (assetLinker.projectileVisualsController != null)
						{
							assetLinker.projectileVisualsController.UpdateMaskReveal(travelDistance);
						}
					}
				}

				// Before priming the tween is held at half, and once primed it is set to full.
				if (projectileEntity.isProjectilePrimingAnimated)
				{
					var assetLinker = projectileEntity.assetLink.instance;
					if (assetLinker.fxTween != null)
					{
						var visualProgress = projectileEntity.isProjectilePrimed ? 1f : 0.5f; // leaving it translucent before priming
						assetLinker.fxTween.Animate(visualProgress, true);
					}
				}
			}
		}
	}
}
