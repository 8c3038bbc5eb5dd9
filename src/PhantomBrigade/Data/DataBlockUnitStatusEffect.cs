/*
 * Adds a list of unit validation checks and an enabled flag, on by default, to status-effect
 * blocks, then derives one variant with update options and one with end options.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using PhantomBrigade.Functions;
using UnityEngine;

namespace PhantomBrigade.Data
{
	public class DataBlockUnitStatusEffectConditional : DataBlockUnitStatusEffect
	{
		public List<ICombatUnitValidationFunction> triggerCheckUnit;

		public bool enabled = true;
	}

	public class DataBlockUnitStatusEffectOnUpdate : DataBlockUnitStatusEffectConditional
	{
		public bool triggerRemoval;

		public bool triggerInStack;

		public bool applyMissedUpdates;
	}

	public class DataBlockUnitStatusEffectOnEnd : DataBlockUnitStatusEffectConditional
	{
		public bool triggerOnCancel;

		/// <summary>
		/// By default the end variant triggers on completion but not on cancel.
		/// </summary>
		public bool triggerOnCompletion = true;
	}
}
