/*
 * Declares the delegate signature for combat action callbacks, which receive a unit's combat
 * entity and an action entity. It also declares the signature for validation checks on a combat
 * entity that return a bool, plus the string keys that name action events and validation events.
 */
using Entitas;
using Unity.Entities;
using Unity.Mathematics;
using Unity.Collections;
using Unity.Burst;
using UnityEngine;
using UnityEngine.Assertions;
using UnityEngine.Profiling;

using PhantomBrigade.Data;
using PhantomBrigade.Combat.Components;
using PhantomBrigade.Combat.View;

using UnityEngine.Video;

namespace PhantomBrigade.Combat
{
	#region Delegate Types

	public delegate void CombatActionDelegate(CombatEntity unitCombat, ActionEntity action);
	public delegate bool CombatActionValidationDelegate(CombatEntity unitCombat);

	#endregion

	#region Combat Action Event Strings

	public static class CombatActionEvents
	{
		/// <summary>
		/// The values follow no single spelling pattern, since some use underscores and some do
		/// not, so reference these constants rather than retyping the strings.
		/// </summary>
		public const string CrashUnit 		= "Crash_Unit";
		public const string DestroyActions 	= "Destroy_Actions";
		public const string OnEjection 		= "On_Ejection";
		public const string OnDestruction 	= "OnDestruction";
		public const string OnCrashStart 	= "OnCrashStart";
		public const string OnCrashStop 	= "OnCrashStop";
		public const string OnRetreat 		= "On_Retreat";

		public const string OnScrambleGuidance = "OnScrambleGuidance";
		public const string OnBeamReflectStart = "OnBeamReflectStart";
		public const string OnBeamReflectEnd = "OnBeamReflectEnd";
	}

	#endregion

	#region Combat Validation Event Strings

	public static class CombatActionValidationEvents
	{
		public const string IsRetreatAvailable 	= "IsRetreatAvailable";
	}

	#endregion
}
