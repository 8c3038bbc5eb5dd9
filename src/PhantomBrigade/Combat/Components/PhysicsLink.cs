/*
 * Holds a reference to a PhysicsLinkView from the Combat.View namespace.
 */
using Entitas;
using PhantomBrigade.Combat.View;
using UnityEngine;

namespace PhantomBrigade.Combat.Components
{
	[Combat]
	public sealed class PhysicsLink : IComponent
	{
		public PhysicsLinkView view;
	}
}
