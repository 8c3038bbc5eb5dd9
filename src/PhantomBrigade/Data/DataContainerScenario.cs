using System;
using System.Collections.Generic;
using Sirenix.OdinInspector;
using UnityEngine;
using Rename = YamlDotNet.Serialization.YamlMemberAttribute;
using Ignore = YamlDotNet.Serialization.YamlIgnoreAttribute;

#if UNITY_EDITOR
using UnityEditor;
#endif

namespace PhantomBrigade.Data
{
    public class DataContainerScenarioParent
    {
        public string key;

        [Ignore]
        [HideInInspector]
        public string hierarchy;

        [HideInInspector]
        [Ignore]
        private string hierarchyProperty => DataMultiLinkerScenario.Presentation.showHierarchy ? hierarchy : string.Empty;
    }

    [Serializable]
    public class DataContainerScenario : DataContainerWithText, IDataContainerTagged
    {
        // Custom editor elements
        [Space(8)] public bool hidden = true;

        // Primary fields
        [Ignore] public List<string> groupKeys;
        public List<DataContainerScenarioParent> parents = new List<DataContainerScenarioParent>();

        // Subblocks
        public DataBlockScenarioCore core;              [Ignore]            public DataBlockScenarioCore coreProc;
        public DataBlockScenarioAreaRequirements areas; [Ignore]            public DataBlockScenarioAreaRequirements areasProc;
        public DataBlockScenarioEntry entry;            [Ignore]            public DataBlockScenarioEntry entryProc;
        public DataBlockScenarioGenerationInjection generationInjection;
        public HashSet<string> tags;                    [Ignore]            public HashSet<string> tagsProc;
        public SortedDictionary<string, DataBlockScenarioState> states;    [Ignore]    public SortedDictionary<string, DataBlockScenarioState> statesProc;
        public SortedDictionary<string, DataBlockScenarioStep> steps;       [Ignore]    public SortedDictionary<string, DataBlockScenarioStep> stepsProc;
        public SortedDictionary<string, DataBlockScenarioUnit> unitPresets; [Ignore]    public SortedDictionary<string, DataBlockScenarioUnit> unitPresetsProc;

        // Non-serialized fields
        [Ignore] public List<string> children = new List<string>();
        [Ignore] public List<string> stateKeysSortedGeneration = new List<string>();
        [Ignore] public List<string> stateKeysSortedEvaluation = new List<string>();
        [Ignore] public List<string> stateKeysSortedDisplay = new List<string>();

        #region Methods
        private const string horGroupStepsHeader = "StepsHeader";
        private const string btGroupCore = "CoreButtons";

        private void InsertTag(string tag)
        {
            if (!string.IsNullOrEmpty(tag))
            {
                if (!tags.Contains(tag))
                {
                    tags.Add(tag);
                }
            }

            DataMultiLinkerScenario.ProcessRelated(this);
            UpdateGroups();
        }

        private void InsertTagFromGroup(string key)
        {
            var groupData = DataMultiLinkerScenarioGroup.GetEntry(key, true);
            if (groupData == null || groupData.tags == null) return;

            foreach (var tag in groupData.tags)
            {
                string k = tag.Key;
                bool v = tag.Value;

                if (v)
                {
                    if (!tags.Contains(k)) tags.Add(k);
                }
                else
                {
                    if (tags.Contains(k)) tags.Remove(k);
                }
            }

            DataMultiLinkerScenario.ProcessRelated(this);
            UpdateGroups();
        }

        public HashSet<string> GetTags(bool processed)
        {
            return processed ? tagsProc : tags;
        }

        public bool IsHidden()
        {
            return hidden;
        }

        private void UpdateUnitGroups()
        {
            UpdateUnitGroupsSelective(processed: false);
        }

        private void UpdateUnitGroupsSelective(bool processed)
        {
            var stepsSelected = processed ? stepsProc : steps;
            if (stepsSelected != null)
            {
                foreach (var kvp in stepsSelected)
                {
                    var stepData = kvp.Value;
                    if (stepData == null)
                        continue;

                    stepData.UpdateUnitGroups();
                }
            }

            var statesSelected = processed ? statesProc : states;
            if (statesSelected != null)
            {
                foreach (var kvp in statesSelected)
                {
                    var stateData = kvp.Value;
                    if (stateData == null)
                        continue;

                    if (stateData.reactions != null && stateData.reactions.effectsPerIncrement != null)
                    {
                        foreach (var kvp2 in stateData.reactions.effectsPerIncrement)
                        {
                            var react = kvp2.Value;
                            if (react == null)
                                continue;

                            react.UpdateUnitGroups();
                        }
                    }
                }
            }
        }

        public override void OnAfterDeserialization(string key)
        {
            RefreshParentsInSteps();
            RefreshParentsInStates();
            base.OnAfterDeserialization(key);
            UpdateGroups();
            UpdateUnitGroups();

            // Custom unit preset deserialization
            if (unitPresets != null)
            {
                int index = 0;
                foreach (var kvp in unitPresets)
                {
                    var entry = kvp.Value;
                    if (entry == null) continue;

                    if (entry is DataBlockScenarioUnitPresetEmbedded entryEmbedded && entryEmbedded.preset != null)
                    {
                        var name = $"scenario_{key}_custom_{index}";
                        entryEmbedded.preset.OnAfterDeserialization(name);
                        entryEmbedded.preset.OnAfterDeserializationEmbedded(); // Handles bodyparts and similar
                        index++;
                    }
                }
            }
        }

        public void Clear()
        {
            parents = null;
            core = null;
            areas = null;
            entry = null;
            tags = null;
            states = null;
            steps = null;
            unitPresets = null;
        }

        public void RefreshNonSerializedDataProcessed()
        {
            RefreshParentsInStepsSelective(processed: true);
            RefreshParentsInStatesSelective(processed: true);
            UpdateGroups();
            UpdateUnitGroupsSelective(processed: true);
        }

        public void UpdateGroups()
        {
            if (groupKeys != null) groupKeys.Clear(); else groupKeys = new List<string>();
            groupsFound.Clear();

            if (tagsProc == null)
                return;

            foreach (var kvp in DataMultiLinkerScenarioGroup.data)
            {
                var groupData = kvp.Value;
                if (groupData.hidden) continue;

                // Preset with no tags is only available by preference
                if (groupData.tags != null && groupData.tags.Count > 0)
                {
                    // All tags required for the preset have to match this structure
                    bool compliant = true;
                    foreach (var tagRequired in groupData.tags)
                    {
                        string key = tagRequired.Key;
                        bool v = tagRequired.Value;

                        bool found = tagsProc.Contains(key);
                        if (v != found)
                        {
                            compliant = false;
                            break;
                        }
                    }

                    if (!compliant)
                        continue;
                }

                groupsFound.Add(groupData);
            }

            var foundCount = groupsFound.Count;
            if (foundCount == 0)
                return;

            if (foundCount > 1)
            {
                groupsFound.Sort((x, y) =>
                {
                    return x.priority.CompareTo(y.priority);
                });
            }

            foreach (var groupOption in groupsFound)
            {
                groupKeys.Add(groupOption.key);
            }

            if (stepsProc != null && groupKeys != null && groupKeys.Count > 0)
            {
                var firstGroup = DataMultiLinkerScenarioGroup.GetEntry(groupKeys[0], false);

                foreach (var kvp in stepsProc)
                {
                    var stepData = kvp.Value;
                    if (stepData == null || stepData.core == null || !stepData.core.textFromScenarioGroup)
                        continue;

                    stepData.core.textHeader = string.Empty;
                    stepData.core.textDesc = string.Empty;

                    if (firstGroup != null && !firstGroup.hidden)
                    {
                        stepData.core.textHeader = firstGroup.textName;
                        stepData.core.textDesc = firstGroup.textDesc;
                    }
                }
            }
        }

        private void RefreshParentsInStates()
        {
            RefreshParentsInStatesSelective(processed: false);
        }
        private void RefreshParentsInStatesSelective(bool processed)
        {
            var statesSelected = processed ? statesProc : states;
            if (statesSelected == null)
                return;

            if (stateKeysSortedGeneration == null) stateKeysSortedGeneration = new List<string>(statesSelected.Count); else stateKeysSortedGeneration.Clear();
            if (stateKeysSortedEvaluation == null) stateKeysSortedEvaluation = new List<string>(statesSelected.Count); else stateKeysSortedEvaluation.Clear();
            if (stateKeysSortedDisplay == null) stateKeysSortedDisplay = new List<string>(statesSelected.Count); else stateKeysSortedDisplay.Clear();

            foreach (var kvp in statesSelected)
            {
                var key = kvp.Key;
                var data = kvp.Value;
                if (data == null)
                    continue;

                // Set key to be consistent with the data
                data.key = key;
                data.parentScenario = this;

                stateKeysSortedGeneration.Add(key);
                stateKeysSortedEvaluation.Add(key);
                if (data.visible)
                    stateKeysSortedDisplay.Add(key);
            }

            stateKeysSortedGeneration.Sort((x, y) =>
            {
                var checkX = statesSelected[x].priorityGeneration;
                var checkY = statesSelected[y].priorityGeneration;
                return checkX.CompareTo(checkY);
            });

            stateKeysSortedEvaluation.Sort((x, y) =>
            {
                var checkX = statesSelected[x].priority;
                var checkY = statesSelected[y].priority;
                return checkX.CompareTo(checkY);
            });

            stateKeysSortedDisplay.Sort((x, y) =>
            {
                var checkX = statesSelected[x].priorityDisplay;
                var checkY = statesSelected[y].priorityDisplay;
                return checkX.CompareTo(checkY);
            });
        }

        private void RefreshParentsInSteps()
        {
            RefreshParentsInStepsSelective(processed: false);
        }
        private void RefreshParentsInStepsSelective(bool processed)
        {
            var entrySelected = processed ? entryProc : entry;
            if (entrySelected != null && entrySelected.squadSlotCustom != null)
            {
                entrySelected.squadSlotCustom.parentScenario = this;
            }

            var stepsSelected = processed ? stepsProc : steps;
            if (stepsSelected == null)
                return;

            foreach (var kvp in stepsSelected)
            {
                var key = kvp.Key;
                var data = kvp.Value;
                if (data == null)
                    continue;

                // Set key to be consistent with the data
                data.key = key;
                data.parentScenario = this;

                if (data.core != null)
                {
                    data.core.parentStep = data;
                }

                if (data.unitGroups != null)
                {
                    for (int k2 = 0; k2 < data.unitGroups.Count; k2++)
                    {
                        var slot = data.unitGroups[k2];
                        if (slot == null)
                            continue;

                        slot.index = k2;
                        slot.parentStep = data;
                        slot.parentScenario = this;

                        if (slot.check != null)
                        {
                            slot.check.parentSlot = slot;
                        }

                        if (slot is DataBlockScenarioUnitGroupEmbedded group3 && group3.units != null)
                        {
                            foreach (var unitResolver in group3.units)
                            {
                                if (unitResolver == null)
                                    continue;

                                unitResolver.parentScenario = this;
                                unitResolver.OnAfterDeserialization();
                            }
                        }
                    }
                }
            }
        }

        public override void OnBeforeSerialization()
        {
            if (steps == null) return;
            foreach (var kvp in steps)
            {
                var data = kvp.Value;
                if (data == null || data.unitGroups == null) continue;

                for (int k2 = 0; k2 < data.unitGroups.Count; k2++)
                {
                    var slot = data.unitGroups[k2];
                    if (slot == null)
                        continue;

                    if (slot is DataBlockScenarioUnitGroupEmbedded group3 && group3.units != null)
                    {
                        foreach (var unitResolver in group3.units)
                        {
                            if (unitResolver == null) continue;
                            unitResolver.OnBeforeSerialization();
                        }
                    }
                }
            }
        }

        public override void ResolveText()
        {
            if (states != null)
            {
                foreach (var kvp in states)
                {
                    var key = kvp.Key;
                    var data = kvp.Value;
                    if (data != null)
                    {
                        data.ResolveText();
                    }
                }
            }

            if (steps != null)
            {
                foreach (var kvp in steps)
                {
                    var stepKey = kvp.Key;
                    var data = kvp.Value;
                    if (data != null)
                    {
                        // Asset name is constructed as [scenario key]__step_[step key]
                        if (data.core != null)
                        {
                            data.core.ResolveText();
                        }

                        if (data.hintsConditional != null && data.hintsConditional.Count > 0)
                        {
                            for (int k2 = 0; k2 < data.hintsConditional.Count; k2++)
                            {
                                var hint = data.hintsConditional[k2];
                                if (hint == null) continue;

                                var hintBaseKey = $"{key}__step_{stepKey}_1hc_{k2}_text";

                                var hintDataName = hintBaseKey;

                                if (hint.data != null)
                                {
                                    hint.data.text = DataManagerText.GetText("scenario_embedded", hintDataName, true);
                                }
                            }
                        }

                        if (data.unitGroups != null)
                        {
                            int k = -1;
                            foreach (var unitGroup in data.unitGroups)
                            {
                                k++;
                                if (unitGroup == null)
                                    continue;

                                if (unitGroup is DataBlockScenarioUnitGroupEmbedded unitGroup2 && unitGroup2.units != null)
                                {
                                    int l = -1;
                                    foreach (var unitResolver in unitGroup2.units)
                                    {
                                        l++;
                                        if (unitResolver != null && unitResolver.custom != null)
                                        {
                                            if (unitResolver.custom.id != null || unitResolver.custom.idPilot != null)
                                            {
                                                // Have custom unit, need to generate text dynamically as strings are stored at DataManagerText
                                                var unitBaseKey = $"{key}__step_{stepKey}_g{k}_u{l}";

                                                // Override unit name
                                                if (unitResolver.custom.id != null)
                                                {
                                                    var unitDataName = $"{unitBaseKey}_unit";
                                                    unitResolver.custom.id.nameOverride = DataManagerText.GetText("scenario_embedded", unitDataName, true);
                                                }

                                                // Override pilot names
                                                if (unitResolver.custom.idPilot != null)
                                                {
                                                    var unitDataName = $"{unitBaseKey}_pilot_callsign";
                                                    unitResolver.custom.idPilot.callsignOverride = DataManagerText.GetText("scenario_embedded", unitDataName, true);

                                                    unitDataName = $"{unitBaseKey}_pilot_name";
                                                    unitResolver.custom.idPilot.nameOverride = DataManagerText.GetText("scenario_embedded", unitDataName, true);
                                                }
                                            }
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
        }

        private static List<DataContainerScenarioGroup> groupsFound = new List<DataContainerScenarioGroup>();

        #endregion
    }
}
