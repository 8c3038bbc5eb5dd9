using PhantomBrigade.Data.UI;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// Shortcuts to the settings containers, each read through its linker (and so loaded on first use).
    /// </summary>
    public static class DataShortcuts
    {
        public static DataContainerSettingsDebug debug => DataLinker<DataContainerSettingsDebug>.data;
        public static DataContainerSettingsSimulation sim => DataLinker<DataContainerSettingsSimulation>.data;
        public static DataContainerSettingsAnimation anim => DataLinker<DataContainerSettingsAnimation>.data;
        public static DataContainerSettingsAI ai => DataLinker<DataContainerSettingsAI>.data;
        public static DataContainerSettingsOverworld overworld => DataLinker<DataContainerSettingsOverworld>.data;
        public static DataContainerSettingsEscalation escalation => DataLinker<DataContainerSettingsEscalation>.data;
        public static DataContainerSettingsPilot pilots => DataLinker<DataContainerSettingsPilot>.data;
        public static DataContainerSettingsCamera cam => DataLinker<DataContainerSettingsCamera>.data;
        public static DataContainerSettingsMusic music => DataLinker<DataContainerSettingsMusic>.data;
        public static DataContainerAnimationAudioSettings audio => DataLinker<DataContainerAnimationAudioSettings>.data;
        public static DataContainerUI ui => DataLinker<DataContainerUI>.data;

        /// <summary> The colours and toggles of the debug drawing, kept with the interface settings. </summary>
        public static DataBlockDebugDrawing uiDebug => DataLinker<DataContainerUI>.data.debugDrawing;

        /// <summary>
        /// The animation settings as read for units; converts from the animation settings container.
        /// </summary>
        public class DataContainerUnitAnimationShortcuts
        {
            public readonly DataContainerSettingsAnimation settings;

            public DataContainerUnitAnimationShortcuts(DataContainerSettingsAnimation settings)
            {
                this.settings = settings;
            }

            public static implicit operator DataContainerUnitAnimationShortcuts(DataContainerSettingsAnimation settings)
            {
                return settings != null ? new DataContainerUnitAnimationShortcuts(settings) : null;
            }
        }
    }
}
