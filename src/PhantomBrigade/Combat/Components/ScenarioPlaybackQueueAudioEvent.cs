/*
 * The single Combat-context list of DataBlockScenarioAudioEvent entries; entries are marked
 * Unique, and the List keeps them in insertion order.
 */
using Entitas;
using Entitas.CodeGeneration.Attributes;
using PhantomBrigade.Data;
using System.Collections.Generic;

namespace PhantomBrigade.Combat.Components
{
	[Combat]
	[Unique]
	public sealed class ScenarioPlaybackQueueAudioEvent : IComponent
	{
		public List<DataBlockScenarioAudioEvent> queue;
	}
}
