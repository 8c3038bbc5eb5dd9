/*
 * Builds a tabletop preview of the current combat scenario from persistent setup data. It draws a
 * cone for the player spawn and for highlighted spawns, spheres for unit composites declared in
 * step functions, vertical lines or cones for allocated unit groups, and discs or rectangles for
 * state locations. Markers for the current step go under holderMain at their area positions, while
 * groups from other steps and from states are queued one after another under holderNeighborhood.
 * Each marker is made by InstantiateElement and then one Configure method, which first hides every
 * shape through ConfigureInstance and then enables only its own. Finally holderMain is lifted by
 * the area bounds and the heightmap mesh is rebuilt.
 */
using System.Collections.Generic;
using UnityEngine;
using PhantomBrigade;
using PhantomBrigade.Data;
using PhantomBrigade.Game;
using PhantomBrigade.Functions;

public class HQHelperBriefingTable : MonoBehaviour
{
	public float coneRadius = 3f;
	public float coneLength = 12f;
	public float spawnLineLength = 6f;
	public float spawnLineSeparation = 6f;
	/// <summary>
	/// When true, unit groups skip per-unit lines and are always drawn as a single cone by the
	/// fallback at the end of ProcessUnitGroupSlots.
	/// </summary>
	public bool showUnitGroupsCollapsed;

	/// <summary>
	/// Light ranges handed to ConfigureInstance, one per marker kind.
	/// </summary>
	public float radiusLightUnitLine = 0.2f;
	public float radiusLightUnitGeneric = 0.25f; 
	public float radiusLightLocationState = 0.25f; 
	public float radiusLightLocationRetreat = 0.25f; 
	public float radiusLightUnitComposite = 0.75f; 

	public ProceduralMeshHeightmap meshGenerator;
	public Transform holderMain;
	public Transform holderNeighborhood;
	/// <summary>
	/// Added to every marker position before it is placed.
	/// </summary>
	public Vector3 offsetVertical;
	/// <summary>
	/// Neighborhood layout: baseUnitGroupNeighborhood is the starting point,
	/// offsetUnitSpawnNeighborhood the step between unit lines of one group, and
	/// offsetUnitGroupNeighborhood the extra gap after each group.
	/// </summary>
	public Vector3 offsetUnitGroupNeighborhood;
	public Vector3 offsetUnitSpawnNeighborhood;
	public Vector3 baseUnitGroupNeighborhood;

	[Space(4)]
	[ColorUsage(true, true)] public Color colorShapeUnitSquad;
	[ColorUsage(false, false)] public Color colorLightUnitSquad; 
	
	[Space(4)]
	[ColorUsage(true, true)] public Color colorShapeUnitGroupFriendly;
	[ColorUsage(false, false)] public Color colorLightUnitGroupFriendly;

	[Space(4)] 
	[ColorUsage(true, true)] public Color colorShapeUnitGroupEnemy;
	[ColorUsage(false, false)] public Color colorLightUnitGroupEnemy; 

	[Space(4)]
	[ColorUsage(true, true)] public Color colorShapeLocationState;
	[ColorUsage(false, false)] public Color colorLightLocationState;

	[Space(4)]
	[ColorUsage(true, true)] public Color colorShapeLocationRetreat;
	[ColorUsage(false, false)] public Color colorLightLocationRetreat;

	[Space(4)]
	[ColorUsage(true, true)] public Color colorShapeUnitComposite; 
	[ColorUsage(false, false)] public Color colorLightUnitComposite;

	[Space(4)]
	public WorldUIHelperBriefing prefabSquad;
	public WorldUIHelperBriefing prefabUnitGroup;
	public WorldUIHelperBriefing prefabObjective;
	public WorldUIHelperBriefing prefabRetreat;

	/// <summary>
	/// Every instance created by InstantiateElement; emptied at the start of each Refresh together
	/// with the holders' children.
	/// </summary>
	private List<WorldUIHelperBriefing> instancesShapes = new List<WorldUIHelperBriefing>();

    public void Refresh()
    {
        // Resolves the current scenario and the combat area named by the persistent combat area
        // key, passing null as the key when none is set, then draws them.
        var contextPersistent = Contexts.sharedInstance.persistent;
        var scenario = ScenarioUtility.GetCurrentScenario(true);
		var area = DataMultiLinkerCombatArea.GetEntry(contextPersistent.hasCombatAreaKey ? contextPersistent.combatAreaKey.s : null, true);
        Refresh(scenario, area);
    }

    // Display scenario in the main HQ as scenario's start configuration, then generate ghosts for caches and reinforcements
    public void Refresh(DataContainerScenario scenario, DataContainerCombatArea area)
    {
        // Destroy instances and create new ones
        UtilityGameObjects.ClearChildren(holderMain);
        // Clearing comes before the null checks, so a missing scenario, area or setup data leaves
        // both holders empty instead of showing earlier markers.
        UtilityGameObjects.ClearChildren(holderNeighborhood);
        instancesShapes.Clear();

        if (scenario == null || area == null) return;

		var contextCombat = Contexts.sharedInstance.combat;
		var contextPersistent = Contexts.sharedInstance.persistent;
        if (!contextPersistent.hasCombatSetupData) return;

		// Get data
        var setupData = contextPersistent.combatSetupData;
		
        string spawnKeyPlayer = setupData.spawnKeyPlayer;
        // The player spawn group is looked up by the key chosen at setup; if the area lacks it, no
        // player marker is drawn and spawnOriginPos stays at zero.
        DataBlockAreaSpawnGroup spawnGroup = area.spawnGroupsProc.ContainsKey(spawnKeyPlayer) ? area.spawnGroupsProc[spawnKeyPlayer] : null;

        // Unit group preview hacks
        // - If combat step preview is declared, use that instead of the starting step
        string CombatStep = PhantomBrigade.Combat.Systems.CombatRequestSystem.combatStepPreviewOverride;
        // The preview override applies only if it is non-empty and names an existing step;
        // otherwise the scenario's start step counts as current.
        string CombatStepCurrent = (!string.IsNullOrEmpty(CombatStep) && scenario.stepsProc.ContainsKey(CombatStep)) ? CombatStep : scenario.coreProc.stepOnStart;
        // Both maps come from setup: per step key, slot index to allocated slot; per state key,
        // increment to such a slot map.
        var allocatedSpawnGroups = setupData.spawnsAndGroupsPerStep;
        var allocatedSpawnGroupsPerState = setupData.spawnsAndGroupsPerState;
		
		// Player spawn origin
		Vector3 spawnOriginPos = Vector3.zero;

		// Player spawn origin marker
		if (spawnGroup != null)
		{
			var instance = InstantiateElement(prefabSquad, holderMain);
			instance.name = "unit_group_player_squad";

			var position = spawnGroup.averagePosition + offsetVertical;
			// spawnOriginPos supplies the Y used by composite markers whose target cannot be
			// resolved.
			spawnOriginPos = position;

			ConfigureInstanceCone(instance, position, colorShapeUnitSquad, colorLightUnitSquad, radiusLightUnitGeneric, coneRadius, coneLength);
		}

        // Create spawn highlight representations
        if (scenario.coreProc.briefingSpawnHighlights != null)
        {
            foreach (var slot in scenario.coreProc.briefingSpawnHighlights)
            {
                if (slot == null || slot.spawnTags == null || slot.spawnTags.Count == 0) continue;
                // One item per slot is requested from GetSpawnGroups.
                int slotItems = 1;

                // Find appropriate spawn groups
                var spawnGroupAll = ScenarioUtility.GetSpawnGroups(area, slot, slotItems, null, true, true);

                foreach (var group in spawnGroupAll)
                {
                    var instance = InstantiateElement(prefabSquad, holderMain);
                    instance.name = "unit_spawn_highlighted";

                    var position = group.averagePosition + offsetVertical;
					// Overwritten by every highlighted group, so the last one drawn sets the Y
					// used for composites below.
					spawnOriginPos = position;

					ConfigureInstanceCone(instance, position, colorShapeUnitGroupEnemy, colorLightUnitGroupEnemy, radiusLightUnitGeneric, coneRadius, coneLength);
				}
            }
        }
        
        // Create unit group and scenario state representations and determine background bounds so that the helper can be stretched out in a visually appealing manner
        int unitGroupsDelayed = 0;
		Vector3 positionUnitNeighborhood = this.baseUnitGroupNeighborhood;
        // Composites are drawn for every step, not only the current one.
        foreach (var stepKVP in scenario.stepsProc)
        {
            // Create markers for unit composites declared by step functions
            var step = stepKVP.Value;
            
            if (step.functions != null)
			{
				foreach (var function in step.functions)
				{
					// Only CombatCreateUnitComposite functions produce markers; other function
					// types are skipped.
					var composite = function as CombatCreateUnitComposite;
					if (composite == null) continue;

					var instance = InstantiateElement(prefabSquad, holderMain);
					instance.name = "unit_composite";

					// Default to the center of the area unless a target position can be resolved
					Vector3 position = new Vector3(150f, spawnOriginPos.y, 150f);
					// GetTarget is called without an entity; when it fails or there is no target,
					// the default position stays.
					if (composite.target != null && ScenarioUtility.GetTarget(null, composite.target, out var targetPosition, out var targetDirection, out var targetEntity))
						position = targetPosition;

					// X and Z are clamped to 0–300, so a target at (-20, y, 410) is drawn at (0,
					// y, 300); Y is kept.
					position = new Vector3(Mathf.Clamp(position.x, 0f, 300f), position.y, Mathf.Clamp(position.z, 0f, 300f));

					var colorShape = colorShapeUnitComposite;
					var colorLight = colorLightUnitComposite;
					// Friendly composites reuse the friendly unit group colors instead of the
					// composite colors.
					if (composite.friendly)
					{
						colorShape = colorShapeUnitGroupFriendly;
						colorLight = colorLightUnitGroupFriendly;
					}

					ConfigureInstanceSphere(instance, position, colorShape, colorLight, radiusLightUnitComposite, 12f);
				}
			}
        }

		// Process generated/saved unit groups
		foreach (var KVP in allocatedSpawnGroups)
        {
            string key = KVP.Key;
            // Only slots of the current step are shown inside the main area; every other step goes
            // to the neighborhood queue.
            bool stepActive = key == CombatStepCurrent;
			var slots = KVP.Value;
			var stepContents = scenario.stepsProc.ContainsKey(key) ? scenario.stepsProc[key] : null;
			var stepUnitGroups = stepContents?.unitGroups;

			if (stepUnitGroups != null)
			{
				ProcessUnitGroupSlots(KVP.Key, slots, stepUnitGroups, area, stepActive, "step_" + key, ref positionUnitNeighborhood, ref unitGroupsDelayed);
			}
        }
		foreach (var KVP in allocatedSpawnGroupsPerState)
        {
            string key = KVP.Key;
			var map = KVP.Value;

			// A state is skipped when it exists and is either not yet evaluated, or evaluated with
			// UI data that marks it hidden in the briefing; states absent from statesProc, or
			// evaluated with no UI or visible UI, are drawn.
			if (scenario.statesProc.TryGetValue(key, out var stateContents) && stateContents != null && !(stateContents.evaluated && (stateContents.ui == null || !stateContents.ui.briefingHidden)))
			{
				continue;
			}
			
			foreach (var KVP2 in map)
            {
				int increment = KVP2.Key;
				var slots = KVP2.Value;
				var stateData = scenario.statesProc.ContainsKey(key) ? scenario.statesProc[key] : null;
				// Per-increment reaction effects supply the unit group definitions matching each
				// allocated increment; a missing state, reaction or increment draws nothing.
				var stepUnitGroups = stateData?.reactions?.effectsPerIncrement;
				var reaction = stepUnitGroups != null && stepUnitGroups.ContainsKey(increment) ? stepUnitGroups[increment] : null;

				if (reaction != null && reaction.unitGroups != null)
				{
					// State reaction groups are never displayed inside, so each drawn slot is
					// counted as delayed.
					ProcessUnitGroupSlots(KVP.Key, slots, reaction.unitGroups, area, false, "state_" + key, ref positionUnitNeighborhood, ref unitGroupsDelayed);
				}
			}
        }

        // Generate scenario state location markers
        if (contextCombat.hasScenarioStateLocations && contextCombat.scenarioStateLocations.s.Count > 0)
        {
            // Each entry pairs a state key with an area location key; locations absent from the
            // area, or whose state is missing or not marked visible in world, are skipped.
            foreach (KeyValuePair<string, string> locationKVP in contextCombat.scenarioStateLocations.s)
            {
                string key = locationKVP.Key;
                string locationKey = locationKVP.Value;
                var location = area.GetLocation(locationKey);
                if (location == null) continue;
                
                var locationState = scenario.statesProc != null && scenario.statesProc.ContainsKey(key) ? scenario.statesProc[key] : null;
                if (locationState == null || locationState.location == null || !locationState.location.visibleInWorld) continue;

                var instance = InstantiateElement(prefabObjective, holderMain);
                instance.name = "loc_state_" + key;

                var position = location.point + offsetVertical;
                // Rect locations get a rectangle of sizeX by sizeY; others a disc of radius sizeX.
                if (location.rect)
					ConfigureInstanceRect(instance, position, colorShapeLocationState, colorLightLocationState, radiusLightLocationState, location.sizeX, location.sizeY);
                else
					ConfigureInstanceDisc(instance, position, colorShapeLocationState, colorLightLocationState, radiusLightLocationState, location.sizeX);
            }
        }

        // Set height offset of the holder to fit the bounds of the area and produce a height-map out of held shapes
        Area.AreaDataCore currentArea = DataMultiLinkerCombatArea.GetCurrentLevelDataCore();
        float focusY = currentArea != null ? currentArea.bounds.y : 0f;

        // Holder height is the area bounds Y scaled by 0.01, so bounds.y of 250 lifts it by 2.5.
        holderMain.transform.localPosition = new Vector3(0f, focusY * 0.01f, 0f);
        // The flag is true when at least one unit group was sent to the neighborhood.
        meshGenerator.RebuildCubes(unitGroupsDelayed > 0);
    }

    /// <summary>
    /// Draws each allocated slot of one step or state increment. The spawn group comes from the
    /// area by the slot's key; unit counts come from the saved group's grade when the slot is
    /// saved, otherwise from the embedded source slot at the same index. The ref cursor and delayed
    /// counter are shared across all calls in one Refresh, so neighborhood markers keep queuing one
    /// after another.
    /// </summary>
    private void ProcessUnitGroupSlots(string key, SortedDictionary<int, CombatSetupStepSlot> generatedSlots, List<DataBlockScenarioUnitGroup> sourceSlots, DataContainerCombatArea area, bool displayedInside, string context, 
			ref Vector3 positionUnitNeighborhood, ref int unitGroupsDelayed)
    {
        foreach (var pair in generatedSlots)
        {
			int slot = pair.Key;
            var slotData = pair.Value;

            // Invalid spawn group - skip
            string spawnGroupKey = slotData.spawnGroupKey;
            var spawnGroup = area.spawnGroupsProc.ContainsKey(spawnGroupKey) ? area.spawnGroupsProc[spawnGroupKey] : null;
            // Slots whose spawn group is missing or has no points draw nothing and are not counted
            // as delayed.
            if (spawnGroup == null || spawnGroup.points == null || spawnGroup.points.Count == 0) continue;
			
			var parent = displayedInside ? holderMain : holderNeighborhood;
			if (!displayedInside)
			{
				// Counted before drawing, so the fallback position below already includes this
				// group.
				unitGroupsDelayed += 1;
			}

			// If unit group saved, pull it directly instead of querying by the slot
            var unitGroupSaved = slotData.unitGroupSaved ? DataMultiLinker<DataContainerCombatUnitGroup>.GetEntry(slotData.unitGroupKey, false) : null;
            var unitGroupGrade = unitGroupSaved?.unitsPerGrade != null && UtilityMath.IsValidIndex(slotData.unitGroupGrade, unitGroupSaved.unitsPerGrade) ? unitGroupSaved.unitsPerGrade[slotData.unitGroupGrade] : null;

			// Determine if faction is player's to pick the color
			bool friendlyFaction = false;
			bool unitInfoProvided = false;
            if (unitGroupSaved != null)
            {
                // A group is friendly if it is flagged allied, or else if any unit in its grade
                // has a custom faction equal to the key compared below; anything else, including
                // an unsaved slot, uses enemy colors.
                if (unitGroupSaved.factionAllied)
                {
                    friendlyFaction = true;
                }
				else if (unitGroupGrade != null && unitGroupGrade.units != null)
                {
                    int unitCount = unitGroupGrade.units.Count;
                    for (int i = 0; i < unitCount; i++)
                    {
                        var unitResolver = unitGroupGrade.units[i];
                        var customFaction = unitResolver?.custom?.faction;
                        if (customFaction != null && customFaction.faction == "Phantoms")
                        {
                            friendlyFaction = true;
                            break;
                        }
                    }
                }
            }

			var colorShape = friendlyFaction ? colorShapeUnitGroupFriendly : colorShapeUnitGroupEnemy;
			var colorLight = friendlyFaction ? colorLightUnitGroupFriendly : colorLightUnitGroupEnemy;
			
			int countSetupPoints = spawnGroup.points.Count;
			int countUnits = 0;
			if (!showUnitGroupsCollapsed)
			{
				if (unitGroupGrade != null && unitGroupGrade.units != null && unitGroupGrade.units.Count > 0)
				{
					int countUnitsTypes = unitGroupGrade.units.Count;
					for (int j = 0, jc = countUnitsTypes; j < jc; j++)
					{
						var squadResolver = unitGroupGrade.units[j];
						// Per unit type the count is clamped to at least 0 and at most 6; random
						// ranges use the rounded midpoint, so 2–5 gives 4 (3.5 rounded), and fixed
						// counts use the minimum.
						int unitCountMin = Mathf.Max(0, squadResolver.countMin);
						int unitCountMax = Mathf.Min(6, squadResolver.countMax);
						if (squadResolver.countRandom && unitCountMin < unitCountMax)
						{
							// Don't use lower end of random number to prevent groups from "disappearing", just create points for the average number
							unitCountMin = Mathf.RoundToInt((unitCountMin + unitCountMax) * 0.5f);
						}
						countUnits += unitCountMin;
					}
				}
				else if (!slotData.unitGroupSaved && UtilityMath.IsValidIndex(slot, sourceSlots))
				{
					var entryEmbedded = sourceSlots[slot] as DataBlockScenarioUnitGroupEmbedded;
					if (entryEmbedded != null)
					{
						var unitsDesigned = entryEmbedded.units;

						if (unitsDesigned != null)
						{
							int countUnitsTypes = unitsDesigned.Count;
							for (int j = 0, jc = countUnitsTypes; j < jc; j++)
							{
								var squadResolver = unitsDesigned[j];
								int unitCountMin = Mathf.Max(0, squadResolver.countMin);
								int unitCountMax = Mathf.Min(6, squadResolver.countMax);
								if (squadResolver.countRandom && unitCountMin < unitCountMax)
								{
									// Don't use lower end of random number to prevent groups from "disappearing", just create points for the average number
									unitCountMin = Mathf.RoundToInt((unitCountMin + unitCountMax) * 0.5f);
								}
								countUnits += unitCountMin;
							}
						}
					}
				}

				// Put out points delimited by number of units provided
				if (countUnits > 0)
				{
					unitInfoProvided = true;
					for (int i = 0; i < countUnits; i++)
					{
						// Lines are capped by the spawn group's point count: 5 units with 3 points
						// draw 3 lines.
						if (i >= countSetupPoints) break;

						Vector3 positionUE = new Vector3();
						if (displayedInside)
						{
							// Inside, each line stands on its own spawn point; in the
							// neighborhood, lines advance the shared cursor by
							// offsetUnitSpawnNeighborhood.
							positionUE = spawnGroup.points[i].point;
						}
						else
						{
							positionUE = positionUnitNeighborhood;
							positionUnitNeighborhood += this.offsetUnitSpawnNeighborhood;
						}
						
						positionUE += offsetVertical;
						
						var instanceUE = InstantiateElement(prefabUnitGroup, parent);
                        instanceUE.name = string.Format("unit_group_{0}_{1}_{2}_s{3}", displayedInside ? "start" : "delayed", context, slot, i);

                        ConfigureInstanceLine(instanceUE, positionUE, colorShape, colorLight, radiusLightUnitLine, spawnLineLength);
					}

					// After a group's lines the cursor jumps by the group gap, so the next group
					// starts apart from this one.
					positionUnitNeighborhood += this.offsetUnitGroupNeighborhood;
				}
			}

			// Groups with no unit count, and every group when collapsed, get a single cone: at the
			// spawn group's average position inside, or outside at base plus
			// offsetUnitGroupNeighborhood times the delayed count, so the first delayed group sits
			// one offset from base.
			if (!unitInfoProvided)
			{
				Vector3 position = displayedInside ? spawnGroup.averagePosition : baseUnitGroupNeighborhood + offsetUnitGroupNeighborhood * unitGroupsDelayed;
				position += offsetVertical;
				var instance = InstantiateElement(prefabUnitGroup, parent);
                instance.name = string.Format("unit_group_{0}_{1}_{2}", displayedInside ? "start" : "delayed", context, slot);

				ConfigureInstanceCone(instance, position, colorShape, colorLight, radiusLightUnitGeneric, coneRadius, coneLength);
			}
        }
    }

    private WorldUIHelperBriefing InstantiateElement(WorldUIHelperBriefing prefab, Transform holder)
    {
        if (prefab == null) return null;

        // Instantiated under the holder, then its local transformation is zeroed so the Configure
        // methods place it in holder space; a null prefab yields null, which every Configure
        // method tolerates.
        var instance = (WorldUIHelperBriefing)Object.Instantiate(prefab, holder, true);
        UtilityTransform.SetLocalTransformationToZero(instance.transform);

        instancesShapes.Add(instance);

        return instance;
    }

    /// <summary>
    /// Shared first step of every Configure method: places the instance, hides all five shape
    /// children so only the caller's shape shows, and sets up the ambient light. The light is
    /// enabled only when some color component is above zero, so a black light color turns it off;
    /// its range is set either way.
    /// </summary>
    private static void ConfigureInstance(WorldUIHelperBriefing instance, Vector3 position, Color colorLight, float lightRadius)
    {
        if (instance == null) return;

        instance.transform.localPosition = position;

        if (instance.line != null) { instance.line.gameObject.SetActive(false); }
        if (instance.polyline != null) { instance.polyline.gameObject.SetActive(false); }
        if (instance.disc != null) { instance.disc.gameObject.SetActive(false); }
        if (instance.cone != null) { instance.cone.gameObject.SetActive(false); }
        if (instance.sphere != null) { instance.sphere.gameObject.SetActive(false); }
        if (instance.lightAmbient != null)
		{
			instance.lightAmbient.enabled = colorLight.maxColorComponent > 0f;
			instance.lightAmbient.range = lightRadius;
			if (instance.lightAmbient.enabled) instance.lightAmbient.color = colorLight;
		}
    }

    /// <summary>
    /// Sphere raised by half its radius, a disc 4 wider around it, and a line whose transform sits
    /// at twice the radius plus 4 with its end 16 up: with radius 12 the sphere is at Y 6, the disc
    /// has radius 16 and the line sits at Y 28.
    /// </summary>
    private static void ConfigureInstanceSphere(WorldUIHelperBriefing instance, Vector3 position, Color colorShape, Color colorLight, float lightRadius, float radius)
    {
        ConfigureInstance(instance, position, colorLight, lightRadius);
        if (instance == null || instance.disc == null) return;

        instance.sphere.Color = colorShape;
        instance.sphere.Radius = radius;
        instance.sphere.gameObject.SetActive(true);
        instance.sphere.transform.SetPositionLocalY(radius * 0.5f);

        instance.disc.Color = colorShape;
        instance.disc.Radius = radius + 4f;
        instance.disc.gameObject.SetActive(true);

        instance.line.Color = colorShape;
        instance.line.End = new Vector3(0f,16f,0f);
        instance.line.gameObject.SetActive(true);
        instance.line.transform.SetPositionLocalY(radius * 2f + 4f);
    }

    /// <summary>
    /// Shows only the cone, sized by the given radius and length.
    /// </summary>
    private static void ConfigureInstanceCone(WorldUIHelperBriefing instance, Vector3 position, Color colorShape, Color colorLight, float lightRadius, float radius, float length)
    {
        ConfigureInstance(instance, position, colorLight, lightRadius);
        if (instance == null || instance.disc == null) return;

        instance.cone.Color = colorShape;
        instance.cone.Radius = radius;
        instance.cone.Length = length;
        instance.cone.gameObject.SetActive(true);
    }

    private static void ConfigureInstanceDisc(WorldUIHelperBriefing instance, Vector3 position, Color colorShape, Color colorLight, float lightRadius, float radius)
    {
        ConfigureInstance(instance, position, colorLight, lightRadius);
        if (instance == null || instance.disc == null) return;

        instance.disc.Color = colorShape;
        instance.disc.Radius = radius;
        instance.disc.gameObject.SetActive(true);
    }

	/// <summary>
	/// Vertical line from the marker's origin up by length, which is spawnLineLength for unit
	/// lines.
	/// </summary>
	private static void ConfigureInstanceLine(WorldUIHelperBriefing instance, Vector3 position, Color colorShape, Color colorLight, float lightRadius, float length)
	{
		ConfigureInstance(instance, position, colorLight, lightRadius);		
		if (instance == null || instance.line == null) return;

		instance.line.Color = colorShape;
        instance.line.Start = new Vector3(0f, 0f, 0f);
        instance.line.End = new Vector3(0f, length, 0f);
        instance.line.gameObject.SetActive(true);
	}

	/// <summary>
	/// Closed rectangle in the XZ plane centered on the location: sizeX 10 and sizeY 4 give corners
	/// from (-5, 0, -2) to (5, 0, 2).
	/// </summary>
	private static void ConfigureInstanceRect(WorldUIHelperBriefing instance, Vector3 position, Color colorShape, Color colorLight, float lightRadius, float sizeX, float sizeY)
	{
		ConfigureInstance(instance, position, colorLight, lightRadius);		
		if (instance == null || instance.polyline == null) return;

		float sizeXHalf = sizeX * 0.5f;
		float sizeYHalf = sizeY * 0.5f;

		Vector3 p1 = new Vector3(-sizeXHalf, 0f, -sizeYHalf);
		Vector3 p2 = new Vector3( sizeXHalf, 0f, -sizeYHalf);
		Vector3 p3 = new Vector3( sizeXHalf, 0f,  sizeYHalf);
		Vector3 p4 = new Vector3(-sizeXHalf, 0f,  sizeYHalf);

		instance.polyline.Color = colorShape;
        instance.polyline.SetPoints(new Vector3[] { p1, p2, p3, p4 });
		instance.polyline.Closed = true;
		instance.polyline.gameObject.SetActive(true);
	}

}
