/*
 * Steers guided projectiles that have a target entity or a target position by updating their
 * guidance components every simulation step. It first works out a normalized guidance progress
 * from either the share of target distance covered or the lifetime used. It then evaluates the
 * guidance data's curves at that progress. These give the guidance target point with a clamped
 * planar offset, the height and lateral follow factors, and the target blend. All results are
 * written onto the entity, and nothing is moved directly here.
 */
using System.Collections.Generic;
using Entitas;
using PhantomBrigade;
using PhantomBrigade.Data;
using PhantomBrigade.Combat.Components;
using PhantomBrigade.Data;
using UnityEngine;

namespace PhantomBrigade.Combat.Systems
{
    public class ProjectileGuidanceProgramSystem : ReactiveSystem<CombatEntity>
    {
		private readonly CombatContext combat;
		private readonly IGroup<CombatEntity> group;

		private List<CombatEntity> entityBuffer = new List<CombatEntity>();

        /// <summary>
        /// Debug line colours: the first is used when the target point was refreshed this step, the
        /// second when it kept its stored value.
        /// </summary>
        private Color colorTargetOffsetUpdated = new Color(0.8f, 1f, 0.4f, 0.75f);
        private Color colorTargetOffsetStatic = new Color(1f, 0.8f, 0.4f, 0.75f);

		public ProjectileGuidanceProgramSystem(Contexts contexts) : base(contexts.combat)
		{
			combat = contexts.combat;

			// Projectiles that have no target entity assigned are launched and work like bullets
			group = combat.GetGroup(CombatMatcher
				.AllOf(CombatMatcher.Position, CombatMatcher.DataLinkSubsystemProjectile, 
					CombatMatcher.ProjectileGuidanceProgress, CombatMatcher.ProjectileGuidanceTargetBlend, CombatMatcher.ProjectileGuidanceTargetOffset, CombatMatcher.ProjectileGuidanceTargetPosition, 
					CombatMatcher.ProjectileTargetFollowFactors, CombatMatcher.ProjectileStartPosition, CombatMatcher.AuthoritativeRigidbody)
				.AnyOf(CombatMatcher.ProjectileTargetEntity, CombatMatcher.ProjectileTargetPosition));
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
			// The entity list is fetched before the delta check, but nothing is changed when the
			// delta is zero or negative.
			var entityList = group.GetEntities(entityBuffer);
			var deltaTime = combat.simulationDeltaTime.f;
			if (deltaTime <= 0f)
				return;

			var uiDebug = DataShortcuts.uiDebug;

			for (int i = 0; i < entityList.Count; i++)
			{
				var projectileEntity = entityList[i];
				var equipmentEntity = IDUtility.GetEquipmentEntity(projectileEntity.parentPart.equipmentID);
				var projectileLifetime = DataHelperStats.GetCachedStatForPart("wpn_proj_lifetime", equipmentEntity);
				var t = projectileEntity.authoritativeRigidbody.rb.rb.transform;
				var pDirection = t.forward;
				var projectileData = projectileEntity.dataLinkSubsystemProjectile.data;
				
				var currentPosition = t.position;
				var currentPositionFlat = currentPosition.Flatten();
				
				var projectileOriginPosition = projectileEntity.projectileStartPosition.v;
				var projectileOriginPositionFlat = projectileOriginPosition.Flatten();
				
				var guidanceData = projectileData.guidanceData;
				var counteredByCAS = false;

				var showGuidanceData = uiDebug.showGuidanceData;
				// Projectiles whose index falls inside the data's debug range always draw their
				// guidance line, even with the global debug setting off.
				if (projectileEntity.hasProjectileIndex)
				{
					var index = projectileEntity.projectileIndex.index;
					if (index >= projectileData.debugIndexRange.x && index <= projectileData.debugIndexRange.y)
					{
						showGuidanceData = true;
					}
				}

				// Fly-by position is used for projectiles that are aimed at an in-battle entity or a fixed position
				// Without either, a point ahead of the projectile is used
				Vector3 flybyPosition = currentPosition + pDirection * 10f;
				
				if (projectileEntity.hasProjectileTargetEntity)
				{
					var target = IDUtility.GetCombatEntity(projectileEntity.projectileTargetEntity.combatID);
					if (target is {})
					{
						flybyPosition = target.GetCenterPoint();
						// A target that is dashing or in melee blocks updates to the guidance
						// target point.
						counteredByCAS = target.hasCurrentDashAction || target.hasCurrentMeleeAction;
					}
				}
				else if (projectileEntity.hasProjectileTargetPosition)
				{
					flybyPosition = projectileEntity.projectileTargetPosition.v;
				}
				
				var flybyPositionFlat = flybyPosition.Flatten();

				var distanceNow = Vector3.Distance(flybyPositionFlat, currentPositionFlat);
				var distanceEnd = Vector3.Distance(flybyPositionFlat, projectileOriginPositionFlat);

				// Normalized progress is defined by either the distance to target covered or lifetime elapsed
				var progressPrevious = projectileEntity.projectileGuidanceProgress.f;
				var progressNew = 0f;
				// Example: a start-to-target distance of 40 with 10 left gives progress 0.75.
				// Taking the max with the previous value keeps progress from going backwards if
				// the target moves away.
				if (guidanceData.inputProgressFromTarget)
				{
					progressNew = distanceEnd > 0f ? 1f - Mathf.Clamp01(distanceNow / distanceEnd) : 1f;
					progressNew = Mathf.Max(progressPrevious, progressNew);
				}
				else
				{
					var projectileLifetimeMax = Mathf.Max(0.1f, projectileLifetime);
					var projectileLifetimeNow = projectileEntity.hasTimeToLive ? projectileEntity.timeToLive.f : 0f;
					// Example: 1.5 s to live out of a 3 s lifetime gives progress 0.5; the 0.1
					// floor prevents dividing by zero.
					progressNew = 1f - Mathf.Clamp01(projectileLifetimeNow / projectileLifetimeMax);
				}

				// The component is replaced only when the value really changes, which avoids
				// raising change events with no difference.
				if (!progressPrevious.RoughlyEqual(progressNew))
				{
					projectileEntity.ReplaceProjectileGuidanceProgress(progressNew);
				}

				// Updating target of the projectile if target entity is there if updates are enabled at this stage and if no CAS is performed
				var targetUpdateRatio = guidanceData.inputTargetUpdate != null ? Mathf.Clamp01(guidanceData.inputTargetUpdate.Evaluate(progressNew)) : 1f;
				// The curve value works as a switch: the target point is refreshed only above 0.5,
				// and only when not blocked by dashing, melee or a guidance suspension.
				var targetUpdate = !counteredByCAS && targetUpdateRatio > 0.5f && !projectileEntity.hasProjectileGuidanceSuspended;
				
				// The group requires this component, so the stored point is used unless the
				// refresh below replaces it.
				var flybyPositionCurrent = projectileEntity.hasProjectileGuidanceTargetPosition
					? projectileEntity.projectileGuidanceTargetPosition.v
					: flybyPosition;

				if (targetUpdate)
				{
					var targetOffsetRatio = guidanceData.inputTargetOffset != null ? Mathf.Clamp01(guidanceData.inputTargetOffset.Evaluate(progressNew)) : 0f;

					var startToTargetOffset = flybyPositionFlat - projectileEntity.flightInfo.origin.Flatten();
					var startToTargetDistance = new Vector2(startToTargetOffset.x, startToTargetOffset.z).magnitude;
					// The offset may not exceed the flat start-to-target distance minus 6, with a
					// floor of 1. Example: a distance of 20 limits the offset to 14.
					var startToTargetOffsetMax = Mathf.Max(1f, startToTargetDistance - 6f);

					// The stored offset's x and y are used as the world x and z, scaled by the
					// offset curve.
					var randomPlanarOffset = new Vector2(
						projectileEntity.projectileGuidanceTargetOffset.v.x,
						projectileEntity.projectileGuidanceTargetOffset.v.y) * targetOffsetRatio;
					if (randomPlanarOffset.magnitude > startToTargetOffsetMax)
						randomPlanarOffset = randomPlanarOffset.normalized * startToTargetOffsetMax;
					var randomOffset = new Vector3(randomPlanarOffset.x, 0f, randomPlanarOffset.y);

					flybyPositionCurrent = flybyPosition + randomOffset;
					projectileEntity.ReplaceProjectileGuidanceTargetPosition(flybyPositionCurrent);
				}

				if (showGuidanceData)
                {
					Debug.DrawLine(flybyPosition, flybyPositionCurrent, targetUpdate ? colorTargetOffsetUpdated : colorTargetOffsetStatic);
				}

				var targetHeightCurve = guidanceData.inputTargetHeight;
				var targetHeightRatio = targetHeightCurve != null ? Mathf.Clamp01(targetHeightCurve.Evaluate(progressNew)) : 0f;
				var originHeight = projectileOriginPosition.y;
				var maxHeight = targetHeightCurve != null ? originHeight + guidanceData.inputTargetHeightScale : originHeight;
				// Example: an origin height of 2, a height scale of 10 and a curve value of 0.5
				// give a target height of 7.
				var targetFollowFactorB = Mathf.Lerp(originHeight, maxHeight, targetHeightRatio);

				var targetFollowFactorL = 0f;
				if (guidanceData.inputTargetPointLateral != null)
				{
					// The curve is mapped from 0 to 1 onto -1 to 1 and scaled by a quarter of the
					// current distance. Example: a distance of 40 with a curve value of 0.75 gives
					// 5.
					var evaluated = Mathf.Clamp01(guidanceData.inputTargetPointLateral.Evaluate(progressNew)) * 2f - 1f;
					targetFollowFactorL = distanceNow * 0.25f * evaluated;
				}

				projectileEntity.ReplaceProjectileTargetFollowFactors(targetFollowFactorB, targetFollowFactorL);
				
				// Target blend is evaluated from the guidance curve at the current progress

				var targetBlendRatio = guidanceData.inputTargetBlend != null ? Mathf.Clamp01(guidanceData.inputTargetBlend.Evaluate(progressNew)) : 1f;
				projectileEntity.ReplaceProjectileGuidanceTargetBlend(targetBlendRatio);
			}
		}
	}
}
