/*
 * Serializable attack squad settings, derived from DataContainer and holding only data: tag checks
 * for the origin and destination locations, plus a dictionary of squad tags.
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
	public class DataBlockAttackSquad : DataContainer {
		/// <summary>
		/// Both location lists and the tag dictionary start out empty rather than null.
		/// </summary>
		public List<DataBlockOverworldSpawningSubcheckTag> originLocationTags = new List<DataBlockOverworldSpawningSubcheckTag>();
		public List<DataBlockOverworldSpawningSubcheckTag> destinationLocationTags = new List<DataBlockOverworldSpawningSubcheckTag>();
		public Dictionary<string, bool> attackSquadTags = new Dictionary<string, bool>();
	}
}
