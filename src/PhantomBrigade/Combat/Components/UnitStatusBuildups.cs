/*
 * Keys UnitStatusBuildup values by string per Combat entity; each buildup holds a definition, an
 * amount, a decay rate, a threshold and an unscaled start time.
 */
using Entitas;
using PhantomBrigade.Data;
using System.Collections.Generic;

namespace PhantomBrigade.Combat.Components
{
	/// <summary>
	/// This is a struct, so reading an entry from the dictionary gives a copy; any edit has to be
	/// written back to the key or it is lost.
	/// </summary>
	public struct UnitStatusBuildup
	{
		public DataContainerUnitStatus definition;

		public float amount;
		public float decayRate;
		public float applicationThreshold;

		public double timeOnStartUnscaled;

		/// <summary>
		/// Assigns all five fields directly, without validating or clamping any of them.
		/// </summary>
		public UnitStatusBuildup
		(
			DataContainerUnitStatus definition,
			float amount,
			float decayRate,
			float applicationThreshold,
			double timeOnStartUnscaled
		)
		{
			this.definition = definition;
			this.amount = amount;
			this.decayRate = decayRate;
			this.applicationThreshold = applicationThreshold;
			this.timeOnStartUnscaled = timeOnStartUnscaled;
		}
	}

	[Combat]
	public sealed class UnitStatusBuildups : IComponent
	{
		public Dictionary<string, UnitStatusBuildup> s;
	}
}
