/*
 * Wraps text in Unity rich-text bold tags for debug display of variable sources.
 */
using YamlDotNet.Serialization;

namespace PhantomBrigade.AI.BT.Nodes
{
    using Components;

    public static class VariableSourceUtility
    {
        public static string GetVariableDebugString(string p_text) =>
            $"<b>{p_text}</b>";
    }
}
