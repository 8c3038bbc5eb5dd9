using System.Collections.Generic;
using YamlDotNet.Serialization;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// A comms message sent in combat by one of the comms sources; one line of its text is picked
    /// at random when it is shown.
    /// </summary>
    public class DataContainerCombatComms : DataContainerWithText
    {
        public string source;

        /// <summary>
        /// The variants of the message, read from the "scenario_comms" text as "cm_{key}_{index}".
        /// </summary>
        [YamlIgnore]
        public List<string> textContent;

        public int textContentCount = 1;

        public override void ResolveText ()
        {
            textContent = new List<string> (textContentCount);
            for (int i = 0; i < textContentCount; ++i)
                textContent.Add (DataManagerText.GetText ("scenario_comms", $"cm_{key}_{i}", false));
        }
    }
}
