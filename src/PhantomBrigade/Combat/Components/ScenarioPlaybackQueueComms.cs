/*
 * Keeps one unique, ordered list of ScenarioScheduledComms entries in the Combat context, each
 * entry pairing a string key with a double timeRemaining.
 */
using Entitas;
using Entitas.CodeGeneration.Attributes;
using System.Collections.Generic;

namespace PhantomBrigade.Combat.Components
{
	/// <summary>
	/// Because this is a class, the entries in the queue are references and can be edited in place.
	/// </summary>
	public class ScenarioScheduledComms
	{
		public string key;
		public double timeRemaining;
	}

	[Combat]
	[Unique]
	public sealed class ScenarioPlaybackQueueComms : IComponent
	{
		public List<ScenarioScheduledComms> queue;
	}
}
