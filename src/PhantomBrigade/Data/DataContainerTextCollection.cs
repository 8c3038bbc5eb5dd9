using System;
using System.Collections.Generic;

namespace PhantomBrigade.Data
{
    [Serializable]
    public class DataBlockTextCollectionLibrary : DataContainer
    {
        /// <summary>
        /// A HashSet collapses duplicate tags into one.
        /// </summary>
        public HashSet<string> tags = new HashSet<string>();
        public DataBlockTextNote noteWriter;

        /// <summary> Keys of the database entries in this sector. </summary>
        public List<string> entries = new List<string>();

        /// <summary>
        /// This defaults to true, matching the default temp flag on main entries.
        /// </summary>
        public bool temp = true;
    }

    [Serializable]
    public class DataBlockTextCollectionLocalized : DataContainer
    {
        /// <summary> Keys of the database entries in this sector. </summary>
        public List<string> entries = new List<string>();

        /// <summary> Original text in English. </summary>
        public List<string> entriesEng = new List<string>();
    }

    [Serializable]
    public class DataContainerTextCollectionLocalization : DataContainer
    {
        /// <summary> Keys of the database entries in this sector. </summary>
        public List<string> entries = new List<string>();
    }
}
