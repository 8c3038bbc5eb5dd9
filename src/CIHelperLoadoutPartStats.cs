/*
 * Builds a vertical list of stat rows for one equipment entity, optionally comparing each value
 * against a second entity. Callers must call RedrawStart first, then any of AddStatsForPart,
 * AddStatsForSubsystem, AddStatBlock or AddBlock, and finally RedrawEnd. RedrawStart stores the
 * entities, stat lists and compared keys in fields and resets the layout and pool counters. Every
 * row goes through AddBlock, which takes a pooled instance and moves statOffset down. RedrawEnd
 * hides leftover instances and sizes the background to the rows drawn.
 */
using Entitas;
using System;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using System.Linq;
using Sirenix.OdinInspector;
using PhantomBrigade;
using PhantomBrigade.Data;
using PhantomBrigade.Functions;

public class CIHelperLoadoutPartStats : MonoBehaviour
{
    //References
    /// <summary> Widget for queueing redraws </summary>
    public UIWidget widget;
    /// <summary> Sprite for the background of the block </summary>
    public UISprite spriteBackground;
    /// <summary> Prefab for pooled stat blocks </summary>
    public CIHelperLoadoutPartStatSecondary blockPrefab;
    /// <summary> Parent for stat blocks </summary>
    public Transform blockHolder;

    /// <summary>
    /// Pool iteration state. RedrawStart sets these three fields through PrepareForPoolIteration,
    /// AddBlock advances them through GetInstanceFromPool, and RedrawEnd passes poolInstancesUsed
    /// on so that instances beyond it can be hidden.
    /// </summary>
    private int poolSizeLast = 0; 
    private int poolInstanceIndex = -1; 
    private int poolInstancesUsed = 0;
    /// <summary>
    /// True only when the compared entity, its stat list and a non-empty key set were all supplied;
    /// AddStatsForSubsystem recomputes it and may clear it.
    /// </summary>
    private bool comparison;
    /// <summary>
    /// Vertical pixel distance from the top to the next row; it grows by 24 for each row, and
    /// statIndex counts the rows added since RedrawStart.
    /// </summary>
    private int statOffset = 0;
    private int statIndex = 0;
    private EquipmentEntity entity;
    private EquipmentEntity entityCompared;
    private List<DataContainerUnitStat> statDataList;
    private List<DataContainerUnitStat> statDataListCompared;
    private HashSet<string> statKeysCompared;
    private List<CIHelperLoadoutPartStatSecondary> blockPool = new List<CIHelperLoadoutPartStatSecondary>();

    /// <summary>
    /// Must run before any Add call, because it resets statOffset so rows start again at the top.
    /// Leaving the optional arguments null turns comparison off.
    /// </summary>
    public void RedrawStart
    (
        EquipmentEntity entity, 
        List<DataContainerUnitStat> statDataList, 
        EquipmentEntity entityCompared, 
        List<DataContainerUnitStat> statDataListCompared = null, 
        HashSet<string> statKeysCompared = null
    )
    {
        this.entity = entity;
        this.entityCompared = entityCompared;
        this.statDataList = statDataList;
        this.statDataListCompared = statDataListCompared;
        this.statKeysCompared = statKeysCompared;

        comparison = entityCompared != null && statDataListCompared != null && statKeysCompared != null &&  statKeysCompared.Count > 0;

        statOffset = 0;
        statIndex = 0;

        UIHelper.PrepareForPoolIteration(ref blockPool, out poolSizeLast, out poolInstanceIndex, out poolInstancesUsed);
    }

    /// <summary>
    /// Must run after the last Add call. For example, three rows give statOffset 72, so the
    /// background becomes 80 pixels high, and the widget takes the same height.
    /// </summary>
    public void RedrawEnd()
    {
        UIHelper.HideUnusedPoolInstances(blockPool, poolInstancesUsed);
        spriteBackground.height = statOffset + 8;
        widget.height = spriteBackground.height;
    }

    /// <summary>
    /// Draws nothing when the entity is null, is not a part, or has no stat list. Otherwise it adds
    /// one row per stat that has both showInList and exposedPerPart set.
    /// </summary>
    public void AddStatsForPart()
    {
        if (entity == null || !entity.isPart || statDataList == null)
        { 
            return;
        }

        foreach (DataContainerUnitStat statData in statDataList)
        {
            if (statData.showInList && statData.exposedPerPart)
            {
                float statValue = GetStatValueAdjusted(statData, entity);

                // A stat is compared only if its key is in the compared set. Otherwise the
                // compared value equals the current value, so GetComparedValueText receives two
                // identical numbers.
                bool statDataCompare = comparison && statKeysCompared.Contains(statData.key);
                float statValueCompared = statValue;
                
                if (statDataCompare)
                {
                    statValueCompared = GetStatValueAdjusted(statData, entityCompared);
                    // A zero stat is skipped only when the compared entity is also zero, so a stat
                    // that drops to zero still gets a row.
                    if (UtilityMath.RoughlyEqual(statValue, 0f) && UtilityMath.RoughlyEqual(statValueCompared, 0f))
                    {
                        continue;
                    }
                }
                else
                {
                    if (UtilityMath.RoughlyEqual(statValue, 0f))
                    {
                        continue;
                    }
                }

                AddStatBlock(statData, statValue, statValueCompared);
            }
        }
    }

    /// <summary>
    /// Draws nothing unless the entity is a subsystem with linked data, and it walks that data's
    /// processed stats.
    /// </summary>
    public void AddStatsForSubsystem()
    {
        if (entity == null || !entity.isSubsystem || !entity.hasDataLinkSubsystem)
        {
            return;
        }

        DataContainerSubsystem subsystemData = entity.dataLinkSubsystem.data;

        // Any entry whose target mode is not Base turns comparison off for every row of this
        // subsystem.
        comparison = entityCompared != null && statDataListCompared != null && statKeysCompared != null && statKeysCompared.Count > 0;
        if (comparison)
        {
            foreach (var kvp in subsystemData.statsProcessed)
            {
                if (kvp.Value.targetMode != DataBlockSubsystemStat.TargetMode.Base)
                {
                    comparison = false;
                    break;
                }
            }
        }

        foreach (var kvp in subsystemData.statsProcessed)
        {
            string key = kvp.Key;
            DataBlockSubsystemStat statData = kvp.Value;
            bool statNotBase = statData.targetMode != DataBlockSubsystemStat.TargetMode.Base;
            float statValue = statData.value;

            // Entries whose raw value is roughly zero are skipped before the lookup, and this
            // includes Base entries.
            if (UtilityMath.RoughlyEqual(statValue, 0f))
            {
                continue;
            }

            DataContainerUnitStat statDataEntry = DataMultiLinker<DataContainerUnitStat>.GetEntry(key, true);
            // Keys with no stat entry, or whose entry lacks exposedPerSubsystem, produce no row.
            if (statDataEntry != null && statDataEntry.exposedPerSubsystem)
            {
                if (!statNotBase)
                {
                    // Base entries show the entity's final adjusted stat, using the same zero-skip
                    // rules as the part path.
                    float statValueAdjusted = GetStatValueAdjusted(statDataEntry, entity);

                    bool statDataAdjustedCompare = comparison && statKeysCompared.Contains(statDataEntry.key);
                    float statValueAdjustedCompared = statValueAdjusted;
                    if (statDataAdjustedCompare)
                    {
                        statValueAdjustedCompared = GetStatValueAdjusted(statDataEntry, entityCompared);
                        if (UtilityMath.RoughlyEqual(statValueAdjusted, 0f) && UtilityMath.RoughlyEqual(statValueAdjustedCompared, 0f))
                        {
                            continue;
                        }
                    }
                    else
                    {
                        if (UtilityMath.RoughlyEqual(statValueAdjusted, 0f))
                        {
                            continue;
                        }
                    }

                    AddStatBlock(statDataEntry, statValueAdjusted, statValueAdjustedCompared);
                }
                else
                {
                    // Entries in other modes show the raw modifier without comparison, with the
                    // stat name prefixed by a damage-type hint for damage stats.
                    string statNameFinal = statDataEntry.textName;
                    if (statDataEntry.flags != null && statDataEntry.flags.isDamage)
                    {
                        statNameFinal = Txt.Get("ui_base", "inventory_info_hint_damage_type") + ": " + statNameFinal;
                    }

                    string statDescFinal = statDataEntry.textDesc;

                    // If the target socket resolves to an entry, the description gets a "Target"
                    // line naming that socket, followed by a blank line.
                    DataContainerPartSocket socketData = DataMultiLinker<DataContainerPartSocket>.GetEntry(statData.targetSocket, false);
                    if (socketData != null)
                    {
                        string txtTarget = "Target";
                        statDescFinal = "[aa]" + txtTarget + ": [ff]" + socketData.textName + "\n\n" + statDescFinal;
                    }

                    // Worked values: Add 0.15 gives "+15%", Add -0.2 gives "-20%" because the sign
                    // comes from the number, Multiply 1.25 gives "×125%", and Assign 3.5 gives
                    // "=3.5" with up to two decimals. Any other mode adds no row.
                    int statValuePercentRounded = Mathf.RoundToInt(statValue * 100f);
                    if (statData.targetMode == DataBlockSubsystemStat.TargetMode.Add)
                    {
                        if (statValue > 0)
                        {
                            AddBlock(statNameFinal, statDescFinal, $"+{statValuePercentRounded}%");
                        }
                        else
                        {
                            AddBlock(statNameFinal, statDescFinal, $"{statValuePercentRounded}%");
                        }
                    }
                    else if (statData.targetMode == DataBlockSubsystemStat.TargetMode.Multiply)
                    {
                        AddBlock(statNameFinal, statDescFinal, $"×{statValuePercentRounded}%");
                    }
                    else if (statData.targetMode == DataBlockSubsystemStat.TargetMode.Assign)
                    {
                        AddBlock(statNameFinal, statDescFinal, $"={statValue:0.##}");
                    }
                }
            }
        }
    }

    /// <summary>
    /// Parts read the cached part stat and other entities read the final subsystem stat; the
    /// default-value flag from that call is discarded. The result is scaled by uiMultiplier and
    /// then rounded if the rounded flag is set, so 0.256 with a multiplier of 100 becomes 25.6 and
    /// then 26.
    /// </summary>
    private float GetStatValueAdjusted(DataContainerUnitStat statData, EquipmentEntity entity)
    {
        bool usesDefaultValue;

        float statValue;
        if (entity.isPart)
        {
            statValue = DataHelperStats.GetCachedStatForPart(statData.key, entity);
        }
        else
        {
            statValue = DataHelperStats.GetFinalStatForSubsystem(statData.key, entity, out usesDefaultValue);
        }

        statValue *= statData.uiMultiplier;

        if (statData.rounded)
        {
            statValue = Mathf.RoundToInt(statValue);
        }

        return statValue;
    }

    /// <summary>
    /// Builds the row name with the damage-type prefix when flags.isDamage is set and takes the
    /// expanded description. It passes 0 as the third argument to GetComparedValueText for rounded
    /// stats and 100 otherwise.
    /// </summary>
    public void AddStatBlock(DataContainerUnitStat statData, float statValue, float statValueCompared)
    {
        string statNameFinal = statData.textName;
        if (statData.flags != null && statData.flags.isDamage)
        {
            statNameFinal = Txt.Get("ui_base", "inventory_info_hint_damage_type") + ": " + statNameFinal;
        }
        string statDescFinal = DataHelperStats.GetStatDescriptionExpanded(statData);

        string statValueColored = DataHelperStats.GetComparedValueText(statValue, statValueCompared, statData.rounded ? 0f : 100f, true, statData.uiComparisonInverted, statData.uiPercentage);

        AddBlock(statNameFinal, statDescFinal, statValueColored);
    }

    /// <summary>
    /// Takes the next pooled block, sets its tooltip and labels, and places it at minus statOffset.
    /// Rows therefore stack downward 24 pixels apart: the first sits at y 0 and the second at y
    /// -24.
    /// </summary>
    public void AddBlock(string textName, string textDesc, string textValue)
    {
        CIHelperLoadoutPartStatSecondary block = UIHelper.GetInstanceFromPool(blockPool, blockPrefab, blockHolder, poolSizeLast, ref poolInstanceIndex, ref poolInstancesUsed);
        block.button.tooltipContent = textDesc;
        block.labelName.text = textName;
        block.labelValue.text = textValue;
        block.transform.localPosition = new Vector3(0f, -statOffset, 0f);
        statOffset += 24;
        statIndex += 1;
    }
}
