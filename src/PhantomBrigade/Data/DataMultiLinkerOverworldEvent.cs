using System.Collections.Generic;
using UnityEngine;

namespace PhantomBrigade.Data
{
    [ExecuteInEditMode]
    public class DataMultiLinkerOverworldEvent : DataMultiLinker<DataContainerOverworldEvent>
    {
        /// <summary> Evaluation groups of events tied to a moment rather than to passing time. </summary>
        private const string groupOnContact = "OnContact";
        private const string groupOnPostCombat = "OnPostCombat";
        private const string groupOnLiberation = "OnLiberation";

        /// <summary>
        /// Reading the lists below loads the library first, which fills them.
        /// </summary>
        static DataMultiLinkerOverworldEvent()
        {
            LoadDataChecked();
        }

        public DataMultiLinkerOverworldEvent()
        {
            DataMultiLinkerUtility.RegisterOnAfterDeserialization(dataType, OnAfterDeserialization);
        }

        public class Presentation
        {
            public static bool showStepOptionsText = true;
        }

        /// <summary>
        /// The events by how they come up, rebuilt after every load. Hidden and forced events are
        /// only started by name and sit in eventsHidden alone. The rest go by evaluation group:
        /// on contact with an entity, after combat, on liberation of a province, or (no group) at an
        /// interval, which also puts them in the list of their interval length.
        /// </summary>
        public static List<DataContainerOverworldEvent> eventsHidden = new List<DataContainerOverworldEvent>();
        public static List<DataContainerOverworldEvent> eventsEvaluatedAtContact = new List<DataContainerOverworldEvent>();
        public static List<DataContainerOverworldEvent> eventsEvaluatedPostCombat = new List<DataContainerOverworldEvent>();
        public static List<DataContainerOverworldEvent> eventsEvaluatedOnLiberation = new List<DataContainerOverworldEvent>();
        public static List<DataContainerOverworldEvent> eventsEvaluatedAtInterval = new List<DataContainerOverworldEvent>();
        public static List<DataContainerOverworldEvent> eventsEvaluatedAtIntervalShort = new List<DataContainerOverworldEvent>();
        public static List<DataContainerOverworldEvent> eventsEvaluatedAtIntervalMedium = new List<DataContainerOverworldEvent>();
        public static List<DataContainerOverworldEvent> eventsEvaluatedAtIntervalLong = new List<DataContainerOverworldEvent>();

        public static void OnAfterDeserialization()
        {
            eventsHidden.Clear();
            eventsEvaluatedAtContact.Clear();
            eventsEvaluatedPostCombat.Clear();
            eventsEvaluatedOnLiberation.Clear();
            eventsEvaluatedAtInterval.Clear();
            eventsEvaluatedAtIntervalShort.Clear();
            eventsEvaluatedAtIntervalMedium.Clear();
            eventsEvaluatedAtIntervalLong.Clear();

            foreach (var kvp in data)
            {
                var eventData = kvp.Value;
                if (eventData == null)
                    continue;

                if (eventData.hidden || eventData.forced)
                {
                    eventsHidden.Add(eventData);
                    continue;
                }

                switch (eventData.evaluationGroup)
                {
                    case groupOnContact:
                        eventsEvaluatedAtContact.Add(eventData);
                        break;
                    case groupOnPostCombat:
                        eventsEvaluatedPostCombat.Add(eventData);
                        break;
                    case groupOnLiberation:
                        eventsEvaluatedOnLiberation.Add(eventData);
                        break;
                    default:
                        eventsEvaluatedAtInterval.Add(eventData);
                        if (eventData.evaluationInterval == OverworldEventEvaluationInterval.Short)
                            eventsEvaluatedAtIntervalShort.Add(eventData);
                        else if (eventData.evaluationInterval == OverworldEventEvaluationInterval.Medium)
                            eventsEvaluatedAtIntervalMedium.Add(eventData);
                        else
                            eventsEvaluatedAtIntervalLong.Add(eventData);
                        break;
                }
            }
        }
    }
}
