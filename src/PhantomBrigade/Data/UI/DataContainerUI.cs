using System.Collections.Generic;
using PhantomBrigade.Input.Components;
using UnityEngine;

namespace PhantomBrigade.Data.UI
{
    /// <summary>
    /// The interface settings: textures, combat mode layouts, overlay distances, main menu music
    /// cues, tooltip offsets and the colours of the debug drawing.
    /// </summary>
    public class DataContainerUI : DataContainerUnique
    {
        public Dictionary<string, DataBlockResourceTexture> textures = new Dictionary<string, DataBlockResourceTexture> ();
        public Dictionary<CombatUIModes, CombatUIModeConfig> modeConfigs = new Dictionary<CombatUIModes, CombatUIModeConfig> ();
        public Dictionary<string, DataBlockMainMenuTrack> mainMenuTracks = new Dictionary<string, DataBlockMainMenuTrack> ();
        public Dictionary<UIWidget.Pivot, Vector2> tooltipPivotOffsets = new Dictionary<UIWidget.Pivot, Vector2> ();

        /// <summary>
        /// Named interface colours (DataHelperUI.GetColor), faction colour groups with selected
        /// variants, base colours with their hover/press/lock states, and unit projection colours
        /// keyed "friendly", "enemy", "friendly_selected", "enemy_selected" and "collision".
        /// </summary>
        public Dictionary<string, Color> colors = new Dictionary<string, Color> ();
        public Dictionary<string, FactionColorGroup> factionColors = new Dictionary<string, FactionColorGroup> ();
        public Dictionary<string, ColorBase> colorsBase = new Dictionary<string, ColorBase> ();
        public Dictionary<string, UnitProjectionConfig> projectionConfigs = new Dictionary<string, UnitProjectionConfig> ();

        public DataBlockEfficiencyPrediction efficiencyPrediction = new DataBlockEfficiencyPrediction ();
        public DataBlockDebugDrawing debugDrawing = new DataBlockDebugDrawing ();

        public bool combatMultiTargetSupport;
        public bool workshopDisplayed;

        [DataEditor.SpriteName (true, 32f)]
        public string iconStateProgressTime;

        [DataEditor.SpriteName (true, 32f)]
        public string iconStateProgressDestruction;

        /// <summary>
        /// Below x the close overlays show, above y the province overlays; in between they blend.
        /// </summary>
        public Vector2 overlayOverworldSwitchHeights = new Vector2 (100f, 200f);
        public Vector2 overlayOverworldSwitchDistanceProvince = new Vector2 (100f, 150f);
        public Vector2 overlayOverworldFadeDistancesClose = new Vector2 (50f, 100f);
        public Vector2 overlayOverworldFadeDistancesFar = new Vector2 (100f, 200f);

        public override void OnBeforeSerialization ()
        {
            base.OnBeforeSerialization ();
            if (textures == null)
                return;
            foreach (var kvp in textures)
                kvp.Value?.OnBeforeSerialization ();
        }

        /// <summary>
        /// Loads every texture named in the map from its resource path.
        /// </summary>
        public override void OnAfterDeserialization ()
        {
            base.OnAfterDeserialization ();
            if (textures == null)
                return;
            foreach (var kvp in textures)
                kvp.Value?.OnAfterDeserialization ();
        }
    }
}
