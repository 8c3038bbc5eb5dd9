using System.Collections.Generic;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// Where a text of a workshop project comes from: a shared text (key picked among the shared
    /// keys of its kind) or the text of the project's group, part, subsystem or hardpoint.
    /// </summary>
    public abstract class DataBlockWorkshopTextSource
    {
        public WorkshopTextSource source = WorkshopTextSource.Shared;
        public string key;

        /// <summary>
        /// The shared text keys this kind of text can pick from.
        /// </summary>
        protected abstract IEnumerable<string> GetSharedKeys ();

        /// <summary>
        /// Whether the short form of a text fits here; names and subtitles prefer it.
        /// </summary>
        protected virtual bool IsShortTextPreferred ()
        {
            return true;
        }
    }
}
