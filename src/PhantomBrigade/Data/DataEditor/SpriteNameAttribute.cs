using System;

namespace PhantomBrigade.Data.DataEditor
{
    /// <summary>
    /// Marks a string field holding the name of a sprite of the interface atlas, for the data
    /// editor to show as a preview of the given height.
    /// </summary>
    [AttributeUsage(AttributeTargets.Field | AttributeTargets.Property)]
    public class SpriteNameAttribute : Attribute
    {
        public readonly bool preview;
        public readonly float previewHeight;

        public SpriteNameAttribute(bool preview, float previewHeight = 32f)
        {
            this.preview = preview;
            this.previewHeight = previewHeight;
        }
    }
}
