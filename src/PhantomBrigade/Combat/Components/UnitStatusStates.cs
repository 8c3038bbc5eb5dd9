/*
 * Stores a list of UnitStatusState objects per Combat entity; each state carries an id, a key and
 * hash, durations, start and update times, a source and an fx instance.
 */
using Entitas;
using PhantomBrigade.Data;
using System.Collections.Generic;

namespace PhantomBrigade.Combat.Components
{
	/// <summary>
	/// Unlike the UnitStatusBuildup struct, this is a reference type, so list entries can be
	/// changed in place.
	/// </summary>
	public class UnitStatusState
	{
		public int id;
		public int keyHash;
		public string key;
		public DataContainerUnitStatus definition;
		public float durationFull;
		public float durationUpdate;
		/// <summary>
		/// The unscaled start time is a double, while timeOnStart and timeOnUpdate are floats.
		/// </summary>
		public double timeOnStartUnscaled;
		public float timeOnStart;
		public float timeOnUpdate;
		public UnitStatusSource source;
		public AssetLinker fxInstance;
	}

	[Combat]
	public sealed class UnitStatusStates : IComponent
	{
		public List<UnitStatusState> s;
	}
}
