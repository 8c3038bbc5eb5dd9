/*
 * Serializable investigation squad settings, derived from DataContainer and holding only data: tag
 * checks on the origin location, a maximum distance and a dictionary of squad tags.
 */
using System;
using System.Collections.Generic;
using PhantomBrigade.AI;
using PhantomBrigade.AIOverworld;
using Entitas;
using PhantomBrigade.Functions;
using UnityEngine;
using YamlDotNet.Serialization;

namespace PhantomBrigade.Data {
	[Serializable]
	public class DataBlockInvestigationSquad : DataContainer {
		public List<DataBlockOverworldSpawningSubcheckTag> originLocationTags = new List<DataBlockOverworldSpawningSubcheckTag>();
		
		/// <summary>
		/// Keeps the default of 300 unless another value is assigned.
		/// </summary>
		public float maximumDistance = 300;
		
		public Dictionary<string, bool> investigationSquadTags = new Dictionary<string, bool>();
	}
}
