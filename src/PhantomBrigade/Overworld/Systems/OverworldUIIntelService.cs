/*
 * Static helpers that write intel messages to the overworld log and build display names and type
 * labels for overworld entities. Patrol summons are filtered by remembering the last announced
 * entity ID. The hidden-spotted message is logged only for an entity not flagged hidden.
 */
using PhantomBrigade.Data;

namespace PhantomBrigade.Overworld.Systems
{
    public static class OverworldUIIntelService
    {
        /// <summary>
        /// Shared by all calls and starts at IDUtility.invalidID; a repeat call for the same entity
        /// ID is ignored.
        /// </summary>
        private static int summonedPatrolIDLast = IDUtility.invalidID;

        public static void OnPatrolSummon(OverworldEntity entity)
        {
            // Only one ID is remembered, so only consecutive duplicates are suppressed;
            // alternating between two patrols logs every call.
            if (entity == null || entity.id.id == summonedPatrolIDLast)
                return;

            summonedPatrolIDLast = entity.id.id;
            string message = Txt.Get("ui_overworld", "log_ai_investigation");
            CIViewOverworldLog.AddMessage(message, "faction_enemy", UIColorType.Hover);
        }

        public static void OnHidden(OverworldEntity entity)
        {
            // Returns while the entity is still flagged hidden, so the spotted message appears
            // only when the hidden flag is clear.
            if (entity.isHidden)
                return;

            string nameText = GetEntityName(entity, true, true);
            string message = nameText + ": " + Txt.Get("ui_overworld", "log_ability_hidden_spotted");
            CIViewOverworldLog.AddMessage(message);
        }

        public static void OnPlayerKnown(OverworldEntity entity)
        {
            if (entity.isPlayerKnown)
                return;
        }

        public static void OnPlayerRecognized(OverworldEntity entity)
        {
            if (entity.isPlayerRecognized)
                return;
        }

        public static void OnInPlayerVisionRange(OverworldEntity entity)
        {

        }

        /// <summary>
        /// With includeID, returns the identification text plus its ID, e.g. "Main [aa](ID)[ff]"
        /// when fadeSubtitle is set or "Main (ID)" otherwise. Without it, returns the blueprint's
        /// processed name, or a localized unknown label when that name is null or empty.
        /// </summary>
        public static string GetEntityName(OverworldEntity entity, bool fadeSubtitle = true, bool includeID = true)
        {
            if (entity == null)
                return "Null";

            // Entities with no blueprint link fall back to their log string.
            if (!entity.hasDataLinkOverworldEntityBlueprint)
                return entity.ToLog();

            DataContainerOverworldEntityBlueprint blueprint = entity.dataLinkOverworldEntityBlueprint.data;

            if (includeID)
            {
				TextUtility.GetOverworldEntityIdentificationText(entity, out string mainText, out string idText);
				if (fadeSubtitle)
					return mainText + " [aa](" + idText + ")[ff]";
				else
					return mainText + " (" + idText + ")";
            }
            else
            {
                string nameRaw = blueprint.textNameProcessed != null ? blueprint.textNameProcessed.s : string.Empty;
                if (string.IsNullOrEmpty(nameRaw))
                    nameRaw = Txt.Get("ui_overworld", "log_id_unknown");

                return nameRaw;
            }
        }

        public static string GetEntityType(OverworldEntity entity)
        {
            if (entity == null)
                return "Null";

            DataContainerOverworldEntityBlueprint blueprint = entity.dataLinkOverworldEntityBlueprint.data;

            // An entity whose blueprint tags include squad is labeled as a squad, and every other
            // entity as a site.
            if (blueprint.tagsProcessed.Contains("squad"))
                return Txt.Get("ui_overworld", "log_id_squad");
            else
                return Txt.Get("ui_overworld", "log_id_site");
        }
    }
}
