/*
 * Keeps AI targetability of static province sites in step with their garrisons and with the
 * province at war. A site with no combat units in a province that is not at war gets AITargetable
 * set to -1 and a visibility multiplier of (1, 1). Any other static site with a current province
 * has both components removed. One nested system rescans every static resident when the at-war
 * province changes; the other updates only the persistent entities whose combat units were added
 * or removed. Both feed the shared UpdateTargetability.
 */
using System.Collections.Generic;
using UnityEngine;
using Entitas;
using System.Diagnostics.CodeAnalysis;
using PhantomBrigade.Data;

namespace PhantomBrigade.Overworld.Systems
{
	public static class OverworldUpdateUndefendedSiteTargetability
	{
		public class ProvinceAtWarSystem : ReactiveSystem<OverworldEntity>
		{
			/// <summary>
			/// A reused buffer, cleared on each run, of the persistent entities linked to static
			/// sites.
			/// </summary>
			private readonly List<PersistentEntity> persistentSites = new List<PersistentEntity>();
			private IGroup<OverworldEntity> staticSites;

			public ProvinceAtWarSystem( Contexts contexts ) : base( contexts.overworld ) 
			{
				staticSites = contexts.overworld.GetGroup( OverworldMatcher.ProvinceResidentStatic );
			}

			protected override ICollector<OverworldEntity> GetTrigger( IContext<OverworldEntity> context )
			{
				// Any change of the at-war province can change targetability in two provinces, so
				// every static site is rechecked.
				return context.CreateCollector( OverworldMatcher.ProvinceAtWar.AddedOrRemoved() );
			}

			protected override bool Filter( OverworldEntity entity )
			{
				return true;
			}

			protected override void Execute( List<OverworldEntity> entities )
			{
				persistentSites.Clear();
				foreach( var overworldEntity in staticSites )
				{
					// Static sites without a linked persistent entity are left out of the update.
					if( OverworldUtility.TryGetPersistentEntity( overworldEntity, out var persistentEntity ) )
					{
						persistentSites.Add( persistentEntity );
					}
				}
				OverworldUpdateUndefendedSiteTargetability.UpdateTargetability( persistentSites );
			}
		}

		public class CombatUnitsSystem : ReactiveSystem<PersistentEntity>
		{
			public CombatUnitsSystem( Contexts contexts ) : base( contexts.persistent ) { }

			protected override ICollector<PersistentEntity> GetTrigger( IContext<PersistentEntity> context )
			{
				return context.CreateCollector( PersistentMatcher.CombatUnits.AddedOrRemoved() );
			}

			protected override bool Filter( PersistentEntity entity )
			{
				// Disabled or destroyed persistent entities are not updated.
				return entity.isEnabled && !entity.isDestroyed;
			}

			protected override void Execute( List<PersistentEntity> entities )
			{
				OverworldUpdateUndefendedSiteTargetability.UpdateTargetability( entities );
			}
		}

		public static void UpdateTargetability( List<PersistentEntity> entities )
		{
			foreach( var persistentEntity in entities )
			{
				var overworldEntity = persistentEntity.GetLinkedOverworldEntity();
				// Only static residents with a known current province take part; other entities
				// keep their components unchanged.
				if( !overworldEntity.hasProvinceResidentStatic || !overworldEntity.hasProvinceCurrent ) continue;
				// When the site is empty and its province is not at war, allow targeting it
				if( !persistentEntity.hasCombatUnits )
				{
					// An empty site stays targetable when no province is at war or when a
					// different province is at war.
					if( !Contexts.sharedInstance.overworld.hasProvinceAtWar || Contexts.sharedInstance.overworld.provinceAtWar.persistentID != overworldEntity.provinceCurrent.persistentID )
					{
						overworldEntity.ReplaceAITargetable( -1 );
						overworldEntity.ReplaceAITargetableVisibilityMultiplier( 1f, 1f );
						continue;
					}
				}

				// Otherwise, when either targetability component is present, disable targeting of the site
				if( overworldEntity.hasAITargetable )
					overworldEntity.RemoveAITargetable();
				if( overworldEntity.hasAITargetableVisibilityMultiplier )
					overworldEntity.RemoveAITargetableVisibilityMultiplier();
			}
		}
	}
}
