/*
 * Holds a pilot's appearance as string keys plus a list of blend shape weights, and builds
 * independent copies through the copy constructor, which hands the work to CopyFrom.
 */
using System.Collections.Generic;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// How a pilot looks: model, skin, hair, eyes, accessories, face and body blend presets,
    /// extra blend shapes and portrait. Every value is a key into the pilot settings. version tells
    /// saves of older appearance formats apart.
    /// </summary>
    public class DataBlockPilotAppearance
    {
        public int version;
        public string model;

        public string skinMain;
        public string skinOverlay;
        public string skinTintPreset;

        public string hairMain;
        public string hairMainTintPreset;
        public string hairFacial;
        public string hairFacialTintPreset;
        public string hairEyebrows;
        public string eyesTintPreset;

        public string accessoryHeadTop;
        public string accessoryHeadTopVariant;
        public string accessoryHeadFront;
        public string accessoryHeadFrontVariant;

        public string blendPresetArchetype;
        public string blendPresetBuild;
        public string blendPresetFaceVariationJaw;
        public string blendPresetFaceVariationNose;
        /// <summary>
        /// Per-shape weights applied on top of the presets; this is the only field CopyFrom copies
        /// entry by entry.
        /// </summary>
        public List<DataBlockPilotBlendShape> blendShapes;

        public string portrait;
        public string portraitVariant;

        /// <summary>
        /// Leaves every key null and version 0.
        /// </summary>
        public DataBlockPilotAppearance () { }

        public DataBlockPilotAppearance (DataBlockPilotAppearance source)
        {
            // A null source leaves the new instance as the parameterless constructor would.
            CopyFrom (source);
        }

        /// <summary>
        /// Copies every value of the source; the blend shapes are copied, not shared.
        /// </summary>
        public void CopyFrom (DataBlockPilotAppearance source)
        {
            // A null source leaves this instance unchanged; it does not clear the fields.
            if (source == null)
                return;

            // Strings are immutable, so sharing their references still keeps the two appearances
            // independent of each other.
            version = source.version;
            model = source.model;
            skinMain = source.skinMain;
            skinOverlay = source.skinOverlay;
            skinTintPreset = source.skinTintPreset;
            hairMain = source.hairMain;
            hairMainTintPreset = source.hairMainTintPreset;
            hairFacial = source.hairFacial;
            hairFacialTintPreset = source.hairFacialTintPreset;
            hairEyebrows = source.hairEyebrows;
            eyesTintPreset = source.eyesTintPreset;
            accessoryHeadTop = source.accessoryHeadTop;
            accessoryHeadTopVariant = source.accessoryHeadTopVariant;
            accessoryHeadFront = source.accessoryHeadFront;
            accessoryHeadFrontVariant = source.accessoryHeadFrontVariant;
            blendPresetArchetype = source.blendPresetArchetype;
            blendPresetBuild = source.blendPresetBuild;
            blendPresetFaceVariationJaw = source.blendPresetFaceVariationJaw;
            blendPresetFaceVariationNose = source.blendPresetFaceVariationNose;
            portrait = source.portrait;
            portraitVariant = source.portraitVariant;

            // A null list stays null rather than becoming empty, so the copy keeps the difference
            // between no list and an empty one.
            if (source.blendShapes == null)
                blendShapes = null;
            else
            {
                // Each entry gets its own copy through the blend shape copy constructor, and null
                // entries stay null so positions line up: a source of [a, null, b] gives three
                // entries with the middle one null.
                blendShapes = new List<DataBlockPilotBlendShape> (source.blendShapes.Count);
                foreach (var blendShape in source.blendShapes)
                    blendShapes.Add (blendShape != null ? new DataBlockPilotBlendShape (blendShape) : null);
            }
        }
    }
}
