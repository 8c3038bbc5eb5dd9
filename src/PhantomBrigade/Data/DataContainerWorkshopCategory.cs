using System.Collections.Generic;
using YamlDotNet.Serialization;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// A category of the workshop: the projects carrying its tags are listed under it.
    /// </summary>
    public class DataContainerWorkshopCategory : DataContainerWithText
    {
        public int priority;

        [DataEditor.SpriteName (true, 32f)]
        public string icon;
        public HashSet<string> tags;

        [YamlIgnore]
        public string textName;

        [YamlIgnore]
        public string textDesc;

        public override void ResolveText ()
        {
            textName = DataManagerText.GetText ("workshop_categories", key + "__header", false);
            textDesc = DataManagerText.GetText ("workshop_categories", key + "__text", false);
        }
    }
}
