/*
 * On a timer that resets to aiConvoyUpdateInterval, live convoys are counted per owning province.
 * Then each awake, Invaders-held province below aiConvoyTargetPopulation queues at most one convoy
 * spawn request. A trip goes to a random eligible Invaders neighbour by chance, only outside
 * rework mode, or stays inside the province. RequestConvoy branches on aiConvoyRework. The
 * reworked path picks random origin and destination sites and rotates through shared blueprint
 * keys per province. The legacy path collects every origin, convoy type and destination
 * combination that passes the tag checks and picks one at random. The static lookups are shared by
 * all instances until ResetLookups.
 */
using System.Collections.Generic;
using Entitas;
using PhantomBrigade.Data;
using PhantomBrigade.Overworld.Components;
using UnityEngine;
namespace PhantomBrigade.Overworld.Systems
{
	public class OverworldAIConvoySystem : ReactiveSystem<OverworldEntity>
	{
		/// <summary>
		/// One origin-to-destination pairing for the legacy path. It is used as a dictionary key by
		/// reference, so equal-looking requests stay separate entries.
		/// </summary>
		private class SupplyRequest
		{
			public string provinceOfOrigin;

			public OverworldEntity sourceSite;

			public OverworldEntity targetSite;

			public Dictionary<string, bool> squadTags;
		}

		/// <summary>
		/// A static switch that makes Execute return before anything runs.
		/// </summary>
		public static bool debugDisable = false;

		private OverworldContext overworld;

		private IGroup<OverworldEntity> convoys;

		private IGroup<OverworldEntity> provinces;

		/// <summary>
		/// Every entry gets a weight of 1, so the weighted pick below is uniform.
		/// </summary>
		private Dictionary<SupplyRequest, float> validSupplyRequests = new Dictionary<SupplyRequest, float>();

		private List<OverworldEntity> provinceCandidateList = new List<OverworldEntity>();

		private List<OverworldEntity> overworldEntityBuffer = new List<OverworldEntity>();

		private bool debug = false;

		/// <summary>
		/// Rebuilt at each update; the reworked path also reads it to decide whether to continue a
		/// blueprint rotation.
		/// </summary>
		private static readonly Dictionary<string, int> convoysPerProvince = new Dictionary<string, int>();

		/// <summary>
		/// The last blueprint index used per province persists across updates until ResetLookups.
		/// </summary>
		private static readonly Dictionary<string, int> convoyLastIndexPerProvince = new Dictionary<string, int>();

		/// <summary>
		/// Null means not built yet; the list is filled lazily on the first update in rework mode.
		/// </summary>
		private static List<string> convoyBlueprintKeys;

		private static readonly List<int> convoyOriginIDs = new List<int>();

		private static readonly List<int> convoyDestinationIDs = new List<int>();

		/// <summary>
		/// convoysPerProvince is not cleared here because every update rebuilds it.
		/// </summary>
		public static void ResetLookups()
		{
			convoyBlueprintKeys = null;
			convoyLastIndexPerProvince.Clear();
		}

		public OverworldAIConvoySystem(Contexts contexts)
			: base(contexts.overworld)
		{
			overworld = contexts.overworld;
			provinces = overworld.GetGroup(OverworldMatcher.AllOf(new IMatcher<OverworldEntity>[2]
			{
				OverworldMatcher.DataKeyOverworldProvince,
				OverworldMatcher.DataLinkOverworldProvince
			}).NoneOf(new IMatcher<OverworldEntity>[1] { OverworldMatcher.Destroyed }));
			convoys = contexts.overworld.GetGroup(OverworldMatcher.AllOf(new IMatcher<OverworldEntity>[4]
			{
				OverworldMatcher.DataLinkOverworldEntityBlueprint,
				OverworldMatcher.ConvoySquad,
				OverworldMatcher.Position,
				OverworldMatcher.ProvinceSpawnOwner
			}).NoneOf(new IMatcher<OverworldEntity>[1] { OverworldMatcher.Destroyed }));
		}

		protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
		{
			return context.CreateCollector(OverworldMatcher.SimulationTime);
		}

		protected override bool Filter(OverworldEntity entity)
		{
			if (entity.hasSimulationTime)
			{
				return entity.isEnabled;
			}
			return false;
		}

		protected override void Execute(List<OverworldEntity> entities)
		{
			if (debugDisable || !IDUtility.IsGameLoaded())
			{
				return;
			}
			float deltaTime = overworld.simulationDeltaTime.f;
			// A newly created timer starts at 0, so the first update runs right away.
			if (!overworld.hasConvoySpawningTimer)
			{
				overworld.ReplaceConvoySpawningTimer(0f);
			}
			ConvoySpawningTimer convoySpawningTimer = overworld.convoySpawningTimer;
			// The timer is decremented in place on the existing component, not through Replace.
			convoySpawningTimer.timerLeft -= deltaTime;
			if (convoySpawningTimer.timerLeft > 0f)
			{
				return;
			}
			// The timer is set, not added to, so overshoot past zero is dropped.
			convoySpawningTimer.timerLeft = DataShortcuts.overworld.aiConvoyUpdateInterval;
			if (debug)
			{
				Debug.Log("Beginning update of Convoy System");
			}
			convoysPerProvince.Clear();
			foreach (OverworldEntity convoy in convoys)
			{
				if (convoy.hasProvinceSpawnOwner)
				{
					string provinceNameInternal = convoy.provinceSpawnOwner.provinceNameInternal;
					if (!convoysPerProvince.ContainsKey(provinceNameInternal))
					{
						convoysPerProvince[provinceNameInternal] = 1;
					}
					else
					{
						convoysPerProvince[provinceNameInternal]++;
					}
				}
			}
			bool aiConvoyRework = DataShortcuts.overworld.aiConvoyRework;
			// If the shared tags are null or match nothing, the list stays empty and every
			// reworked request returns false.
			if (aiConvoyRework && convoyBlueprintKeys == null)
			{
				convoyBlueprintKeys = new List<string>();
				SortedDictionary<string, bool> aiConvoyReworkSharedTags = DataShortcuts.overworld.aiConvoyReworkSharedTags;
				if (aiConvoyReworkSharedTags != null)
				{
					List<string> keysWithTags = DataTagUtility.GetKeysWithTags<DataContainerOverworldEntityBlueprint>(DataMultiLinker<DataContainerOverworldEntityBlueprint>.data, aiConvoyReworkSharedTags, true, false, true, 0);
					if (keysWithTags != null)
					{
						foreach (string blueprintKey in keysWithTags)
						{
							convoyBlueprintKeys.Add(blueprintKey);
						}
					}
				}
			}
			int aiConvoyTargetPopulation = DataShortcuts.overworld.aiConvoyTargetPopulation;
			foreach (OverworldEntity province in provinces.GetEntities(overworldEntityBuffer))
			{
				if (!province.isProvinceSimulationAwake || !province.hasDataKeyOverworldProvince)
				{
					continue;
				}
				PersistentEntity linkedPersistentEntity = IDUtility.GetLinkedPersistentEntity(province);
				if (linkedPersistentEntity == null || !linkedPersistentEntity.hasFaction || !string.Equals(linkedPersistentEntity.faction.s, "Invaders"))
				{
					continue;
				}
				string provinceKey = province.dataKeyOverworldProvince.s;
				int convoyCount;
				if (!convoysPerProvince.TryGetValue(provinceKey, out convoyCount))
				{
					convoyCount = 0;
				}
				// Provinces already at or above the target population spawn nothing this update.
				if (convoyCount >= aiConvoyTargetPopulation)
				{
					if (debug)
					{
						Debug.Log($"{provinceKey} | Skipping province due to full convoy population: {convoyCount}/{aiConvoyTargetPopulation}");
					}
					continue;
				}
				// External trips are possible only outside rework mode; with restrictConvoysAtWar,
				// the province at war is also kept at home.
				bool allowExternalJourney = !aiConvoyRework;
				if (allowExternalJourney && DataShortcuts.escalation.restrictConvoysAtWar)
				{
					allowExternalJourney = !overworld.hasProvinceAtWar || overworld.provinceAtWar.persistentID != linkedPersistentEntity.id.id;
				}
				int candidateCount = 0;
				if (allowExternalJourney)
				{
					provinceCandidateList.Clear();
					foreach (KeyValuePair<string, DataBlockOverworldProvinceNeighbor> neighbourDatum in province.dataLinkOverworldProvince.data.neighbourData)
					{
						string neighbourKey = neighbourDatum.Key;
						// Neighbours qualify only if they are not the starting province, allow
						// convoys and are held by Invaders.
						if (!neighbourKey.Equals(DataShortcuts.overworld.startingProvinceName) && neighbourDatum.Value.allowConvoys)
						{
							OverworldEntity neighbourProvince = IDUtility.GetOverworldEntity(neighbourKey);
							PersistentEntity neighbourPersistentEntity = IDUtility.GetLinkedPersistentEntity(neighbourProvince);
							if (neighbourPersistentEntity != null && neighbourPersistentEntity.hasFaction && string.Equals(neighbourPersistentEntity.faction.s, "Invaders"))
							{
								provinceCandidateList.Add(neighbourProvince);
							}
						}
					}
					candidateCount = provinceCandidateList.Count;
					// With no qualifying neighbour, the trip falls back to a local one.
					allowExternalJourney = candidateCount > 0;
				}
				if (aiConvoyTargetPopulation - convoyCount > 0)
				{
					// The chance is a percentage; for example, 25 sends about a quarter of
					// eligible provinces to a neighbour.
					if (allowExternalJourney && Random.Range(0f, 100f) < DataShortcuts.overworld.aiConvoyExternalJourneyChance)
					{
						// The integer overload of Random.Range excludes its upper bound, so the
						// index stays inside the candidate list.
						int candidateIndex = Random.Range(0, candidateCount);
						OverworldEntity destinationProvince = provinceCandidateList[candidateIndex];
						RequestConvoy(province, destinationProvince);
					}
					else
					{
						RequestConvoy(province, province);
					}
				}
			}
		}

		/// <summary>
		/// The reworked and legacy paths each return false when no valid origin and destination
		/// pair exists, and queue nothing then.
		/// </summary>
		private bool RequestConvoy(OverworldEntity originProvince, OverworldEntity targetProvince)
		{
			if (DataShortcuts.overworld.aiConvoyRework)
			{
				return RequestConvoyReworked(originProvince, targetProvince);
			}
			return RequestConvoyLegacy(originProvince, targetProvince);
		}

		private bool RequestConvoyReworked(OverworldEntity originProvince, OverworldEntity targetProvince)
		{
			string provinceKey = originProvince.dataKeyOverworldProvince.s;
			float spawnDistanceMin = DataShortcuts.overworld.aiSpawnDistanceMin;
			float spawnDistanceMinSqr = spawnDistanceMin * spawnDistanceMin;
			Vector3 playerPosition = IDUtility.playerBaseOverworld.position.v;
			convoyOriginIDs.Clear();
			convoyDestinationIDs.Clear();
			if (convoyBlueprintKeys.Count == 0)
			{
				return false;
			}
			HashSet<OverworldEntity> originSites = overworld.GetEntitiesWithProvinceResidentStatic(originProvince.nameInternal.s);
			if (originSites.Count == 0)
			{
				return false;
			}
			foreach (OverworldEntity site in originSites)
			{
				if (!site.isDestroyed && site.hasPosition)
				{
					PersistentEntity linkedPersistentEntity = IDUtility.GetLinkedPersistentEntity(site);
					// Origins within aiSpawnDistanceMin of the player base are rejected by
					// comparing squared distances; for example, a minimum of 50 compares against
					// 2500.
					if (linkedPersistentEntity != null && !linkedPersistentEntity.isDestroyed && linkedPersistentEntity.hasFaction && string.Equals(linkedPersistentEntity.faction.s, "Invaders") && !(Vector3.SqrMagnitude(site.position.v - playerPosition) < spawnDistanceMinSqr))
					{
						convoyOriginIDs.Add(site.id.id);
					}
				}
			}
			if (convoyOriginIDs.Count == 0)
			{
				return false;
			}
			HashSet<OverworldEntity> destinationSites = overworld.GetEntitiesWithProvinceResidentStatic(targetProvince.nameInternal.s);
			if (destinationSites.Count == 0)
			{
				return false;
			}
			// The origin is chosen before destinations are gathered, so it can be excluded from
			// them and a local trip never ends where it starts.
			int originID = UtilityCollections.GetRandomEntry<int>(convoyOriginIDs);
			foreach (OverworldEntity destinationSite in destinationSites)
			{
				if (destinationSite.isDestroyed || !destinationSite.hasPosition)
				{
					continue;
				}
				PersistentEntity destinationPersistentEntity = IDUtility.GetLinkedPersistentEntity(destinationSite);
				if (destinationPersistentEntity != null && !destinationPersistentEntity.isDestroyed && destinationPersistentEntity.hasFaction && string.Equals(destinationPersistentEntity.faction.s, "Invaders"))
				{
					int id = destinationSite.id.id;
					if (id != originID)
					{
						convoyDestinationIDs.Add(id);
					}
				}
			}
			if (convoyDestinationIDs.Count == 0)
			{
				return false;
			}
			int lastIndex = -1;
			if (convoyLastIndexPerProvince.TryGetValue(provinceKey, out var storedIndex))
			{
				lastIndex = storedIndex;
			}
			int convoyCount = default(int);
			// The rotation continues only while the province still has live convoys; otherwise it
			// restarts at a random blueprint.
			if (!convoysPerProvince.TryGetValue(provinceKey, out convoyCount) || convoyCount <= 0)
			{
				lastIndex = -1;
			}
			int blueprintIndex;
			if (lastIndex >= 0)
			{
				blueprintIndex = UtilityMath.OffsetAndWrap(lastIndex, true, convoyBlueprintKeys);
			}
			else
			{
				blueprintIndex = Random.Range(0, convoyBlueprintKeys.Count);
			}
			// The chosen index is stored so the next request from this province starts from it.
			convoyLastIndexPerProvince[provinceKey] = blueprintIndex;
			string blueprintKey = convoyBlueprintKeys[blueprintIndex];
			int destinationID = UtilityCollections.GetRandomEntry<int>(convoyDestinationIDs);
			OverworldEntity originEntity = IDUtility.GetOverworldEntity(originID);
			OverworldEntity destinationEntity = IDUtility.GetOverworldEntity(destinationID);
			// The spawn point lies one unit from the origin in a random horizontal direction,
			// because a yaw rotation of forward gives a unit vector in the XZ plane. The Invaders
			// and awake-province conditions travel with the request as check fields.
			OverworldSpawningUtility.QueueSpawnRequest(new EntitySpawningManager.SpawnRequest
			{
				entType = EntitySpawningManager.SpawnType.Convoy,
				tags = null,
				blueprintKey = blueprintKey,
				provinceKey = provinceKey,
				fromEntId = originID,
				fromPos = originEntity.position.v + Quaternion.Euler(0f, Random.Range(0f, 360f), 0f) * Vector3.forward,
				toEntId = destinationID,
				toPos = destinationEntity.position.v,
				checkFromEntFaction = "Invaders",
				checkToEntFaction = "Invaders",
				checkProvinceSimAwake = true,
				checkProvinceFaction = "Invaders"
			});
			return true;
		}

		private bool RequestConvoyLegacy(OverworldEntity originProvince, OverworldEntity targetProvince)
		{
			string provinceKey = originProvince.dataKeyOverworldProvince.s;
			float spawnDistanceMin = DataShortcuts.overworld.aiSpawnDistanceMin;
			float spawnDistanceMinSqr = spawnDistanceMin * spawnDistanceMin;
			Vector3 playerPosition = IDUtility.playerBaseOverworld.position.v;
			// Unlike the reworked path, this path does not filter out destroyed sites or sites
			// without a position.
			validSupplyRequests.Clear();
			HashSet<OverworldEntity> originSites = overworld.GetEntitiesWithProvinceResidentStatic(provinceKey);
			HashSet<OverworldEntity> destinationSites = overworld.GetEntitiesWithProvinceResidentStatic(targetProvince.nameInternal.s);
			SortedDictionary<string, DataBlockOverworldConvoy>.ValueCollection convoyTypes = DataMultiLinker<DataBlockOverworldConvoy>.data.Values;
			foreach (OverworldEntity site in originSites)
			{
				PersistentEntity linkedPersistentEntity = IDUtility.GetLinkedPersistentEntity(site);
				if (linkedPersistentEntity == null || linkedPersistentEntity.isDestroyed || !linkedPersistentEntity.hasFaction || !string.Equals(linkedPersistentEntity.faction.s, "Invaders") || Vector3.SqrMagnitude(site.position.v - playerPosition) < spawnDistanceMinSqr)
				{
					continue;
				}
				foreach (DataBlockOverworldConvoy convoyType in convoyTypes)
				{
					// A convoy type with null start tags accepts any origin site.
					if (convoyType.startLocationTags != null && !OverworldSpawningUtility.VerifyTags(convoyType.startLocationTags, site.dataLinkOverworldEntityBlueprint.data.tagsProcessed))
					{
						continue;
					}
					foreach (OverworldEntity destinationSite in destinationSites)
					{
						PersistentEntity destinationPersistentEntity = IDUtility.GetLinkedPersistentEntity(destinationSite);
						// A destination must be held by Invaders, differ from the origin, and
						// match the type's destination tags when they are set.
						if (destinationPersistentEntity != null && destinationPersistentEntity.hasFaction && string.Equals(destinationPersistentEntity.faction.s, "Invaders") && destinationSite != site && (convoyType.destinationLocationTags == null || OverworldSpawningUtility.VerifyTags(convoyType.destinationLocationTags, destinationSite.dataLinkOverworldEntityBlueprint.data.tagsProcessed)))
						{
							SupplyRequest request = new SupplyRequest
							{
								sourceSite = site,
								squadTags = convoyType.convoyTags,
								targetSite = destinationSite,
								provinceOfOrigin = provinceKey
							};
							// Every passing combination becomes its own entry; for example, 2
							// origins, 3 types and 4 destinations can yield up to 24.
							validSupplyRequests[request] = 1f;
						}
					}
				}
			}
			if (validSupplyRequests.Count > 0)
			{
				// With equal weights this is a uniform pick, and the chosen type's convoy tags
				// ride along as the squad tags.
				SupplyRequest selectedRequest = UtilityCollections.GetRandomWeighted<SupplyRequest>(validSupplyRequests);
				OverworldSpawningUtility.QueueSpawnRequest(new EntitySpawningManager.SpawnRequest
				{
					entType = EntitySpawningManager.SpawnType.Convoy,
					tags = selectedRequest.squadTags,
					provinceKey = selectedRequest.provinceOfOrigin,
					fromEntId = selectedRequest.sourceSite.id.id,
					fromPos = selectedRequest.sourceSite.position.v + Quaternion.Euler(0f, Random.Range(0f, 360f), 0f) * Vector3.forward,
					toEntId = selectedRequest.targetSite.id.id,
					toPos = selectedRequest.targetSite.position.v,
					checkFromEntFaction = "Invaders",
					checkToEntFaction = "Invaders",
					checkProvinceSimAwake = true,
					checkProvinceFaction = "Invaders"
				});
				return true;
			}
			return false;
		}
	}
}
