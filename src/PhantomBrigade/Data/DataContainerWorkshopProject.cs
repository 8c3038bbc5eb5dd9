/*
 * A project does not store its own variants. Each of its two variant links names an entry of the
 * DataContainerWorkshopVariants library, and the getters look that entry up on every call, so they
 * return whatever the library currently holds. GetVariant builds on GetVariants, and both return
 * null rather than throwing when something is missing. ResolveText fills only the name.
 */
using System.Collections.Generic;
using YamlDotNet.Serialization;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// A workshop project: what it costs (resources, charges, base parts and base stats), how long
    /// it takes and at what rating, what it outputs (parts, subsystems, units, resources), and the
    /// variant libraries its primary and secondary variants come from.
    /// </summary>
    public class DataContainerWorkshopProject : DataContainerWithText, IDataContainerTagged
    {
        public bool hidden;
        public bool rewarded = true;
        public HashSet<string> tags;

        /// <summary>
        /// The processed flag is ignored, so both views return the same tags set.
        /// </summary>
        public HashSet<string> GetTags (bool processed) => tags;
        public bool IsHidden () => hidden;

        [DataEditor.SpriteName (true, 32f)]
        public string icon;

        /// <summary>
        /// These defaults apply when the data leaves duration or rating out.
        /// </summary>
        public float duration = 10f;
        public int rating = 1;
        public int inputCharges;
        public List<DataBlockResourceCost> inputResources;
        public SortedDictionary<string, int> basePartRequirements;
        public SortedDictionary<string, DataBlockOverworldEventSubcheckFloat> baseStatRequirements;

        public List<DataBlockWorkshopPart> outputParts;
        public List<DataBlockWorkshopSubsystem> outputSubsystems;
        public List<DataBlockWorkshopUnit> outputUnits;
        public List<DataBlockWorkshopOutputResource> outputResources;

        public DataBlockWorkshopVariantLink variantLinkPrimary;
        public DataBlockWorkshopVariantLink variantLinkSecondary;

        public DataBlockWorkshopTextSourceName textSourceName;
        public DataBlockWorkshopTextSourceSubtitle textSourceSubtitle;
        public DataBlockWorkshopTextSourceDesc textSourceDesc;

        [YamlIgnore]
        public string textName;

        public SortedDictionary<string, DataBlockWorkshopProjectVariant> GetVariantsPrimary () => GetVariants (variantLinkPrimary);
        public SortedDictionary<string, DataBlockWorkshopProjectVariant> GetVariantsSecondary () => GetVariants (variantLinkSecondary);

        public DataBlockWorkshopProjectVariant GetVariantPrimary (string variantKey) => GetVariant (variantLinkPrimary, variantKey);
        public DataBlockWorkshopProjectVariant GetVariantSecondary (string variantKey) => GetVariant (variantLinkSecondary, variantKey);

        private static SortedDictionary<string, DataBlockWorkshopProjectVariant> GetVariants (DataBlockWorkshopVariantLink link)
        {
            // A missing link or an empty key gives null, not an empty dictionary, so callers must
            // check for null.
            if (link == null || string.IsNullOrEmpty (link.key))
                return null;
            // The result is also null when the lookup yields no entry or the entry has no
            // variants.
            return DataMultiLinker<DataContainerWorkshopVariants>.GetEntry (link.key, false)?.variants;
        }

        private static DataBlockWorkshopProjectVariant GetVariant (DataBlockWorkshopVariantLink link, string variantKey)
        {
            var variants = GetVariants (link);
            // An empty variant key returns null without looking anything up.
            if (variants == null || string.IsNullOrEmpty (variantKey))
                return null;
            // TryGetValue makes an unknown variant key give null instead of a
            // KeyNotFoundException.
            return variants.TryGetValue (variantKey, out var variant) ? variant : null;
        }

        public override void ResolveText ()
        {
            // Only the header is read here; the subtitle and description text-source blocks are
            // not touched by this method.
            textName = DataManagerText.GetText ("workshop_projects", key + "__header", false);
        }
    }
}
