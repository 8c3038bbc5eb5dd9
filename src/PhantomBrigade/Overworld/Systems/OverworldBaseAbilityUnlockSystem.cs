/*
 * Groups the base ability systems into one feature. Two of them react to refresh flags on the
 * overworld context: each clears its flag and recomputes unlocked or available abilities. The
 * other three react to the unlocked, available and active ability components and forward each
 * change to the overworld hotbar view. They run in the order added, so the unlock refresh comes
 * before the availability refresh, and the logic systems come before the UI systems that show
 * their results.
 */
using System.Collections.Generic;
using Entitas;

namespace PhantomBrigade.Overworld.Systems
{
	public class OverworldBaseAbilitySystems : Feature
	{
		public OverworldBaseAbilitySystems( Contexts contexts )
		{
			Add( new OverworldBaseAbilityUnlockSystem( contexts ) );
			Add( new OverworldBaseAbilityAvailableSystem( contexts ) );

			Add( new OverworldBaseAbilityUnlockUISystem( contexts ) );
			Add( new OverworldBaseAbilityAvailableUISystem( contexts ) );
			Add( new OverworldBaseAbilityActiveUISystem( contexts ) );
		}
	}

	/// <summary>
	/// Runs when the BaseAbilitiesUnlockedRefresh flag is added. Any number of collected entities
	/// leads to one refresh.
	/// </summary>
	public class OverworldBaseAbilityUnlockSystem : ReactiveSystem<OverworldEntity>
	{
		private readonly OverworldContext overworld;

		public OverworldBaseAbilityUnlockSystem( Contexts contexts ) : base( contexts.overworld ) 
		{
			overworld = contexts.overworld;
		}

		protected override ICollector<OverworldEntity> GetTrigger( IContext<OverworldEntity> context )
		{
			return context.CreateCollector( OverworldMatcher.BaseAbilitiesUnlockedRefresh );
		}

		protected override bool Filter( OverworldEntity entity )
		{
			return true;
		}

		protected override void Execute( List<OverworldEntity> entities )
		{
			// The flag is cleared before refreshing; setting it again later adds the component
			// anew and retriggers this collector.
			overworld.isBaseAbilitiesUnlockedRefresh = false;
			BaseAbilityUtility.RefreshUnlockedAbilities();
		}
	}

	/// <summary>
	/// Mirrors the unlock system for available abilities. It consumes BaseAbilitiesAvailableRefresh
	/// the same way and gives one refresh per batch.
	/// </summary>
	public class OverworldBaseAbilityAvailableSystem : ReactiveSystem<OverworldEntity>
	{
		private readonly OverworldContext overworld;

		public OverworldBaseAbilityAvailableSystem( Contexts contexts ) : base( contexts.overworld ) 
		{
			overworld = contexts.overworld;
		}

		protected override ICollector<OverworldEntity> GetTrigger( IContext<OverworldEntity> context )
		{
			return context.CreateCollector( OverworldMatcher.BaseAbilitiesAvailableRefresh );
		}

		protected override bool Filter( OverworldEntity entity )
		{
			return true;
		}

		protected override void Execute( List<OverworldEntity> entities )
		{
			overworld.isBaseAbilitiesAvailableRefresh = false;
			BaseAbilityUtility.RefreshAvailableAbilities();
		}
	}

	/// <summary>
	/// Calls the hotbar once per batch, whichever entities changed. The same holds for the two UI
	/// systems below.
	/// </summary>
	public class OverworldBaseAbilityUnlockUISystem : ReactiveSystem<OverworldEntity>
	{
		public OverworldBaseAbilityUnlockUISystem( Contexts contexts ) : base( contexts.overworld ) { }

		protected override ICollector<OverworldEntity> GetTrigger( IContext<OverworldEntity> context )
		{
			return context.CreateCollector( OverworldMatcher.BaseAbilitiesUnlocked );
		}

		protected override bool Filter( OverworldEntity entity )
		{
			return true;
		}

		protected override void Execute( List<OverworldEntity> entities )
		{
			CIViewOverworldHotbar.ins.OnAbilityUnlock();
		}
	}

	public class OverworldBaseAbilityAvailableUISystem : ReactiveSystem<OverworldEntity>
	{
		public OverworldBaseAbilityAvailableUISystem( Contexts contexts ) : base( contexts.overworld ) { }

		protected override ICollector<OverworldEntity> GetTrigger( IContext<OverworldEntity> context )
		{
			return context.CreateCollector( OverworldMatcher.BaseAbilitiesAvailable );
		}

		protected override bool Filter( OverworldEntity entity )
		{
			return true;
		}

		protected override void Execute( List<OverworldEntity> entities )
		{
			CIViewOverworldHotbar.ins.OnAbilityAvailable();
		}
	}

	public class OverworldBaseAbilityActiveUISystem : ReactiveSystem<OverworldEntity>
	{
		public OverworldBaseAbilityActiveUISystem( Contexts contexts ) : base( contexts.overworld ) { }

		protected override ICollector<OverworldEntity> GetTrigger( IContext<OverworldEntity> context )
		{
			return context.CreateCollector( OverworldMatcher.BaseAbilitiesActive );
		}

		protected override bool Filter( OverworldEntity entity )
		{
			return true;
		}

		protected override void Execute( List<OverworldEntity> entities )
		{
			CIViewOverworldHotbar.ins.OnAbilityActive();
		}
	}
}
