namespace CustomRendering
{
    /// <summary>
    /// Hands the instanced render batches of the loaded level to the renderer. Drawing belongs to
    /// the renderer, which this build does not have; only whether batches are out is kept.
    /// </summary>
    public static class ECSRenderingBatcher
    {
        public static bool batchesSubmitted { get; private set; }

        public static void SubmitBatches()
        {
            batchesSubmitted = true;
        }

        /// <summary>
        /// Drops every submitted batch, e.g. when combat is torn down.
        /// </summary>
        public static void FullCleanup()
        {
            batchesSubmitted = false;
        }
    }
}
