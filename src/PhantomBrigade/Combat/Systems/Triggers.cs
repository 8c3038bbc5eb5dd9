/*
 * Lists the sources of a projectile trigger and the delegate for trigger events, which receives an
 * event entity and a data entity. It also holds the string names of foot-exit and impact trigger
 * events.
 */
using System;
using UnityEngine;

namespace PhantomBrigade.Combat.Systems
{
    public enum ProjectileTriggerSource
    {
        Undefined,
        Intercept,
        Environment,
        Prop,
        Unit,
        Expiration,
        Fuse
    }

    #region Trigger Definitions

    public delegate void TriggerEventDelegate(CombatEntity eventEntity, CombatEntity dataEntity);

    public static class TriggerEvents
	{
        public const string rightFootUp = "mech_left_foot_exit";
        public const string leftFootUp = "mech_right_foot_exit";

		public const string unitImpactEnter = "unit_impact_enter";
		public const string podImpactEnter = "pod_impact_enter";
		public const string unitImpactStay = "unit_impact_stay";
	}

	#endregion //Trigger Definitions
}
