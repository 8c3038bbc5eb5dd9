using System.Collections.Generic;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// Pronoun sets that event text variants are chosen by. A pilot's "pronoun" memory holds the
    /// 1-based position of its pronoun in the list.
    /// </summary>
    public static class TextVariantHelper
    {
        public static readonly List<string> pronouns = new List<string> { "she", "he", "they" };

        public static readonly Dictionary<string, int> pronounsToMemoryValues = new Dictionary<string, int>
        {
            { "she", 1 },
            { "he", 2 },
            { "they", 3 }
        };
    }
}
