/*
 * Wraps a label in <b> tags so rich-text debug output shows it bold.
 */
namespace PhantomBrigade.AIOverworld.BT.Nodes {
    public static class VariableSourceUtility {
        public static string GetVariableDebugString(string p_text) {
            return "<b>" + p_text + "</b>";
        }
    }
}
