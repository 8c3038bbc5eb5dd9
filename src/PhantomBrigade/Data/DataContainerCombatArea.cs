using System.Collections.Generic;
using System.Linq;
using UnityEngine;
using YamlDotNet.Serialization;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// A combat area: its level content, image, atmosphere, intro shots, fields, locations,
    /// volumes, spawn groups and waypoint groups, and the briefing groups it adds. An area may name
    /// parents: collections are merged over the parents' (the area's own entries win), single
    /// blocks are taken from the first parent that has them, and the results are kept in the
    /// processed (Proc) fields.
    /// </summary>
    public class DataContainerCombatArea : DataContainer, IDataContainerTagged
    {
        /// <summary> The library is processed after each load, so areas are checked and picked with their Proc fields. </summary>
        static DataContainerCombatArea ()
        {
            DataMultiLinkerUtility.RegisterOnAfterDeserialization (typeof (DataContainerCombatArea), () =>
            {
                foreach (var kvp in DataMultiLinker<DataContainerCombatArea>.data)
                {
                    if (kvp.Value != null && !kvp.Value.processed)
                        kvp.Value.Process (new HashSet<string> ());
                }
            });
        }

        /// <summary> Tags scenarios select the area by; hidden areas are never selected by tags. </summary>
        public HashSet<string> tags;
        public bool hidden;

        public HashSet<string> GetTags(bool processed) => tags;
        public bool IsHidden() => hidden;

        public List<DataContainerCombatAreaParent> parents;

        public string image;
        public DataBlockAreaCore core;
        public DataBlockAreaAtmosphereSettings atmosphere;
        public DataBlockAreaIntro intro;
        public List<DataBlockAreaField> fields;
        public SortedDictionary<string, DataBlockAreaLocationTagged> locations;
        public SortedDictionary<string, DataBlockAreaVolumeTagged> volumes;
        public SortedDictionary<string, DataBlockAreaSpawnGroup> spawnGroups;
        public SortedDictionary<string, DataBlockAreaWaypointGroup> waypointGroups;
        public List<DataBlockScenarioBriefingGroup> briefingGroupsInjected;

        [YamlIgnore] public DataBlockAreaContent content;

        [YamlIgnore] public string imageProc;
        [YamlIgnore] public DataBlockAreaCore coreProc;
        [YamlIgnore] public DataBlockAreaAtmosphereSettings atmosphereProc;
        [YamlIgnore] public DataBlockAreaIntro introProc;
        [YamlIgnore] public List<DataBlockAreaField> fieldsProc;
        [YamlIgnore] public SortedDictionary<string, DataBlockAreaLocationTagged> locationsProc;
        [YamlIgnore] public SortedDictionary<string, DataBlockAreaVolumeTagged> volumesProc;
        [YamlIgnore] public SortedDictionary<string, DataBlockAreaSpawnGroup> spawnGroupsProc;
        [YamlIgnore] public SortedDictionary<string, DataBlockAreaWaypointGroup> waypointGroupsProc;
        [YamlIgnore] public List<DataBlockScenarioBriefingGroup> briefingGroupsInjectedProc;

        /// <summary>
        /// Set once the processed fields are filled, so a selection mid-combat keeps the
        /// references handed out before.
        /// </summary>
        [YamlIgnore] public bool processed;

        public override void OnAfterDeserialization (string key)
        {
            base.OnAfterDeserialization (key);
            processed = false;

            if (waypointGroups != null)
            {
                foreach (var kvp in waypointGroups)
                {
                    if (kvp.Value != null)
                        kvp.Value.key = kvp.Key;
                }
            }

            if (spawnGroups != null)
            {
                foreach (var kvp in spawnGroups)
                {
                    if (kvp.Value == null)
                        continue;
                    kvp.Value.key = kvp.Key;
                    kvp.Value.RefreshAveragePosition ();
                }
            }
        }

        /// <summary>
        /// Makes this the area of the coming combat: fills the processed fields and loads the level
        /// content (again when forced). Returns false when the area has no parent chain it can
        /// resolve or its level content fails to load.
        /// </summary>
        public bool TrySelection (bool forced)
        {
            bool success = true;
            if (!processed || forced)
                success = Process (new HashSet<string> ());

            if (content == null)
                content = new DataBlockAreaContent ();
            content.parent = this;
            if (content.core == null || forced)
                success &= TryLoadingContent ();

            DataMultiLinkerCombatArea.selectedArea = this;
            return success;
        }

        /// <summary>
        /// Reads the level content from the area's level folder (Paths.levels/key), each channel in the
        /// order of its priority, highest first, and applies it to the content.
        /// </summary>
        private bool TryLoadingContent ()
        {
            bool success = true;
            content.pathLast = DataPathHelper.GetApplicationFolder () + "/" + Paths.levels + "/" + key;
            content.core = null;
            content.channels = new Dictionary<string, Area.ILevelDataChannel> ();
            foreach (var info in DataMultiLinkerCombatArea.levelChannels.OrderByDescending (c => c.priority))
            {
                var channel = info.loadFromDisk (content, content.pathLast);
                if (channel != null && channel.TryApplyingToScene (content))
                    content.channels[info.alias] = channel;
                else
                {
                    Debug.LogWarning ($"Combat area {key} failed to load level channel {info.alias} from {content.pathLast}");
                    success = false;
                }
            }
            return success;
        }

        public DataBlockAreaLocation GetLocation (string locationKey)
        {
            if (!processed)
                Process (new HashSet<string> ());
            if (locationsProc == null || string.IsNullOrEmpty (locationKey) || !locationsProc.TryGetValue (locationKey, out var location))
                return null;
            return location?.data;
        }

        public DataBlockAreaWaypointGroup GetWaypointGroup (string groupKey)
        {
            if (!processed)
                Process (new HashSet<string> ());
            if (waypointGroupsProc == null || string.IsNullOrEmpty (groupKey) || !waypointGroupsProc.TryGetValue (groupKey, out var group))
                return null;
            return group;
        }

        private bool Process (HashSet<string> chain)
        {
            bool success = true;
            chain.Add (key);

            imageProc = image;
            coreProc = core;
            atmosphereProc = atmosphere;
            introProc = intro;
            fieldsProc = new List<DataBlockAreaField> ();
            locationsProc = new SortedDictionary<string, DataBlockAreaLocationTagged> ();
            volumesProc = new SortedDictionary<string, DataBlockAreaVolumeTagged> ();
            spawnGroupsProc = new SortedDictionary<string, DataBlockAreaSpawnGroup> ();
            waypointGroupsProc = new SortedDictionary<string, DataBlockAreaWaypointGroup> ();
            briefingGroupsInjectedProc = new List<DataBlockScenarioBriefingGroup> ();

            if (parents != null)
            {
                foreach (var link in parents)
                {
                    if (link == null || string.IsNullOrEmpty (link.key))
                        continue;

                    var parent = DataMultiLinker<DataContainerCombatArea>.GetEntry (link.key, false);
                    if (parent == null || chain.Contains (parent.key))
                    {
                        Debug.LogWarning ($"Combat area {key} names a missing or looping parent {link.key}");
                        success = false;
                        continue;
                    }

                    if (!parent.processed)
                        success &= parent.Process (chain);
                    link.hierarchy = parent.key;

                    imageProc ??= parent.imageProc;
                    coreProc ??= parent.coreProc;
                    atmosphereProc ??= parent.atmosphereProc;
                    introProc ??= parent.introProc;
                    fieldsProc.AddRange (parent.fieldsProc);
                    Merge (locationsProc, parent.locationsProc);
                    Merge (volumesProc, parent.volumesProc);
                    Merge (spawnGroupsProc, parent.spawnGroupsProc);
                    Merge (waypointGroupsProc, parent.waypointGroupsProc);
                    briefingGroupsInjectedProc.AddRange (parent.briefingGroupsInjectedProc);
                }
            }

            if (fields != null)
                fieldsProc.AddRange (fields);
            Merge (locationsProc, locations);
            Merge (volumesProc, volumes);
            Merge (spawnGroupsProc, spawnGroups);
            Merge (waypointGroupsProc, waypointGroups);
            if (briefingGroupsInjected != null)
                briefingGroupsInjectedProc.AddRange (briefingGroupsInjected);

            processed = true;
            return success;
        }

        private static void Merge<T> (SortedDictionary<string, T> target, SortedDictionary<string, T> source)
        {
            if (source == null)
                return;
            foreach (var kvp in source)
                target[kvp.Key] = kvp.Value;
        }
    }
}
