/*
 * Holds two SimplePID instances, steeringPID and pitchPID, so that each entity carries its own
 * pair of them.
 */
using Entitas;
using PhantomBrigade.Combat.Systems;
using UnityEngine;

namespace PhantomBrigade.Combat.Components
{
	[Combat]
    public sealed class ProjectileGuidancePID : IComponent
    {
	    public SimplePID steeringPID;
	    public SimplePID pitchPID;
    }
}
