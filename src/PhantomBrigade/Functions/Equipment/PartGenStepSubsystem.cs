using System;
using System.Collections.Generic;
using PhantomBrigade.Data;
using UnityEngine;

namespace PhantomBrigade.Functions.Equipment
{
    /// <summary>
    /// Gives the part the hardpoint and puts a subsystem on it: the named one, else one picked at
    /// random among the subsystems fitting the hardpoint whose tags pass the filter. A later step
    /// (by priority) on the same hardpoint replaces the subsystem; when nothing is found the
    /// hardpoint keeps what it had.
    /// </summary>
    [Serializable]
    public class PartGenStepSubsystem : IPartGenStep
    {
        public int priority;
        public string hardpoint;
        public string subsystem;
        public SortedDictionary<string, bool> tags;
        public bool fused;

        public int GetPriority() => priority;

        public void Run(DataContainerPartPreset preset, Dictionary<string, GeneratedHardpoint> layout, int rating, bool log)
        {
            if (layout == null || string.IsNullOrEmpty(hardpoint))
                return;

            if (!layout.TryGetValue(hardpoint, out var generated) || generated == null)
                layout[hardpoint] = generated = new GeneratedHardpoint();

            string key = null;
            if (!string.IsNullOrEmpty(subsystem))
            {
                if (DataMultiLinker<DataContainerSubsystem>.GetEntry(subsystem, false) != null)
                    key = subsystem;
            }
            else
            {
                var candidates = DataMultiLinker<DataContainerSubsystem>.data.GetKeysWithTags(tags, true, false, true, 0);
                candidates.RemoveAll(x => DataMultiLinker<DataContainerSubsystem>.GetEntry(x, false)?.hardpointsProcessed?.Contains(hardpoint) != true);
                if (candidates.Count > 0)
                    key = candidates[UnityEngine.Random.Range(0, candidates.Count)];
            }

            if (key == null)
            {
                if (log)
                    Debug.LogWarning($"Part preset {preset?.key}, rating {rating}: no subsystem found for hardpoint {hardpoint}");
                return;
            }

            generated.subsystemKey = key;
            generated.fused = fused;
            if (log)
                Debug.Log($"Part preset {preset?.key}, rating {rating}: {key} put on hardpoint {hardpoint}{(fused ? " (fused)" : string.Empty)}");
        }
    }
}
