/*
 * Serializable record of three plain strings: name, desc and role.
 */
using System;

using Sirenix.OdinInspector;

namespace PhantomBrigade.Data
{
    [Serializable]
    public class DataBlockIdentifiable
    {
        public string name;

        public string desc;

        public string role;
    }
}
