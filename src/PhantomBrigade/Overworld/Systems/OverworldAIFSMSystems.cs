/*
 * Overworld AI coordination: CommanderUtil reacts to a lost site by retasking the nearest
 * aggressive unit or spawning an investigation squad from a nearby Invaders site, and the three
 * systems drive each agent's state machine. OverworldFSMInit gives a newly added state machine its
 * starting state. OverworldFSMProcessMessages then moves queued messages from the shared
 * stateMachineMessages component into instant or timed lists and applies them as state
 * transitions. OverworldAIAlertSystem consumes the persistent combat outcome notification and,
 * after a player defeat at a fully detected site, posts an investigation_request intel entity.
 */
using System;
using System.Collections.Generic;
using Entitas;
using UnityEngine;
using PhantomBrigade.Data;
using PhantomBrigade.Data.UI;
using PhantomBrigade.Game;
using PhantomBrigade.Overworld.Components;
using PhantomBrigade.AI;
using PhantomBrigade.AIOverworld;

namespace PhantomBrigade.Overworld.Systems
{
	public static class CommanderUtil
	{
		/// <summary>
		/// Live group of undestroyed AI agents with a blueprint link; GetNearestCombatUnit scans
		/// it, so new or destroyed agents are reflected without rebuilding.
		/// </summary>
		static IGroup<OverworldEntity> combatEntities = Contexts.sharedInstance.overworld.GetGroup(OverworldMatcher.AllOf(OverworldMatcher.AIAgent, OverworldMatcher.DataLinkOverworldEntityBlueprint).NoneOf(OverworldMatcher.Destroyed));
		/// <summary>
		/// Every undestroyed entity with a blueprint link, not only agents;
		/// RequestInvestigationSquad filters it down to Invaders-owned sites without a
		/// reinforcement cooldown.
		/// </summary>
		static IGroup<OverworldEntity> overworldSites = Contexts.sharedInstance.overworld.GetGroup(OverworldMatcher.AllOf(OverworldMatcher.DataLinkOverworldEntityBlueprint).NoneOf(OverworldMatcher.Destroyed));

		/// <summary>
		/// Creates a fresh entity that carries the message and position, plus the source and target
		/// entity ids when those are given.
		/// </summary>
		public static void SendIntel(string message, Vector3 position, OverworldEntity intelSource, OverworldEntity intelTarget)
		{
			OverworldContext overworld = Contexts.sharedInstance.overworld;
			OverworldEntity notification = overworld.CreateEntity();
			notification.ReplaceAICommanderNotification(message);
			notification.ReplacePosition(position);

			if (intelSource != null)
				notification.ReplaceAIIntelSource(intelSource.id.id);

			if (intelTarget != null)
				notification.ReplaceAIIntelTarget(intelTarget.id.id);
		}

		/// <summary>
		/// Keeps previousAIOrder pointing at the last different order, so reissuing the current
		/// order changes nothing.
		/// </summary>
		public static void IssueOrderToAgent(OverworldEntity agentEntity, string newOrder)
		{
			// If new order is the same as the current order, do nothing
			if (agentEntity.hasCurrentAIOrder)
			{
				if (string.Equals(agentEntity.currentAIOrder.behaviorKey, newOrder))
					return;
				else
					agentEntity.ReplacePreviousAIOrder(agentEntity.currentAIOrder.behaviorKey);
			}

			agentEntity.ReplaceCurrentAIOrder(newOrder);
		}

		/// <summary>
		/// Returns the closest aggressive agent within aiMaxUnitResponseRange, or null. For
		/// example, with a range of 50 and aggressive units at 30 and 20, the unit at 20 wins, and
		/// a unit at 60 is never chosen.
		/// </summary>
		public static OverworldEntity GetNearestCombatUnit(Vector3 position)
		{
			OverworldEntity nearest = null;
			float distNearest = float.MaxValue;
			float maxRange = DataShortcuts.overworld.aiMaxUnitResponseRange;
			Vector3 currentPos2 = UtilityVector3.Flatten(position);

			foreach (var ent in combatEntities)
			{
				var blueprint = ent.dataLinkOverworldEntityBlueprint.data.aiProcessed;
				if (blueprint == null || !blueprint.isAggressive)
					continue;

				var dist = Vector3.Distance(currentPos2, ent.position.v);
				// A distance equal to the best so far does not skip, so on a tie the later unit in
				// the group replaces the earlier one.
				if (dist > distNearest || dist > maxRange)
					continue;

				distNearest = dist;
				nearest = ent;
			}
			return nearest;
		}

		/// <summary>
		/// Reacts to a site lost at this position according to the owner of the province there: for
		/// Invaders it retasks or spawns a unit, otherwise it only logs that the province is
		/// liberated.
		/// </summary>
		public static void DispatchInvestigation(Vector3 position)
		{
			string provKey = DataHelperProvince.GetProvinceKeyAtPositionExpensive(position);
			DataContainerOverworldProvinceBlueprint provBlueprint = DataMultiLinker<DataContainerOverworldProvinceBlueprint>.GetEntry(provKey);
			PersistentEntity provEnt = IDUtility.GetLinkedPersistentEntity(IDUtility.GetOverworldEntity(provKey));
			OverworldEntity nearest = GetNearestCombatUnit(position);
			Color colorWarning = DataHelperUI.GetFactionColor("ProvinceBorder", "Invaders");

			if (string.Equals(provEnt.faction.s, "Invaders"))
			{
				string ownPrefix = Txt.Get("ui_overworld", "log_ai_command_prefix");

				// With no aggressive unit in range, it falls back to spawning a squad from the
				// nearest eligible site.
				if (nearest == null)
					nearest = RequestInvestigationSquad(position, provBlueprint);

				if (nearest == null)
				{
					Debug.LogWarning("No bases able to respond to this request");
					return;
				}

				// The patrol origin is written to the blackboard before the message is queued, so
				// the call_for_help transition sees the new position.
				if (nearest.agentDataBlackboard.vectorData.ContainsKey("patrol_origin"))
					nearest.agentDataBlackboard.vectorData["patrol_origin"] = position;
				else
					nearest.agentDataBlackboard.vectorData.Add("patrol_origin", position);

				OverworldFSMUtil.QueueMessage(nearest, "call_for_help");
				CIViewOverworldLog.AddMessage("[aa]" + ownPrefix + ": [ff]" + provBlueprint.textName + " - " + Txt.Get("ui_overworld", "log_ai_command_loss_controlled"), true);
				Debug.LogWarning("Commander reaction posted | Nearest unit now patrolling: " + IDUtility.ToLog(nearest));
				return;
			}

			CIViewOverworldLog.AddMessage("[aa]" + Txt.Get("ui_overworld", "log_ai_command_prefix") + ": [ff]" + provBlueprint.textName + " - " + Txt.Get("ui_overworld", "log_ai_command_loss_liberated"), true);
			Debug.LogWarning("Commander reaction posted");
		}

		/// <summary>
		/// Picks the nearest Invaders site that is off cooldown and that at least one squad profile
		/// accepts by both distance and origin tags, then spawns that profile's squad at the site.
		/// </summary>
		public static OverworldEntity RequestInvestigationSquad(Vector3 position, DataContainerOverworldProvinceBlueprint provinceBlueprint)
		{
			OverworldEntity selectedSite = null;
			float distNearest = float.MaxValue;
			Vector3 currentPos2 = UtilityVector3.Flatten(position);

			ICollection<DataBlockInvestigationSquad> squadBlueprints = DataMultiLinker<DataBlockInvestigationSquad>.data.Values;
			Dictionary<string, bool> investigationSquadTags = null;

			foreach (var ent in overworldSites)
			{
				float dist = Vector3.Distance(currentPos2, ent.position.v);
				if (ent.hasReinforcementCooldown)
					continue;

				PersistentEntity persEnt = IDUtility.GetLinkedPersistentEntity(ent);
				if (persEnt == null)
				{
					Debug.LogWarning("Site has no persistent representation " + ent); // Likely a unit or stronghold
					continue;
				}

				if (!persEnt.hasFaction || !string.Equals(persEnt.faction.s, "Invaders"))
					continue;

				// A site counts only through a profile whose maximumDistance covers it and whose
				// originLocationTags match the site's tags; the squad tags come from that profile.
				foreach (var squadInfo in squadBlueprints)
				{
					float maxInvestigationDistance = squadInfo.maximumDistance;
					if (dist > maxInvestigationDistance)
						continue;

					HashSet<string> entityTags = ent.dataLinkOverworldEntityBlueprint.data.tagsProcessed;
					bool tagsMatchSite = OverworldSpawningUtility.VerifyTags(squadInfo.originLocationTags, entityTags);

					if (!tagsMatchSite)
						continue;

					// If several profiles match at the same distance, the last matching one
					// supplies investigationSquadTags.
					if (dist > distNearest)
						continue;

					distNearest = dist;
					selectedSite = ent;
					investigationSquadTags = squadInfo.investigationSquadTags;
				}
			}

			if (selectedSite == null)
				return null;

			string provKey = DataHelperProvince.GetProvinceKeyAtPositionExpensive(selectedSite.position.v);
			var provinceBlueprintFromSite = DataMultiLinker<DataContainerOverworldProvinceBlueprint>.GetEntry(provKey);
			if (provinceBlueprintFromSite == null)
			{
				Debug.LogError("Unable to locate province at positon " + selectedSite.position.v);
				return null;
			}

			// A matching profile whose investigationSquadTags is null leaves this null, and
			// nothing is spawned.
			if (investigationSquadTags == null)
			{
				Debug.LogError("No spawning tags were defined for this spawning profile / Data Error");
				return null;
			}

			OverworldEntity squad = OverworldSpawningUtility.CreateOverworldSquad(investigationSquadTags, selectedSite.position.v);

			if (squad != null)
			{
				// The site's cooldown comes from its blueprint's reenforcementDelay, or from
				// aiReinforcementCooldown when the blueprint data or spawning block is null. The
				// cooldown makes the site skipped by later requests.
				float reenforcementDelay = selectedSite.dataLinkOverworldEntityBlueprint.data?.spawningProcessed?.reenforcementDelay ?? DataShortcuts.overworld.aiReinforcementCooldown;
				selectedSite.ReplaceReinforcementCooldown(reenforcementDelay);
				squad.isResponseSquad = true;
				// Parenting the squad to its origin site links the response squad back to where it
				// came from.
				squad.ReplaceParent(selectedSite.id.id);
			}

			return squad;
		}
	}

	/// <summary>
	/// Processes transitions between states of agents
	/// </summary>
    public class OverworldFSMInit : ReactiveSystem<OverworldEntity>
    {
		public OverworldFSMInit(Contexts contexts) : base(contexts.overworld)
        { }

        protected override ICollector<OverworldEntity> GetTrigger(IContext<OverworldEntity> context)
        {
            // Reacts only when an AgentStateMachine component is added; later changes to it do not
            // retrigger this system.
            return context.CreateCollector(OverworldMatcher.AgentStateMachine.Added());
        }
        protected override bool Filter(OverworldEntity entity)
        {
			return !entity.isDestroyed;
        }
        protected override void Execute(List<OverworldEntity> entities)
        {
            for (int i = 0; i < entities.Count; i++)
            {
                OverworldEntity ent = entities[i];
                
				if (ent.hasAgentStateMachine)
				{
                    var fsm = ent.agentStateMachine;
                    if (fsm.stateMachine == null)
                    {
                        Debug.LogError("oop");
                    }

                    // Only a machine with no valid current state is moved to its starting state,
                    // so a machine that already has a state keeps it.
                    if (!FastFSM.IsValidID(fsm.currentStateId))
                    {
                        OverworldFSMUtil.TransitionToState(ent, fsm, fsm.stateMachine.StartingStateID);
                    }
				}
            }
        }
    }

	/// <summary>
	/// Processes messages stored in either temporary or persistent storage
	/// </summary>
    public class OverworldFSMProcessMessages : IExecuteSystem
    {
		OverworldContext overworld;

        public OverworldFSMProcessMessages(Contexts contexts)
        {
            overworld = contexts.overworld;
        }

		/// <summary>
		/// Returns false and leaves the agent unchanged if the entity is gone, if
		/// CheckIsMessageValid rejects the entity id and current stateGenId, if the FSM does not
		/// know the message name, or if the current state has no transition for it.
		/// </summary>
		bool ApplyMessage(StateMachineMessages.MessageInfo msgInfo)
		{
            var ent = IDUtility.GetOverworldEntity(msgInfo.entId);
            if (ent == null || !ent.hasAgentStateMachine)
                return false;

			var fsm = ent.agentStateMachine;
			var fastFSM = fsm.stateMachine;

			bool validEditPass = msgInfo.CheckIsMessageValid(ent.id.id, fsm.stateGenId);
			if (!validEditPass)
				return false;

			int msgId = fastFSM.MessageNameToId(msgInfo.msg);
			if (!FastFSM.IsValidID(msgId))
				return false;

			int newStateId = fastFSM.GetNextState(fsm.currentStateId, msgId);
			if (!FastFSM.IsValidID(newStateId))
				return false;

			OverworldFSMUtil.TransitionToState(ent, fsm, newStateId);
			return true;
		}

        public void Execute()
        {
			if (!overworld.hasStateMachineMessages)
				return;
			
			if (!overworld.hasSimulationTime)
				return;
			
			var data = overworld.stateMachineMessages;

			// messagesToAdd is staged first and then split, so the instant and timed lists are not
			// modified while they are being iterated below.
			foreach (var msg in data.messagesToAdd)
			{
				if (msg.cleanupFlag)
					continue;
				
				if (msg.IsTimedMessage)
				{
					data.messagesTimed.Add(msg);
				}
				else
				{
					data.messagesInstant.Add(msg);
				}
			}
			data.messagesToAdd.Clear();

			// Instant messages are applied in arrival order within the same frame, and the list is
			// emptied afterwards whether or not each one applied.
			foreach (var msg in data.messagesInstant)
			{
				if (msg.cleanupFlag)
					continue;
				
				ApplyMessage(msg);
			}
			data.messagesInstant.Clear();

			float simulationTime = overworld.simulationTime.f;
			// Each RemoveAt is followed by i-- so the element shifted into slot i is not skipped.
			for (int i = 0; i < data.messagesTimed.Count; i ++)
			{
				var msg = data.messagesTimed[i];
				if (msg.cleanupFlag)
				{
					data.messagesTimed.RemoveAt(i);
					i --;
					continue;
				}

				// A timed message waits until simulation time reaches its timestamp. For example,
				// one stamped 12 is held at time 10 and applied once time reaches 12 or more.
				if (msg.timestamp > simulationTime)
					continue;

				// The message is removed before it is applied, so it fires at most once even if
				// applying it fails.
				data.messagesTimed.RemoveAt(i);
				i --;

				ApplyMessage(msg);
			}
        }
    }

	/// <summary>
	/// When AI combat ends, notes the result and triggers additional AI behavior
	/// </summary>
    public class OverworldAIAlertSystem : ReactiveSystem<PersistentEntity>
    {
        PersistentContext persistent;
        OverworldContext overworld;

        public OverworldAIAlertSystem(Contexts contexts) : base(contexts.persistent)
        {
            persistent = contexts.persistent;
            overworld = contexts.overworld;
        }

        protected override ICollector<PersistentEntity> GetTrigger(IContext<PersistentEntity> context)
        {
            return context.CreateCollector(PersistentMatcher.CombatOutcomeAINotification.Added());
        }
        protected override bool Filter(PersistentEntity entity)
        {
            return entity.isEnabled;
        }
        /// <summary>
        /// The notification is read from the persistent context's unique component rather than from
        /// the collected entities, and is removed before any checks so it is handled once.
        /// </summary>
        protected override void Execute(List<PersistentEntity> entities)
        {
            var persistent = this.persistent;
            var notification = persistent.combatOutcomeAINotification;
            var outcome = notification.playerOutcome;

            var persEnt = IDUtility.GetPersistentEntity(notification.sitePersistentID);
            var overEnt = IDUtility.GetLinkedOverworldEntity(persEnt);

            persistent.RemoveCombatOutcomeAINotification();

            Debug.LogWarning("AI received combat outcome notification | Outcome: " + outcome + " | Overworld site: " + IDUtility.ToLog(overEnt) + " | Persistent site: " + IDUtility.ToLog(persEnt));

            if (overEnt == null || persEnt == null)
                return;

            var pos3 = overEnt.position.v;

            switch (outcome)
            {
                case CombatOutcome.Defeat:
                    // Only a player defeat at a site whose detection meter has reached 1 raises
                    // intel, with the site as both source and target.
                    if (overEnt.hasPlayerDetectionMeter && overEnt.playerDetectionMeter.detectionAmount >= 1f)
                    {
                        CommanderUtil.SendIntel("investigation_request", pos3, overEnt, overEnt);
                    }
                    break;
            }
        }
    }
}
