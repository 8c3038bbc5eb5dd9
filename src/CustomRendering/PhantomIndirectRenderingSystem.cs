namespace CustomRendering
{
    /// <summary>
    /// Indirect instanced drawing of level props. Drawing belongs to the renderer, which this
    /// build does not have; only whether its buffers are held is kept.
    /// </summary>
    public static class PhantomIndirectRenderingSystem
    {
        public static bool rendererReleased { get; private set; }

        /// <summary>
        /// Releases the renderer's buffers once the level they drew is unloaded.
        /// </summary>
        public static void CleanupRenderer()
        {
            rendererReleased = true;
        }
    }
}
