using UnityEngine;
using YamlDotNet.Serialization;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// A unit stat: the limits its value is held to in a part and in a unit (fixed, or read from
    /// other stats), how subsystem values combine into it, and how the interface shows it.
    /// </summary>
    public class DataContainerUnitStat : DataContainerWithText
    {
        public bool derived;
        public bool averageSubsystemMultipliers;
        public DataBlockFloat scale;
        public DataBlockFloat increasePerLevel;

        public DataBlockFloat minInPart;
        public DataBlockFloat maxInPart;
        public DataBlockFloat minInUnit;
        public DataBlockFloat maxInUnit;
        public string minFromStat;
        public string maxFromStat;

        public DataBlockUnitStatFlags flags;
        public DataBlockUnitStatStatusRelationship statusLink;

        public bool showInList;
        public bool exposedPerPart;
        public bool exposedPerSubsystem;
        public bool exposedPerUnit;

        public int uiPriority;

        /// <summary>
        /// The display order, as the sorted views of the stat library read it.
        /// </summary>
        [YamlIgnore]
        public int priority => uiPriority;

        /// <summary>
        /// A stat with an output icon is listed among the outputs of a part.
        /// </summary>
        [YamlIgnore]
        public bool output => !string.IsNullOrEmpty (uiIconOutput);
        public bool rounded;

        /// <summary>
        /// A separator line is drawn above the stat in stat lists.
        /// </summary>
        public bool uiSeparator;
        public bool uiPercentage;
        public bool uiComparisonInverted;
        public float uiMultiplier = 1f;
        public float uiLimit;
        public Color uiColor = new Color (1f, 1f, 1f, 1f);

        [DataEditor.SpriteName (true, 32f)]
        public string uiIcon;

        [DataEditor.SpriteName (true, 32f)]
        public string uiIconOutput;
        public Color uiColorOutput = new Color (1f, 1f, 1f, 1f);

        [YamlIgnore]
        public string textName;

        [YamlIgnore]
        public string textDesc;

        public override void ResolveText ()
        {
            textName = DataManagerText.GetText ("unit_stats", key + "__header", false);
            textDesc = DataManagerText.GetText ("unit_stats", key + "__text", false);
        }
    }
}
