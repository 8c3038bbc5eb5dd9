using System.Collections.Generic;
using PhantomBrigade.Functions;
using Sirenix.OdinInspector;
using UnityEngine;
using YamlDotNet.Serialization;
using PhantomBrigade.Data.DataEditor;

namespace PhantomBrigade.Data
{
    #region UI

    // Collection of UI data added to event entry
    public class DataBlockUnitCompositeAssignedEventUI
    {
        [SpriteName(true, 32f)]
        public string icon = null;

        public bool iconEmbedded = false;

        /// <summary>
        /// Name and description are excluded from YAML, so they are null on every loaded entry.
        /// </summary>
        [YamlIgnore]
        public string textName = null;

        [TextArea(1, 10)]
        [YamlIgnore]
        public string textDesc = null;
    }

    #endregion

    // Assignable event effects that can be broadcast or detonated by core actions or other functions
    public class DataBlockUnitCompositeAssignedEvent
    {
        /// <summary>
        /// Every member defaults to null, so any field left out of the data stays null.
        /// </summary>
        public DataBlockInt unitCount = null;

        // Icon and text
        public DataBlockUnitCompositeAssignedEventUI ui = null;
        
        // Affects source unit directly
        public List<ICombatFunction> functions = null;

        // Affects target trough source
        public List<ICombatFunctionTargeted> functionsTargeted = null;
    }
}
