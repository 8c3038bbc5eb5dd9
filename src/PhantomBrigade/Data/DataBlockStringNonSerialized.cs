using YamlDotNet.Serialization;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// A short text that is resolved from the text library at load and never written to YAML; the
    /// block itself only marks in the data that the text is there.
    /// </summary>
    public class DataBlockStringNonSerialized
    {
        [YamlIgnore]
        public string s;
    }
}
