/*
 * Stores one integer combatID that refers to another entity in the Combat context.
 */
using Entitas;
using UnityEngine;
using PhantomBrigade.Combat.Systems;
using UnityEngine.Jobs;

namespace PhantomBrigade.Combat.Components
{
	[Combat]
	public sealed class ProjectileTargetEntity : IComponent
	{
		public int combatID;
	}
}
