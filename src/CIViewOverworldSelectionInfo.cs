/*
 * Drives a single on-screen panel that describes whichever overworld entity is hovered or
 * selected. Selection and hover callbacks pass a persistent ID to OnEntityRefresh, which rebuilds
 * the whole panel. It resolves the persistent and overworld entities, tints the widgets from the
 * colours captured in Awake, picks one top holder and sums heights to place the holders and anchor
 * the background. It then builds the description text and, in developer mode, the debug tooltips.
 * The shared entityPersistentIDDisplayedLast lets hover-end and refresh-if-current calls check
 * whether the shown entity is still the one they refer to. SetLocation tweens the panel between
 * two positions when the event view fades it.
 */
using UnityEngine;
using Entitas;
using PhantomBrigade;
using PhantomBrigade.Data;
using PhantomBrigade.Data.UI;
using PhantomBrigade.Overworld;
using System.Collections.Generic;
using PhantomBrigade.Overworld.Components;
using System.Text;
using System;

public class CIViewOverworldSelectionInfo : CIView
{
	/// <summary>
	/// Registers the singleton and records each coloured widget's original colour at the same
	/// index. OnEntityRefresh takes its tints from these originals on every refresh, so hue shifts
	/// never build up across refreshes. widgetsColored must not grow after Awake, because
	/// OnEntityRefresh indexes colorsSource by the widget's position.
	/// </summary>
	protected override void Awake()
	{
		base.Awake();
		ins = this;

		// Clearing first keeps colorsSource one-to-one with widgetsColored if Awake runs more than
		// once.
		colorsSource.Clear();

		foreach (var widget in widgetsColored)
		{
			colorsSource.Add(widget.color);
		}
	}

	protected override void Start()
	{
		base.Start();

		// The inspect button only routes to OnInspect.
		buttonSelectedInspect.callbackOnClick = new UICallback(OnInspect);
	}

	/// <summary>
	/// Ignored when the view is not open. Otherwise the remembered ID is reset, so later hover-end
	/// or refresh-if-current calls that still carry the old ID do nothing until a new refresh shows
	/// something.
	/// </summary>
	public override void TryExit(System.Action callbackOnComplete = null)
	{
		if (!entered) { return; }
		base.TryExit(callbackOnComplete);
		entityPersistentIDDisplayedLast = IDUtility.invalidID;
	}

	/// <summary>
	/// A selected refresh turns on the selected-options holder, the "selected" header and, in
	/// developer mode, the debug info.
	/// </summary>
	public void OnEntitySelected(int entityPersistentIDSelected)
	{
		OnEntityRefresh(entityPersistentIDSelected, true);
	}

	public void OnEntityDeselect()
	{
		TryExit();
	}

	/// <summary>
	/// A hover replaces whatever is shown, including a selected entity, with the hovered entity in
	/// hovered mode.
	/// </summary>
	public void OnEntityHoverStart(int entityPersistentIDHovered)
	{
		OnEntityRefresh(entityPersistentIDHovered, false);
	}

	/// <summary>
	/// Example: the pointer moves from A to B. B's hover start has already displayed B, so A's
	/// hover end arrives with A != B and returns here.
	/// </summary>
	public void OnEntityHoverEnd(int entityPersistentIDHovered)
	{
		// If another entity is displayed, this info has already refreshed for the new hover entity, so ignore it
		if (entityPersistentIDDisplayedLast != entityPersistentIDHovered) { return; }

		OnEntityHoverEnd();
	}

	/// <summary>
	/// Returns the panel to the current selection after a hover ends. If an overworld entity is
	/// selected and has a linked persistent entity, that entity is shown again as selected;
	/// otherwise the panel closes.
	/// </summary>
	public void OnEntityHoverEnd()
	{
		var contextOverworld = Contexts.sharedInstance.overworld;

		if (contextOverworld.hasSelectedEntity)
		{
			var overworldEntity = contextOverworld.selectedEntity.id.GetOverworldEntity();
			var linkedPersistentEntity = overworldEntity.GetLinkedPersistentEntity();

			if (linkedPersistentEntity != null)
			{
				int persistentID = linkedPersistentEntity.id.id;
				OnEntitySelected(persistentID);
				return;
			}
		}

		TryExit();
	}

	/// <summary>
	/// When faded is true (the event view is open), the event fade holder is shown, the top context
	/// is hidden and the panel tweens to its alternate position. False reverses all three.
	/// </summary>
	public void OnFade(bool faded)
	{
		holderEventFade.SetActive(faded);
		holderTopContext.gameObject.SetActive(!faded);

		SetLocation(faded);
	}

	// Call to confirm whether the current view state uses the garrison holder
	public void OnEntityRefreshIfHostileGarrison()
	{
		var contextOverworld = Contexts.sharedInstance.overworld;

		// Only acts when the last refresh showed the garrison block and the panel is open. The
		// selected flag is not stored, so it is recomputed from the current selection before
		// refreshing the same ID.
		if (!targetCombatCapableLast || !IsEntered()) { return; }

		bool selected = false;
		if (contextOverworld.hasSelectedEntity)
		{
			var overworldEntity = contextOverworld.selectedEntity.id.GetOverworldEntity();
			var linkedPersistentEntity = overworldEntity.GetLinkedPersistentEntity();

			if (linkedPersistentEntity != null)
			{
				selected = linkedPersistentEntity.id.id == entityPersistentIDDisplayedLast;
			}
		}
		OnEntityRefresh(entityPersistentIDDisplayedLast, selected);
	}

	// Call to refresh the view if the specified entity is being displayed in selection view
	public void OnEntityRefreshIfCurrent(OverworldEntity entityOverworld)
	{
		// Resolves the overworld entity to its linked persistent ID and delegates. A null entity
		// or a missing link is ignored.
		if (!IsEntered() || entityOverworld == null) { return; }
		var entityPersistent = entityOverworld.GetLinkedPersistentEntity();
		if (entityPersistent == null) { return; }

		OnEntityRefreshIfCurrent(entityPersistent.id.id);
	}

	// Call to refresh the view if the specified entity is being displayed in selection view
	public void OnEntityRefreshIfCurrent(int entityPersistentID)
	{
		var contextOverworld = Contexts.sharedInstance.overworld;

		// An update for any entity other than the displayed one, or while the panel is closed,
		// must not replace the panel's content.
		if (entityPersistentIDDisplayedLast != entityPersistentID || !IsEntered())
		{
			return;
		}

		bool selected = false;
		if (contextOverworld.hasSelectedEntity)
		{
			var overworldEntity = contextOverworld.selectedEntity.id.GetOverworldEntity();
			var linkedPersistentEntity = overworldEntity.GetLinkedPersistentEntity();

			if (linkedPersistentEntity != null)
			{
				selected = linkedPersistentEntity.id.id == entityPersistentIDDisplayedLast;
			}
		}
		OnEntityRefresh(entityPersistentID, selected);
	}

	/// <summary>
	/// Rebuilds every part of the panel from scratch for one persistent ID. The selected flag
	/// decides the header text, the options holder and the debug info. It exits early, leaving the
	/// panel as it was, while the salvage debriefing is open, when the entities or the overworld
	/// blueprint are missing, or when there is no player base.
	/// </summary>
	public void OnEntityRefresh(int entityPersistentIDDisplayed, bool selected = false)
	{
		// While the salvage debriefing view is entered, the panel is neither opened nor updated.
		if (CIViewDebriefingSalvage.ins.IsEntered())
		{
			return;
		}

		var entityPersistent = entityPersistentIDDisplayed.GetPersistentEntity();
		var entityOverworld = entityPersistent.GetLinkedOverworldEntity();


		if (entityPersistent == null || entityOverworld == null || !entityOverworld.hasDataLinkOverworldEntityBlueprint)
		{
			Debug.LogWarning("Failed to get a valid persistent or overworld entity to refresh selection UI | " + entityPersistent.ToLog() + " | " + entityOverworld.ToLog());
			return;
		}

		// Checked after the entity validation but before TryEntry, so without a player base the
		// panel is not opened and keeps its previous content.
		if (IDUtility.playerBasePersistent == null) { return; }

		// The view is entered before it is filled in. OnFade then matches the fade holders and
		// position to whether the event view is currently open.
		TryEntry();

		OnFade(CIViewOverworldEvent.ins.IsEntered());

		var contextOverworld = Contexts.sharedInstance.overworld;

		// Recorded before any content is set. The hover-end and refresh-if-current methods compare
		// against it.
		entityPersistentIDDisplayedLast = entityPersistentIDDisplayed;

		TextUtility.GetOverworldEntityIdentificationText(entityOverworld, out var textName, out var textDescription);

		// An entity the player has not recognized shows a generic localized name and subtitle in
		// place of its identification text.
		labelMainHeader.text = entityOverworld.isPlayerRecognized ? textName : Txt.Get("ui_overworld", "selection_location_unknown_name");
		labelMainSubtitle.text = entityOverworld.isPlayerRecognized ? textDescription : Txt.Get("ui_overworld", "selection_location_unknown_description");

		string factionKey = entityPersistent.hasFaction ? entityPersistent.faction.s : null;
		bool friendly = CombatUIUtility.IsFactionFriendly(factionKey);
		bool combatCapable = entityPersistent.hasCombatUnits;

		// An entity with no faction gets colorNeutral. Otherwise the colour depends on both
		// friendliness and whether the entity has combat units.
		Color colorDefault = factionKey != null ? DataHelperUI.GetFactionColor("OverworldSelection", friendly, combatCapable) : colorNeutral;
		var hsbColorFaction = new HSBColor(colorDefault);

		string branchKey = null;
		var branch = default(DataContainerOverworldFactionBranch);

		var blueprint = entityOverworld.dataLinkOverworldEntityBlueprint.data;
		// The blueprint's processed description is used unless it is missing or whitespace. For an
		// unrecognized entity it is replaced below by the scan text.
		string descriptionMain = !string.IsNullOrWhiteSpace(blueprint.textDescProcessed?.s) ? blueprint.textDescProcessed.s : Txt.Get("ui_overworld", "selection_description_fallback");


		if (!entityOverworld.isPlayerRecognized)
		{
			descriptionMain = Txt.Get("ui_overworld", "text_description_scan");
		}


		// Apply color

		foreach (var widgetColored in widgetsColored)
		{
			// Finds the widget's position so its original colour can be read from the parallel
			// colorsSource list.
			int index = widgetsColored.IndexOf(widgetColored);
			Color colorSource = colorsSource[index];

			// Only the hue comes from the faction colour; saturation and brightness come from the
			// widget's original colour. Example without combat units: s 0.8 becomes Lerp(0.8, 0,
			// 0.9) = 0.08, and b 0.6 becomes Lerp(0.6, 0.1, 0.5) = 0.35, giving a dim, nearly grey
			// tint.
			var hsbColorCurrent = new HSBColor(colorSource);
			hsbColorCurrent.h = hsbColorFaction.h;

			if (!combatCapable)
			{
				hsbColorCurrent.s = Mathf.Lerp(hsbColorCurrent.s, 0f, 0.9f);
				hsbColorCurrent.b = Mathf.Lerp(hsbColorCurrent.b, 0.1f, 0.5f);
			}

			widgetColored.color = hsbColorCurrent.ToColor();
		}


		// Handle parts of the panel that don't depend on knowledge state at all

		int backgroundHeight = backgroundOffsetBase;
		int topOffsetContext = 0;
		int topContextHeight = holderTopMain.height;


		// Resupply available

		bool resupplyAvailable = OverworldUtility.IsResupplyAvailableAt(entityPersistent, entityOverworld);
		holderTopHomebase.gameObject.SetActive(resupplyAvailable);


		// Garrison info

		bool showGarrison = !friendly && entityOverworld.isPlayerRecognized && combatCapable && blueprint.scenariosProcessed != null && blueprint.scenariosProcessed.tags != null && blueprint.scenariosProcessed.tags.Count > 0;
		targetCombatCapableLast = showGarrison;

		holderTopGarrison.gameObject.SetActive(showGarrison);


		// Alt garrison info

		bool showAltGarrison = !showGarrison && !resupplyAvailable && !entityPersistent.isPlayerBase && entityOverworld.isPlayerRecognized;

		// For "garrison_hidden" sites the holder is hidden and its height is not added to the
		// layout.
		if (showAltGarrison && blueprint.tagsProcessed.Contains("garrison_hidden"))
		{
			showAltGarrison = false;
		}
		holderTopGarrisonSecondary.gameObject.SetActive(showAltGarrison);

		// Four cases from friendliness and combat units. Both empty cases, friendly or not, share
		// the same icon and texts.
		if (showAltGarrison)
		{
			if (friendly)
			{
				if (combatCapable)
				{
					spriteGarrisonSecondaryIcon.spriteName = "s_icon_l32_role_custom1";
					labelGarrisonSecondaryHeader.text = Txt.Get("ui_overworld", "selection_garrison_status_protected");
					labelGarrisonSecondaryHint.text = Txt.Get("ui_overworld", "selection_garrison_description_protected");
				}
				else
				{
					spriteGarrisonSecondaryIcon.spriteName = "s_icon_l32_role_custom21";
					labelGarrisonSecondaryHeader.text = Txt.Get("ui_overworld", "selection_garrison_status_empty");
					labelGarrisonSecondaryHint.text = Txt.Get("ui_overworld", "selection_garrison_description_empty");
				}
			}
			else
			{
				if (combatCapable)
				{
					spriteGarrisonSecondaryIcon.spriteName = "s_icon_l32_combat_type_elimination1";
					labelGarrisonSecondaryHeader.text = Txt.Get("ui_overworld", "selection_garrison_status_occupied");
					labelGarrisonSecondaryHint.text = Txt.Get("ui_overworld", "selection_garrison_description_occupied");
				}
				else
				{
					spriteGarrisonSecondaryIcon.spriteName = "s_icon_l32_role_custom21";
					labelGarrisonSecondaryHeader.text = Txt.Get("ui_overworld", "selection_garrison_status_empty");
					labelGarrisonSecondaryHint.text = Txt.Get("ui_overworld", "selection_garrison_description_empty");
				}
			}
		}


		// Objective

		bool showObjective = entityOverworld.isWarObjective || entityOverworld.hasBattleSite;
		spriteTopObjective.gameObject.SetActive(showObjective);
		spriteTopObjectiveBackground.height = textureLocationImage.height;


		// Header text

		labelTopContext.gameObject.SetActive(entityOverworld.hasBattleSite || entityOverworld.isWarObjective || entityOverworld.hasRecaptureProgress);

		if (labelTopContext.gameObject.activeSelf)
		{
			if (entityOverworld.hasBattleSite)
			{
				labelTopContext.text = Txt.Get("ui_overworld", "selection_description_objective");
			}
			else if (entityOverworld.isWarObjective)
			{
				labelTopContext.text = Txt.Get("ui_overworld", "selection_description_objective");
			}
			else if (entityOverworld.hasRecaptureProgress)
			{
				labelTopContext.text = Txt.Get("ui_overworld", "selection_description_recaptured");
			}
		}


		// Combat info

		if (showGarrison)
		{
			// The branch key comes from the entity's own faction branch, or else from its province
			// of origin blueprint. The branch name and description replace the unknown texts only
			// when the branch entry is found and its strings are non-empty.
			if (entityPersistent.hasFactionBranch)
			{
				branchKey = entityPersistent.factionBranch.s;
			}
			else if (entityPersistent.hasProvinceOfOrigin)
			{
				var provinceBlueprint = DataMultiLinker<DataContainerOverworldProvinceBlueprint>.GetEntry(entityPersistent.provinceOfOrigin.s);
				if (provinceBlueprint != null)
				{
					branchKey = provinceBlueprint.factionBranch;
				}
			}

			string branchName = Txt.Get("ui_overworld", "selection_branch_unknown_name");
			string branchDescription = Txt.Get("ui_overworld", "selection_branch_unknown_description");
			branch = DataMultiLinker<DataContainerOverworldFactionBranch>.GetEntry(branchKey);

			if (branch != null)
			{
				if (!string.IsNullOrEmpty(branch.textName))
				{
					branchName = branch.textName;
				}

				if (!string.IsNullOrEmpty(branch.textDesc))
				{
					branchDescription = branch.textDesc;
				}
			}

			// A missing level counts as 1.
			int levelRaw = entityPersistent.hasCombatUnitLevel ? entityPersistent.combatUnitLevel.i : 1;
			string scenarioLevelText = string.Format("[aa]{0} [ff]{1}", Txt.Get("ui_overworld", "selection_threat_prefix_level"), levelRaw);

			int threatRaw = entityPersistent.hasThreatRatingEscalated ? entityPersistent.threatRatingEscalated.f : 0;
			// Threat is scaled by 1 + 0.25 per level. Example: threat 100 at level 2 gives 100 ×
			// 1.5 = 150; with no level component the default level 1 gives 125.
			int threatRawModded = Mathf.RoundToInt(threatRaw * (1f + 0.25f * (levelRaw)));
			string scenarioThreatText = string.Format("[aa]{0} [ff]{1}", Txt.Get("ui_overworld", "selection_threat_prefix_rating"), threatRawModded);

			string garrisonDifficultyIconText = "s_icon_l32_confirm";
			string garrisonDifficultyText = "—";

			var persistentContext = Contexts.sharedInstance.persistent;
			float combatPower = persistentContext.hasPlayerCombatStats ? persistentContext.playerCombatStats.unitThreat : 0;
			// Garrison threat minus the player's unit threat, which is 0 when no stats exist. A
			// positive value means the garrison rates above the player.
			float threatComparison = threatRawModded - combatPower;

			// Levels are scanned in list order and the first one where the comparison is <= its
			// threshold wins; the last entry matches regardless and catches everything above.
			// Example: thresholds -50, 0, 50 with comparison 20 pick the third, and comparison 200
			// picks the last. A null or empty list keeps the default icon and dash.
			var thresholdList = DataShortcuts.overworld.threatComparisonLevelsSorted;

			if (thresholdList != null && thresholdList.Count > 0)
			{
				int threatComparisonLevelCount = thresholdList.Count;
				int threatComparisonLevelLast = threatComparisonLevelCount - 1;

				for (int j = 0; j < threatComparisonLevelCount; j++)
				{
					var threatComparisonLevel = thresholdList[j];
					float threatThreshold = threatComparisonLevel.threshold;

					bool lastAlwaysMatches = j == threatComparisonLevelLast;
					bool useFallback = lastAlwaysMatches || threatComparison <= threatThreshold;

					if (useFallback)
					{
						garrisonDifficultyIconText = threatComparisonLevel.icon;
						garrisonDifficultyText = string.Format("{0} ({1})", Txt.Get("ui_overworld", threatComparisonLevel.textName), Mathf.RoundToInt(threatComparison));
						break;
					}
				}
			}

			labelGarrisonBranch.text = branchName;
			labelGarrisonThreat.text = scenarioThreatText;
			labelGarrisonLevel.text = scenarioLevelText;

			spriteGarrisonDifficulty.spriteName = garrisonDifficultyIconText;

			// The branch tooltip is a prefix header followed by the branch description. The
			// difficulty tooltip header carries the level name and the rounded comparison from the
			// scan above.
			string tooltipBranchHeader = "[aa]" + Txt.Get("ui_overworld", "selection_branch_tooltip_prefix") + "[ff]\n\n";
			buttonTooltipBranch.tooltipContent = tooltipBranchHeader + branchDescription;
			buttonTooltipDifficulty.tooltipHeader = garrisonDifficultyText;
			buttonTooltipDifficulty.tooltipContent = Txt.Get("ui_overworld", "selection_difficulty_tooltip_text");


			// Reinforcements

			var listReinforcements = OverworldUtility.GetReinforcementProviderList(entityOverworld, true, false);
			bool showReinforcements = listReinforcements != null && listReinforcements.Count > 0;

			holderTopReinforcements.gameObject.SetActive(showReinforcements);

			if (showReinforcements)
			{
				// Reinforcement threat is shown as an addition to the garrison threat, with an
				// explicit plus sign.
				int reinforcementsThreat = OverworldUtility.GetReinforcementThreat(listReinforcements, true);

				string reinforcementCountText = string.Format("[aa]{0} [ff]{1}", Txt.Get("ui_overworld", "selection_contact_count_prefix"), listReinforcements.Count);
				string reinforcementThreatText = string.Format("[aa]{0} [ff]+{1}", Txt.Get("ui_overworld", "selection_threat_prefix_rating"), reinforcementsThreat);

				labelReinforcementsCount.text = reinforcementCountText;
				labelReinforcementsThreat.text = reinforcementThreatText;
			}


			// Adjust layout

			topContextHeight += holderTopGarrison.height;
			backgroundHeight += holderTopGarrison.height;
			topOffsetContext += holderTopGarrison.height;
		}
		else if (resupplyAvailable)
		{
			topContextHeight += holderTopHomebase.height;
			backgroundHeight += holderTopHomebase.height;
			topOffsetContext += holderTopHomebase.height;
		}
		else if (showAltGarrison)
		{
			topContextHeight += holderTopGarrisonSecondary.height;
			backgroundHeight += holderTopGarrisonSecondary.height;
			topOffsetContext += holderTopGarrisonSecondary.height;
		}
		else
		{
			topContextHeight -= 24;
			topOffsetContext -= 24;
			backgroundHeight -= 24;
		}

		// Update location state

		bool showContextOutdated = !friendly && !entityOverworld.isInPlayerVisionRange && entityOverworld.isMovable;
		buttonContextOutdated.gameObject.SetActive(showContextOutdated);


		// Location effects

		var effectsOnEntry = DataShortcuts.overworld.entityEffectsOnEntry ? blueprint.interactionEffectsProcessed?.effectsOnEntry : null;
		bool showLocationEffects = effectsOnEntry != null && effectsOnEntry.Count > 0;

		var effectsOverTime = DataShortcuts.overworld.entityEffectsOverTime ? blueprint.interactionEffectsProcessed?.effectsOverTime : null;
		bool showLocationRepeatingEffects = effectsOverTime != null && effectsOverTime.Count > 0;

		// Dev info

		bool showDevInfo = selected && DataShortcuts.debug.developerMode;

		if (holderDevInfo.gameObject.activeSelf != showDevInfo)
		{
			holderDevInfo.gameObject.SetActive(showDevInfo);
		}

		if (showDevInfo)
		{
			// Lists each memory key with its value formatted as "0.##". An extra blank line goes
			// before every fourth entry after the first group. Example: with six entries, the
			// blank line comes before the fifth.
			bool eventMemoryValid = entityPersistent.hasEventMemory && entityPersistent.eventMemory.s.Count > 0;
			if (buttonDevInfoMemory.gameObject.activeSelf != eventMemoryValid)
			{
				buttonDevInfoMemory.gameObject.SetActive(eventMemoryValid);
			}

			if (eventMemoryValid)
			{
				sb.Clear();

				int counter = 0;
				foreach (var kvp in entityPersistent.eventMemory.s)
				{
					if (counter > 0 && counter % 4 == 0)
					{
						sb.Append("\n");
					}

					sb.Append("\n[aa]— ");
					sb.Append(kvp.Key);
					sb.Append(": [ff]");
					sb.Append(kvp.Value.ToString("0.##"));

					counter += 1;
				}

				buttonDevInfoMemory.tooltipContent = sb.ToString();
			}

			bool rewardDataValid = blueprint.rewardsProcessed != null && blueprint.rewardsProcessed.blocks != null && blueprint.rewardsProcessed.blocks.Count > 0;
			if (buttonDevInfoReward.gameObject.activeSelf != rewardDataValid)
			{
				buttonDevInfoReward.gameObject.SetActive(rewardDataValid);
			}

			// The reward button sits at the memory button's height, or 32 above it when the memory
			// button is visible. Its tooltip offset is lowered to match.
			if (rewardDataValid)
			{
				float rewardButtonPosY = buttonDevInfoMemory.transform.localPosition.y;
				
				if (eventMemoryValid)
				{
					rewardButtonPosY += 32f;
				}

				buttonDevInfoReward.transform.SetPositionLocalY(rewardButtonPosY);
				buttonDevInfoReward.tooltipOffset = new Vector3(buttonDevInfoReward.tooltipOffset.x, eventMemoryValid ? -96 : -64, 0f);

				sb.Clear();

				// Triggers that are null or have no rewards are skipped. Victory and defeat
				// qualifiers can both be appended to the same header, and each reward key is
				// followed by its multiplier value.
				if (blueprint.rewardsProcessed.triggersAfterCombat != null && blueprint.rewardsProcessed.triggersAfterCombat.Count > 0)
				{
					foreach (var trigger in blueprint.rewardsProcessed.triggersAfterCombat)
					{
						if (trigger == null || trigger.rewards == null || trigger.rewards.Count == 0)
						{
							continue;
						}

						if (sb.Length > 0)
						{
							sb.Append("\n\n");
						}

						sb.Append("After combat");

						if (trigger.outcomeVictory)
						{
							if (trigger.caseEarly && trigger.caseTotal)
							{
								sb.Append(" / Any victory");
							}
							else if (trigger.caseEarly)
							{
								sb.Append(" / Early/retreat victory");
							}
							else if (trigger.caseTotal)
							{
								sb.Append(" / Total victory");
							}
						}

						if (trigger.outcomeDefeat)
						{
							if (trigger.caseEarly && trigger.caseTotal)
							{
								sb.Append(" / Any defeat");
							}
							else if (trigger.caseEarly)
							{
								sb.Append(" / Early/retreat defeat");
							}
							else if (trigger.caseTotal)
							{
								sb.Append(" / Total defeat");
							}
						}

						foreach (var pair in trigger.rewards)
						{
							sb.Append("\n[aa]— [ff]");
							sb.Append(pair.Key);
							sb.Append("[aa]: X[ff]");
							sb.Append(pair.Value);
						}
					}
				}

				// Each non-empty drop table becomes its own paragraph. Options are numbered only
				// when a table has more than one entry, and null entries are skipped. Categories
				// print in the order resources, parts, subsystems, workshop, or " empty" when none
				// has content.
				foreach (var kvp in blueprint.rewardsProcessed.blocks)
				{
					var block = kvp.Value;

					if (block == null || block.Count == 0)
					{
						continue;
					}

					if (sb.Length > 0)
					{
						sb.Append("\n\n");
					}

					sb.Append("[aa]Drop table [ff]");
					sb.Append(kvp.Key);

					for (int i = 0, iCount = block.Count; i < iCount; i++)
					{
						var reward = block[i];

						if (reward != null)
						{
							if (iCount > 1)
							{
								sb.Append("\nOption [aa]");
								sb.Append(i + 1);
							}

							sb.Append(":[ff]");

							bool partsScenarioRewardValid = reward.parts != null && reward.parts.Count > 0;
							bool subsystemsScenarioRewardValid = reward.subsystems != null && reward.subsystems.Count > 0;
							bool resourcesScenarioRewardValid = reward.resources != null && reward.resources.Count > 0;
							bool workshopScenarioRewardValid = reward.projects != null && reward.projects.Count > 0;

							if (!(partsScenarioRewardValid || subsystemsScenarioRewardValid || resourcesScenarioRewardValid || workshopScenarioRewardValid))
							{
								sb.Append(" empty");
							}
							else
							{
								if (resourcesScenarioRewardValid)
								{
									sb.Append("\n[aa]— Resources:");

									foreach (var rewardPair in reward.resources)
									{
										sb.Append("\n[aa]    [ff]");
										sb.Append(rewardPair.Key);
										sb.Append(": ");
										var rewardResource = rewardPair.Value;
										
										// A range is printed only when the amount is random and
										// the bounds differ. Example: min 2 and max 5 with random
										// set prints "2-5"; otherwise only "2".
										if (rewardResource.amountRandom && rewardResource.amountMax != rewardResource.amountMin)
										{
											sb.Append(rewardResource.amountMin);
											sb.Append("-");
											sb.Append(rewardResource.amountMax);
										}
										else
										{
											sb.Append(rewardResource.amountMin);
										}
									}
								}

								if (partsScenarioRewardValid)
								{
									sb.Append("\n[aa]— Parts:");

									foreach (var part in reward.parts)
									{
										sb.Append("\n    ");
										sb.Append(part.ToStringExpanded());
									}
								}

								if (subsystemsScenarioRewardValid)
								{
									sb.Append("\n[aa]— Subsystems:");

									foreach (var subsystem in reward.subsystems)
									{
										sb.Append("\n    ");
										sb.Append(subsystem.ToStringExpanded());
									}
								}

								if (workshopScenarioRewardValid)
								{
									sb.Append("\n[aa]— Workshop:");

									foreach (var workshop in reward.projects)
									{
										sb.Append("\n    ");
										sb.Append(workshop.ToStringExpanded());
									}
								}
							}
						}
					}
				}

				buttonDevInfoReward.tooltipContent = sb.ToString();
			}

			sb.Clear();

			// Both IDs are shown so the overworld entity and the persistent entity can be matched
			// to each other.
			sb.Append("[aa]O-ID / P-ID / Internal name\n[ff]");
			sb.Append(entityOverworld.id.id);
			sb.Append(" / ");
			sb.Append(entityPersistent.id.id);
			sb.Append(" / ");
			sb.Append(entityOverworld.nameInternal.s);

			var identification = entityOverworld.objectIdentification;
			sb.Append("\n\n[aa]Name index / serial[ff]\n");
			sb.Append(identification.nameIndex);
			sb.Append(" / ");
			sb.Append(identification.nameSerial);

			sb.Append("\n\n[aa]Blueprint\n[ff]");
			sb.Append(entityOverworld.hasDataKeyOverworldEntityBlueprint ? entityOverworld.dataKeyOverworldEntityBlueprint.s : "—");

			sb.Append("\n\n[aa]Branch\n[ff]");
			sb.Append(entityPersistent.hasFactionBranch ? entityPersistent.factionBranch.s : "—");

			sb.Append("\n\n[aa]Faction, garrison\n[ff]");
			sb.Append(entityPersistent.hasFaction ? entityPersistent.faction.s : "—");
			sb.Append(", ");
			sb.Append(entityPersistent.hasCombatUnits ? "defended" : "empty");

			int levelDev = entityPersistent.hasCombatUnitLevel ? entityPersistent.combatUnitLevel.i : 1;
			int threatBase = entityPersistent.hasThreatRatingBase ? entityPersistent.threatRatingBase.f : 0;
			int threatEscalated = entityPersistent.hasThreatRatingEscalated ? entityPersistent.threatRatingEscalated.f : 0;
			// Uses the same leveled formula as the garrison block, so the debug figure matches the
			// threat the player sees.
			int threatAfterLevel = Mathf.RoundToInt(threatEscalated * (1f + 0.25f * levelDev));

			sb.Append("\n\n[aa]Threat (base / escalated / leveled)\n[ff]");
			sb.Append(threatBase);
			sb.Append(" / ");
			sb.Append(threatEscalated);
			sb.Append(" / ");
			sb.Append(threatAfterLevel);

			// Unit sources without tags or groups are skipped. Groups are numbered from 1,
			// counting only non-null groups, and the switch prints detail by concrete group type;
			// any other type gets its index only.
			if (blueprint.scenarioUnitsProcessed != null && blueprint.scenarioUnitsProcessed.Count > 0)
			{
				foreach (var unitsSource in blueprint.scenarioUnitsProcessed)
				{
					// Conditions checked during spawning
					if (unitsSource.tags == null || unitsSource.tags.Count == 0 || unitsSource.unitGroups == null || unitsSource.unitGroups.Count == 0)
					{
						continue;
					}

					sb.Append("\n\n[aa]Units embedded - " + (unitsSource.step ? "step" : "state") + "[ff]");
					// Square brackets are replaced with spaces so they are not read as colour
					// markup.
					sb.Append(unitsSource.tags.ToStringFormatted(false).Replace('[', ' ').Replace(']', ' '));

					int unitGroupIndex = 1;
					foreach (var unitGroup in unitsSource.unitGroups)
					{
						if (unitGroup == null)
						{
							continue;
						}

						sb.Append("\n[aa]— ");
						sb.Append(unitGroupIndex);
						sb.Append(", ");

						switch (unitGroup)
						{
							case DataBlockScenarioUnitGroupFilter unitGroupTyped:
								sb.Append("Tag filtered squad: [ff]\n");
								sb.Append(unitGroupTyped.tags.ToStringFormattedFilter(true, true, "       "));
								break;

							case DataBlockScenarioUnitGroupLink unitGroupTyped:
								sb.Append("Exact squad: [ff]");
								sb.Append(unitGroupTyped.key);
								break;

							case DataBlockScenarioUnitGroupEmbedded unitGroupTyped:
								sb.Append("Embedded squad: [ff]");
								sb.Append(unitGroupTyped.units.Count);
								break;
						}

						unitGroupIndex++;
					}
				}
			}

			if (showLocationEffects)
			{
				sb.Append("\n\n[aa]Effects on entry:[ff]");

				foreach (var effectKey in effectsOnEntry)
				{
					sb.Append("\n[aa]— ");
					sb.Append(effectKey);
					sb.Append("[ff]");
				}
			}

			if (showLocationRepeatingEffects)
			{
				sb.Append("\n\n[aa]Effects on entry:[ff]");

				foreach (var effectKey in effectsOverTime)
				{
					sb.Append("\n[aa]— ");
					sb.Append(effectKey);
					sb.Append("[ff]");
				}
			}

			// Lists each scenario available to the site with its area count. Keys whose scenario
			// entry is not found are skipped.
			if (showGarrison && blueprint.scenariosProcessed != null && blueprint.scenariosProcessed.tags != null && blueprint.scenariosProcessed.tags.Count > 0)
			{
				var scenarioKeys = ScenarioUtility.GetScenarioKeysFromSite(blueprint, true);

				if (scenarioKeys.Count > 0)
				{
					for (int i = 0; i < scenarioKeys.Count; i++)
					{
						string scenarioKey = scenarioKeys[i];
						var scenario = DataMultiLinker<DataContainerScenario>.GetEntry(scenarioKey, false);

						if (scenario != null)
						{
							var keys = ScenarioUtility.GetAreaKeysFromSiteAndScenario(blueprint, scenario);

							sb.Append("\n\n[aa]Scenario [ff]");
							sb.Append(scenarioKey);
							sb.Append("[aa] - ");
							sb.Append(keys.Count);
							sb.Append(" areas: \n[ff]");
							sb.Append(keys.ToStringFormatted(true, null, true, "- "));
						}
					}
				}
			}

			buttonDevInfo.tooltipContent = sb.ToString();
		}


		// Secondary info box

		bool isPlayerBase = PhantomBrigade.IDUtility.playerBaseOverworld == entityOverworld;

		string descriptionDisplayedBase;

		// The early-squad case is the player base whose asset name contains the marker text. It
		// later overrides the description, header, subtitle and image.
		bool earlySquadInCam = isPlayerBase && entityOverworld.hasAsset && entityOverworld.asset.s.Contains("Squad_MobileBase_Early");


		// The player base shows the plain main description. Other entities get a composite built
		// in order: recovery time, location effects, escalation, then the main description in
		// grey. Each section is preceded by a blank line only when text already exists.
		if (isPlayerBase)
		{
			descriptionDisplayedBase = descriptionMain;
		}
		else
		{
			sb.Clear();
			
			if (entityOverworld.isInPlayerVisionRange && entityOverworld.isPlayerRecognized && entityOverworld.hasRecoveryCooldown)
			{
				if (sb.Length > 0)
				{
					sb.Append("\n\n");
				}

				sb.Append(Txt.Get("ui_overworld", "description_recovering") + "\n");
				sb.Append("[b]" + OverworldTimeUtility.GetReadableTime(entityOverworld.recoveryCooldown.f) + "[/b]");
			}

			// The effects header colour depends on friendliness, and the effect lines follow it.
			// Both are closed by the reset tags appended after the effect loops.
			if (showLocationEffects || showLocationRepeatingEffects)
			{
				if (sb.Length > 0)
				{
					sb.Append("\n\n");
				}

				sb.Append("[cc]");

				if (!friendly)
				{
					sb.Append("[ff8888]");
					sb.Append(Txt.Get("ui_overworld", "description_effects_unlock"));
				}
				else
				{
					sb.Append("[79d1ff]");
					sb.Append(Txt.Get("ui_overworld", "description_effects_available"));
				}

				sb.Append(":[ff]");
			}

			if (showLocationEffects)
			{
				foreach (var effectKey in effectsOnEntry)
				{
					sb.Append("\n[aa]— [b]");

					// Known effect keys map to localized lines; any other key prints "?".
					if (effectKey == "WorkshopSpeed")
					{
						sb.Append(Txt.Get("ui_overworld", "description_effects_workshop_speed"));
					}
					else if (effectKey == "UnitRepairCost")
					{
						sb.Append(Txt.Get("ui_overworld", "description_effects_repair_cost"));
					}
					else if (effectKey == "UnitRepairSpeed")
					{
						sb.Append(Txt.Get("ui_overworld", "description_effects_repair_speed"));
					}
					else
					{
						sb.Append("?");
					}

					sb.Append("[/b]");
				}
			}

			if (showLocationRepeatingEffects)
			{
				foreach (var effectKey in effectsOverTime)
				{
					sb.Append("\n[aa]— [b]");

					if (effectKey == "RepairJuice")
					{
						sb.Append(Txt.Get("ui_overworld", "description_effects_repair_replenish"));
					}
					else if (effectKey == "Battery")
					{
						sb.Append(Txt.Get("ui_overworld", "description_effects_battery_replenish"));
					}
					else
					{
						sb.Append("?");
					}

					sb.Append("[/b]");
				}
			}

			if (showLocationEffects || showLocationRepeatingEffects)
			{
				sb.Append("[-][ff]");
			}

			// Only hostile sites with escalation data get this block. The base gain applies
			// everywhere. When the site's province of origin is the province at war, the gain is
			// multiplied and the war score values apply, with damage scaled by the objective or
			// the non-objective multiplier. Example: gain 10 with war multiplier 2 gives 20.
			if (!friendly && blueprint.escalationProcessed != null)
			{
				var escalationData = blueprint.escalationProcessed;

				float escalationGain = escalationData.escalationGain;
				float damageDealt = 0f;
				float damageRestored = 0f;

				var provinceTarget = IDUtility.GetPersistentEntity(entityPersistent.hasProvinceOfOrigin ? entityPersistent.provinceOfOrigin.s : null);

				if (provinceTarget != null && contextOverworld.hasProvinceAtWar && contextOverworld.provinceAtWar.persistentID == provinceTarget.id.id)
				{
					escalationGain *= escalationData.escalationGainWarMultiplier;

					damageRestored = escalationData.warScoreRestored; 
					damageDealt = escalationData.warScoreDealt;

					if (entityOverworld.isWarObjective)
					{
						damageDealt *= DataShortcuts.escalation.enemyWarScoreDamageFromObjectives;
					}
					else
					{
						damageDealt *= DataShortcuts.escalation.enemyWarScoreDamageFromOthers;
					}
				}

				// Each line appears only for a positive value, and the whole block appears only if
				// at least one line does. Values print as whole numbers ("F0").
				bool dataEscalationGain = escalationGain > 0f;
				bool dataWarScoreDamage = damageDealt > 0f;
				bool dataWarScoreRestored = damageRestored > 0f;

				if (dataEscalationGain || dataWarScoreDamage || dataWarScoreRestored)
				{
					if (sb.Length > 0)
					{
						sb.Append("\n\n");
					}

					sb.Append("[7ebeff]");
					sb.Append(Txt.Get("ui_combat", "end_header_victory_total"));
					sb.Append(": ");

					if (dataEscalationGain)
					{
						sb.Append("\n+[b]");
						sb.Append(escalationGain.ToString("F0"));
						sb.Append("[/b][aa] — ");
						sb.Append(Txt.Get("ui_difficulty_settings", "overworld_rate_escalation_increase__header"));
						sb.Append("[ff]");
					}

					if (dataWarScoreRestored)
					{
						sb.Append("\n+[b]");
						sb.Append(damageRestored.ToString("F0"));
						sb.Append("[/b][aa] — ");
						sb.Append(Txt.Get("ui_overworld", "province_state_war_score_player_header"));
						sb.Append("[ff]");
					}

					if (dataWarScoreDamage)
					{
						sb.Append("\n−[b]");
						sb.Append(damageDealt.ToString("F0"));
						sb.Append("[/b][aa] — ");
						sb.Append(Txt.Get("ui_overworld", "province_state_war_score_enemy_header"));
						sb.Append("[ff]");
					}

					sb.Append("[-]");
				}
			}

			// The main description always comes last, after a blank line if anything precedes it.
			if (sb.Length > 0)
			{
				sb.Append("\n\n");
			}

			sb.Append("[aa]");
			sb.Append(descriptionMain);
			sb.Append("[-]");
			descriptionDisplayedBase = sb.ToString();
		}


		// Apply early mission unique info to the overworld view

		if (earlySquadInCam)
		{
			descriptionDisplayedBase = Txt.Get("ui_overworld", "selection_early_description");
			labelMainHeader.text = Txt.Get("ui_overworld", "selection_early_squad");
			labelMainSubtitle.text = Txt.Get("ui_overworld", "selection_early_mech_count");
		}


		// Main description

		labelDescription.text = descriptionDisplayedBase;
		labelContext.text = Txt.Get("ui_overworld", selected ? "selection_header_selected" : "selection_header_hovered");


		// Texture and site icon

		bool iconFieldShown = entityOverworld.isPlayerKnown && entityOverworld.isPlayerRecognized;

		if (iconFieldShown)
		{
			string texturePath = blueprint.imageProcessed;

			if (earlySquadInCam)
			{
				texturePath = "t_world_crop_mt2";
			}

			var textureDisplayed = TextureManager.GetTexture("overworldEntities", texturePath);

			if (textureDisplayed == null)
			{
				iconFieldShown = false;
			}
			else
			{
				// Assignments are guarded so an unchanged texture or sprite is not reassigned.
				// MakePixelPerfect runs only when the icon actually changes.
				if (textureLocationImage.mainTexture != textureDisplayed)
				{
					textureLocationImage.mainTexture = textureDisplayed;
				}

				// Falls back to a generic site icon when the blueprint has none.
				string iconExpected = !string.IsNullOrEmpty(blueprint.iconProcessed) ? blueprint.iconProcessed : "s_icon_overlay_type_site0";

				if (spriteIcon.spriteName != iconExpected)
				{
					spriteIcon.spriteName = iconExpected;
					spriteIcon.MakePixelPerfect();
				}
			}
		}

		if (textureLocationImage.gameObject.activeSelf != iconFieldShown)
		{
			textureLocationImage.gameObject.SetActive(iconFieldShown);
		}

		if (spriteIcon.gameObject.activeSelf != iconFieldShown)
		{
			spriteIcon.gameObject.SetActive(iconFieldShown);
		}


		// The image height grows the background and the top context but not topOffsetContext, so
		// the main holder's position is unaffected by the image.
		if (iconFieldShown)
		{
			backgroundHeight += textureLocationImage.height;
			topContextHeight += textureLocationImage.height;
		}


		// Background

		spriteBackground.topAnchor.Set(labelDescription.transform, 1f, backgroundHeight);
		spriteEventFade.topAnchor.Set(labelDescription.transform, 1f, backgroundHeight + 8);


		// Reposition holders

		holderTopContext.transform.localPosition = Vector3.up * topContextHeight;
		holderTopMain.transform.localPosition = Vector3.up * topOffsetContext;


		// Others

		holderSelectedOptions.gameObject.SetActive(selected);
	}

	private void OnInspect()
	{
		Debug.LogWarning("Inspection is not implemented at the moment");
	}

	/// <summary>
	/// Flips the panel between its normal and alternate positions.
	/// </summary>
	public void ToggleLocation()
	{
		SetLocation(!alternateLocationUsed);
	}

	/// <summary>
	/// Does nothing when already in the requested state. The tween starts from the current
	/// position, so an interrupted move continues smoothly. The faded target is shifted down by the
	/// description height. Any running tween is cancelled so two updates do not fight, and the 0.5
	/// s ease ignores time scale so it still runs when game time is scaled or paused.
	/// </summary>
	public void SetLocation(bool alternateLocationUsed)
	{
		if (this.alternateLocationUsed == alternateLocationUsed)
		{
			return;
		}

		this.alternateLocationUsed = alternateLocationUsed;

		shiftPosFrom = holderOffset.localPosition;

		if (alternateLocationUsed)
		{
			shiftPosTo = holderOffsetPosFaded + Vector3.down * labelDescription.height;
		}
		else
		{
			shiftPosTo = holderOffsetPosNormal;
		}

		LeanTween.cancelIfTweening(holderOffset.gameObject);
		var descr = LeanTween.value(holderOffset.gameObject, 0f, 1f, 0.5f);
		descr.setEase(LeanTweenType.easeInOutSine);
		descr.setOnUpdate(OnShiftAnimation);
		descr.setIgnoreTimeScale(true);
	}

	/// <summary>
	/// Receives the tween's 0 to 1 progress and interpolates between the endpoints captured in
	/// SetLocation.
	/// </summary>
	private void OnShiftAnimation(float time)
	{
		holderOffset.localPosition = Vector3.Lerp(shiftPosFrom, shiftPosTo, time);
	}

	/// <summary>
	/// Set in Awake; other code reaches the panel through it.
	/// </summary>
	public static CIViewOverworldSelectionInfo ins;
	public Transform holderOffset;
	public GameObject holderEventFade;
	public UISprite spriteEventFade;
	public UIWidget holderTopContext;
	public UIWidget holderTopMain;
	public UIWidget holderTopGarrison;
	public UIWidget holderTopReinforcements;
	public UIWidget holderTopHomebase;
	public UIWidget holderTopGarrisonSecondary;
	public GameObject buttonContextOutdated;
	public UILabel labelContext;
	public Color colorBackgroundContextSelected;
	public Color colorBackgroundContextHovered;
	public Color colorBackgroundContextEvent;
	public List<UIWidget> widgetsBackgroundContext;
	public GameObject holderDevInfo;
	public CIButton buttonDevInfo;
	public CIButton buttonDevInfoMemory;
	public CIButton buttonDevInfoReward;

	public CIButton buttonTooltipDifficulty;
	public CIButton buttonTooltipBranch;

	/// <summary>
	/// Original widget colours captured in Awake, parallel to widgetsColored.
	/// </summary>
	private List<Color> colorsSource = new List<Color>();
	public Color colorNeutral = Color.gray.WithAlpha(1f);

	public UISprite spriteTopObjective;
	public UISprite spriteTopObjectiveBackground;
	public UISprite spriteTopFill;
	public UILabel labelTopContext;

	public UILabel labelMainHeader;
	public UILabel labelMainSubtitle;

	public UITexture textureLocationImage;
	public UISprite spriteIcon;

	public UILabel labelGarrisonBranch;
	public UILabel labelGarrisonLevel;
	public UILabel labelGarrisonThreat;
	public UISprite spriteGarrisonDifficulty;

	public UILabel labelGarrisonSecondaryHint;
	public UILabel labelGarrisonSecondaryHeader;
	public UISprite spriteGarrisonSecondaryIcon;

	public UILabel labelReinforcementsThreat;
	public UILabel labelReinforcementsCount;

	public UILabel labelDescription;
	public Transform holderSelectedOptions;
	public CIButton buttonSelectedInspect;

	public List<UIWidget> widgetsColored;

	public UISprite spriteBackground;

	public int topOffsetCombat = 56;
	public int contextOffsetBase = 0;
	/// <summary>
	/// The starting background height offset before any holder or image heights are added.
	/// </summary>
	public int backgroundOffsetBase = 64;
	public int topOffsetBase = -32;
	/// <summary>
	/// True when the last refresh showed the hostile garrison block; gates
	/// OnEntityRefreshIfHostileGarrison.
	/// </summary>
	private bool targetCombatCapableLast;
	private bool offsetActive = false;
	/// <summary>
	/// Persistent ID currently shown. It is reset to the invalid ID on exit.
	/// </summary>
	private int entityPersistentIDDisplayedLast = IDUtility.invalidID;
	/// <summary>
	/// One builder reused for the debug tooltips and the description. It is cleared before each
	/// use.
	/// </summary>
	private StringBuilder sb = new StringBuilder();

	private const string textLocationPrefix = "[-] ";
	private const string tagPrefixScenarioType = "type_";
	private const string tagPrefixScenarioDifficulty = "difficulty_";
	private const string tagPrefixScenarioContext = "context_";

	/// <summary>
	/// True only when the singleton exists and the application is playing.
	/// </summary>
	private static bool IsSafe()
    {
        return ins != null && Application.isPlaying;
    }

    /// <summary>
    /// Panel positions used by SetLocation. The faded position is further lowered by the
    /// description label height.
    /// </summary>
    public Vector3 holderOffsetPosNormal;
    public Vector3 holderOffsetPosFaded;

	/// <summary>
	/// Current target state; compared in SetLocation to skip redundant tweens.
	/// </summary>
	private bool alternateLocationUsed;
	/// <summary>
	/// Tween endpoints shared between SetLocation and OnShiftAnimation.
	/// </summary>
	private Vector3 shiftPosFrom;
	private Vector3 shiftPosTo;
}
