using System.Collections.Generic;
using PhantomBrigade;
using PhantomBrigade.Overworld;
using PhantomBrigade.Data;
using UnityEngine.Profiling;
using System;
using System.Text;
using System.Linq;
using System.Runtime.CompilerServices;
using PhantomBrigade.Functions;
using UnityEngine;
using Entitas;
using PhantomBrigade.Combat.Systems;
using PhantomBrigade.Game;
using PhantomBrigade.Game.Components;
using PhantomBrigade.Input;

using Debug = UnityEngine.Debug;
using Object = System.Object;

public class CIViewBaseStats : CIView, IViewScaled
{
    private List<CIHelperSelectorBaseStatGroup> entryPoolGroups = new List<CIHelperSelectorBaseStatGroup>();
    private List<CIHelperSelectorBaseStat> entryPoolStats = new List<CIHelperSelectorBaseStat>();
    
    private Dictionary<string, CIHelperSelectorBaseStatGroup> entriesGroups = new Dictionary<string, CIHelperSelectorBaseStatGroup>();
    private Dictionary<string, CIHelperSelectorBaseStat> entriesStats = new Dictionary<string, CIHelperSelectorBaseStat>();

    private HashSet<string> groupsHidden = new HashSet<string>();
    
    private StringBuilder sb = new StringBuilder();

#region Components
    public static CIViewBaseStats ins;

    public GameObject holderHeader;
    public UISprite spriteBackgroundMain;
    public CIScrollView scrollView;
    public CIHelperSelectorBaseStatGroup entryPrefabGroup;
    public CIHelperSelectorBaseStat entryPrefabStat;
#endregion

    private static bool IsSafe()
    {
        return ins != null && Application.isPlaying;
    }

    protected override void Awake()
    {
        base.Awake();
        ins = this;
    }
    
    protected override void Start()
    {
        base.Start();
    }

    public override void TryEntry()
    {
        if (entered)
            return;
        
        base.TryEntry();
        
        ResetGroupVisibility();
        
        Redraw();
    }
        
    public override void TryExit(Action callbackOnComplete = null)
    {
        if (!entered)
            return;
        
        base.TryExit(callbackOnComplete);
    }

    public void ResetGroupVisibility()
    {
        groupsHidden.Clear();
    }
    
    public void Redraw()
    {
        RedrawWithComparison(null);
    }

    public void RedrawWithComparison(DataContainerBasePart part)
    {
        OverworldContext ctxOverworld = Contexts.sharedInstance.overworld;
                                    
        SortedDictionary<string, float> baseStatValues = ctxOverworld.hasBaseStats ? ctxOverworld.baseStats.s : null;

        if (baseStatValues == null)
        {
            Debug.LogWarning("Forcing refresh of base stats from stat UI, remove this code later and ensure this is done on load");
            BasePartUtility.RefreshBaseStats();
            baseStatValues = ctxOverworld.baseStats.s;
        }
        
        SortedDictionary<string, int> baseStatPartCounts = ctxOverworld.hasBasePartsInstalled ? ctxOverworld.basePartsInstalled.s : null;
            
        bool anyPartInstalled = baseStatPartCounts != null && baseStatPartCounts.Count > 0;
        
        scrollView.ClearEntries();
        
        entriesGroups.Clear();
        entriesStats.Clear();

        UIHelper.PrepareForPoolIteration(ref entryPoolGroups, out int cGroupIndex, out int cGroupActive, out int cGroupMax);
        UIHelper.PrepareForPoolIteration(ref entryPoolStats, out int cStatIndex, out int cStatActive, out int cStatMax);

#if DEVELOPMENT_BUILD || UNITY_EDITOR
        var dataBaseStats = DataMultiLinkerBaseStat.data;
        var dataBaseStatGroups = DataMultiLinkerBaseStatGroup.data;
#endif
        // Group hidden means that the group will show but its stats will not; sort of a "fold" on a section
        
        var groupDictionary = DataMultiLinkerBaseStatGroup.dataSortedByGroup;
        foreach (KeyValuePair<string, List<DataContainerBaseStat>> kvpPerGroup in groupDictionary)
        {
            string key = kvpPerGroup.Key;
            DataContainerBaseStatGroup group = DataMultiLinkerBaseStatGroup.GetEntry(key);
            if (group == null || group.children == null || group.children.Count == 0)
                continue;

            if (group.partDependencies != null && group.partDependencies.Count > 0)
            {
                // Some group effects may differ by parts, skip groups that are not supposed to be visible
                
                bool groupValidForParts = true;
                foreach (DataBlockBasePartDependency dependency in group.partDependencies)
                {
                    bool dependencyValidForParts = true;

                    int dependencyCount = anyPartInstalled && baseStatPartCounts.ContainsKey(dependency.key) ? baseStatPartCounts[dependency.key] : 0;
                    
                    bool dependencyRefersToHoveredPart = part != null && part.key == dependency.key;
                    
                    if (dependency.required)
                    {
                        // Non zero count required for stat to be valid if it's required - either due to the part currently installed, or due to hovered
                        if (dependencyCount < 1 && !dependencyRefersToHoveredPart)
                            dependencyValidForParts = false;
                    }
                    else
                    {
                        // Zero count required for stat to be valid if it's not required - either due to the part not installed, or due to hovered
                        if (dependencyCount > 0 || dependencyRefersToHoveredPart)
                            dependencyValidForParts = false;
                    }

                    if (!dependencyValidForParts)
                    {
                        groupValidForParts = false;
                        break;
                    }
                }
                    
                if (!groupValidForParts)
                    continue;
            }

            bool groupIncluded = false;
            
            foreach (DataContainerBaseStat childStat in kvpPerGroup.Value)
            {
                string key_stat = childStat.key;
                float floatValue = baseStatValues.ContainsKey(key_stat) ? baseStatValues[key_stat] : 0f;
                bool groupRequiredForBehaviorData = false;
                
                // Check for part and its effect as a whole
                if (part != null)
                {
                    int partCount = anyPartInstalled && baseStatPartCounts.ContainsKey(part.key) ? baseStatPartCounts[part.key] : 0;
                    int partLimit = part.limit;
                        
                    // Part still under the limit, but is the stat relevant
                    if (partCount < partLimit)
                    {
                        bool statListed = false;
                        bool statRelevant = false;
                        
                        // Regular stats are applied to hovered value if not yet installed...
                        if (part.effect != null && part.effect.stats != null && part.effect.stats.Count > 0)
                        {
                            statListed = true;
                            
                            foreach (DataBlockBasePartEffectOnStat statKVP in part.effect.stats)
                            {
                                if (statKVP != null && !string.IsNullOrEmpty(statKVP.key) && statKVP.key == key_stat)
                                {
                                    statRelevant = true;
                                    break;
                                }
                            }
                            
                        }
                            
                        // Per instance stats are applied to hovered value only if this is the only instance left
                        
                        if (part.effectPerInstance != null && part.effectPerInstance.Count > 0)
                        {
                            int partCountIfHovered = partCount + 1;
                                
                            if (part.effectPerInstance.TryGetValue(partCountIfHovered, out DataBlockBasePartEffect effectPerInstance) && effectPerInstance != null && effectPerInstance.stats != null && effectPerInstance.stats.Count > 0)
                            {
                                bool statRelevantPerInstance = false;
                                statListed = true;
                                
                                foreach (DataBlockBasePartEffectOnStat statKVP in effectPerInstance.stats)
                                {
                                    if (statKVP != null && !string.IsNullOrEmpty(statKVP.key) && statKVP.key == key_stat)
                                    {
                                        statRelevantPerInstance = true;
                                        break;
                                    }
                                }
                                
                                if (statRelevantPerInstance)
                                    statRelevant = true;
                            }
                        }

                        if (statListed && !statRelevant)
                            continue;
                    }
                }
                    
                // Check for individual stat dependencies - example: missile launcher, which consumes ammo but can also have a reload with larger batches directly

                if (childStat.partDependencies != null)
                {
                    bool statValidForParts = true;
                    
                    foreach (DataBlockBasePartDependency childStatDependency in childStat.partDependencies)
                    {
                        bool dependencyValidForParts = true;

                        int dependencyCount = anyPartInstalled && baseStatPartCounts.ContainsKey(childStatDependency.key) ? baseStatPartCounts[childStatDependency.key] : 0;
                    
                        bool dependencyRefersToHoveredPart = part != null && part.key == childStatDependency.key;
                        
                        if (dependencyRefersToHoveredPart)
                            groupRequiredForBehaviorData = true;
                    
                        if (childStatDependency.required)
                        {
                            // Non zero count required for stat to be valid if it's required - either due to the part currently installed, or due to hovered
                            if (dependencyCount < 1 && !dependencyRefersToHoveredPart)
                                dependencyValidForParts = false;
                        }
                        else
                        {
                            // Zero count required for stat to be valid if it's not required - either due to the part not installed, or due to hovered
                            if (dependencyCount > 0 || dependencyRefersToHoveredPart)
                                dependencyValidForParts = false;
                        }

                        if (!dependencyValidForParts)
                        {
                            statValidForParts = false;
                            break;
                        }
                    }
                    
                    if (!statValidForParts)
                        continue;
                }
                
                // Prepare group UI only if there's actually any stat in that group

                if (!groupIncluded)
                {
                    groupIncluded = true;
                    
                    CIHelperSelectorBaseStatGroup entry = UIHelper.GetInstanceFromPool(entryPoolGroups, entryPrefabGroup, scrollView.panel.transform, cGroupIndex, ref cGroupActive, ref cGroupMax);
                    scrollView.entries.Add(entry.scrollElement);
                    
                    entriesGroups.Add(key, entry);
                    
                    entry.gameObject.name = "group_" + key;
                    entry.scrollElement.buttonBody.callbackOnClick = new UICallback(OnGroupClick, key);
                    entry.labelGroupName.text = group.textName;
                    bool hasDescription = !string.IsNullOrEmpty(group.textDesc);
                    entry.scrollElement.buttonBody.tooltipUsed = hasDescription;
                    if (hasDescription)
                    {
                        entry.scrollElement.buttonBody.tooltipContent = group.textDesc;
                    }

                    if (groupsHidden.Contains(key))
                        break;
                }

                // Start building the actual stat entry - group is visible and stat is relevant
                
                CIHelperSelectorBaseStat entry2 = UIHelper.GetInstanceFromPool(entryPoolStats, entryPrefabStat, scrollView.panel.transform, cStatIndex, ref cStatActive, ref cStatMax);
                scrollView.entries.Add(entry2.scrollElement);
                
                entriesStats.Add(key_stat, entry2);
                
                entry2.gameObject.name = "group_" + key + "_" + key_stat;
                entry2.labelStatName.text = childStat.textName;

                bool hasStatDesc = !string.IsNullOrEmpty(childStat.textDesc);
                entry2.scrollElement.buttonBody.tooltipUsed = hasStatDesc;
                if (hasStatDesc)
                {
                    entry2.scrollElement.buttonBody.tooltipContent = childStat.textDesc;
                }
                
                // Prepare value string with change colors - check for part and its effect as a whole
                
                bool statChangedFromPart = false;
                
                if (part != null)
                {
                    int partCount = anyPartInstalled && baseStatPartCounts.ContainsKey(part.key) ? baseStatPartCounts[part.key] : 0;
                    int partLimit = part.limit;
                        
                    // Part still under the limit, but is the stat relevant
                    if (partCount < partLimit)
                    {
                        float changedValue = floatValue;

                        // Regular stats are applied to hovered value if not yet installed...
                        if (part.effect != null && part.effect.stats != null && part.effect.stats.Count > 0)
                        {
                            foreach (DataBlockBasePartEffectOnStat statKVP in part.effect.stats)
                            {
                                if (statKVP != null && !string.IsNullOrEmpty(statKVP.key) && statKVP.key == key_stat)
                                {
                                    if (statKVP.modifier == BaseStatModifier.Multiply)
                                    {
                                        changedValue *= statKVP.value;
                                    }
                                    else
                                    {
                                        changedValue += statKVP.value;
                                    }

                                    statChangedFromPart = true;
                                }
                            }
                        }
                            
                        // Per instance stats are applied to hovered value only if this is the only instance left
                        
                        if (part.effectPerInstance != null && part.effectPerInstance.Count > 0)
                        {
                            int partCountIfHovered = partCount + 1;     // Amount after installation
                                
                            if (part.effectPerInstance.TryGetValue(partCountIfHovered, out DataBlockBasePartEffect effectPerInstance) && effectPerInstance != null && effectPerInstance.stats != null && effectPerInstance.stats.Count > 0)
                            {
                                foreach (DataBlockBasePartEffectOnStat statKVP in effectPerInstance.stats)
                                {
                                    if (statKVP != null && !string.IsNullOrEmpty(statKVP.key) && statKVP.key == key_stat)
                                    {
                                        if (statKVP.modifier == BaseStatModifier.Multiply)
                                        {
                                            changedValue *= statKVP.value;
                                        }
                                        else
                                        {
                                            changedValue += statKVP.value;
                                        }
                                        
                                        statChangedFromPart = true;
                                    }
                                }
                            }
                        }

                        if (statChangedFromPart)
                        {
                            // Apply multiplier again - UI's max value won't be changed
                            if (childStat.valueMultiplierVisual != null)
                            {
                                float valueMultiplier = childStat.valueMultiplierVisual.f;
                                
                                floatValue *= valueMultiplier;
                                changedValue *= valueMultiplier;
                            }

                            bool changedForPositive = (changedValue - floatValue) > 0f;
                            if (!childStat.positive)
                                changedForPositive = !changedForPositive;

                            string changeColor = changedForPositive ? "[aaff99]" : "[ff9999]";

                            bool useSuffix = !string.IsNullOrEmpty(childStat.textSuffix);
                            string textBefore = useSuffix ? floatValue.ToString(childStat.valueFormat) + "[aa]" + childStat.textSuffix + "[ff]" : floatValue.ToString(childStat.valueFormat);
                            string textAfter = useSuffix ?  changedValue.ToString(childStat.valueFormat) + "[aa]" + childStat.textSuffix + "[ff]" : changedValue.ToString(childStat.valueFormat);

                            string text = groupRequiredForBehaviorData ? changeColor + textBefore + " → " + textAfter : textBefore + changeColor + " → " + textAfter;
                            
                            entry2.labelStatValue.text = text;
                        }
                    }
                }
                    
                if (!statChangedFromPart)
                {
                    // Apply multiplier again - UI's max value won't be changed
                    if (childStat.valueMultiplierVisual != null)
                    {
                        float valueMultiplier = childStat.valueMultiplierVisual.f;
                        floatValue *= valueMultiplier;
                    }
                    
                    string text = !string.IsNullOrEmpty(childStat.textSuffix) ?  floatValue.ToString(childStat.valueFormat) + "[aa]" + childStat.textSuffix + "[ff]" : floatValue.ToString(childStat.valueFormat);
                    entry2.labelStatValue.text = text;
                }
            }
        }

        UIHelper.HideUnusedPoolInstances(entryPoolGroups, cGroupMax);
        UIHelper.HideUnusedPoolInstances(entryPoolStats, cStatMax);
        
        RefreshColliderList();
        if (scrollView.entries.Count > 0)
        {
            scrollView.OnEntryListChanged(false, true);
        }
    }
    
    private void OnGroupClick(object arg)
    {
        string groupKey = arg as string;
        if (string.IsNullOrEmpty(groupKey))
            return;

        if (groupsHidden.Contains(groupKey))
        {
            groupsHidden.Remove(groupKey);
            AudioUtility.CreateAudioEvent("ui_upgrade_stats_expand");
        }
        else
        {
            groupsHidden.Add(groupKey);
            AudioUtility.CreateAudioEvent("ui_upgrade_stats_collapse");
        }
        
        Redraw();
    }

    public void RefreshScaling(UIRoot root)
    {
        Vector2Int resolution = UIHelper.GetUIResolution(root);
        
        holderHeader.transform.localPosition = new Vector3(-16, resolution.y - 16 - 48, 0f);
        spriteBackgroundMain.height = resolution.y - 32 - 48;

        int maxCells = Mathf.FloorToInt((resolution.y - 168 - 48) / (float)scrollView.entryHeight);
        int scrollViewPosY = Mathf.RoundToInt(maxCells * scrollView.entryHeight * 0.5f + 24f);
        scrollView.cells = maxCells;
        scrollView.UpdatePanel();
        scrollView.transform.localPosition = new Vector3(scrollView.transform.localPosition.x, scrollViewPosY, 0f);
            
        if (IsEntered())
            Redraw();
    }
}
