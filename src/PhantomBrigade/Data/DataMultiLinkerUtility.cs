using System;
using System.Collections.Generic;
using System.Linq;

namespace PhantomBrigade.Data
{
    /// <summary>
    /// The hooks the linkers register per container type: what runs after a library is read, how
    /// its text is resolved, and what wraps the export of its text into the text library.
    /// </summary>
    public static class DataMultiLinkerUtility
    {
        private static Type[] typesInAssembly;
        private static readonly Dictionary<Type, List<System.Action>> callbacksOnAfterDeserialization = new Dictionary<Type, List<System.Action>>();
        private static readonly Dictionary<Type, System.Action> callbacksOnTextResolution = new Dictionary<Type, System.Action>();
        private static readonly Dictionary<Type, KeyValuePair<System.Action, System.Action>> callbacksOnTextExport = new Dictionary<Type, KeyValuePair<System.Action, System.Action>>();

        /// <summary>
        /// The text of the type lives in one sector: it becomes the type's only sector key.
        /// </summary>
        public static void RegisterStandardTextHandling(Type dataType, ref List<string> textSectorKeys, string sectorKey)
        {
            textSectorKeys = new List<string> { sectorKey };
        }

        public static void RegisterOnTextExport(Type dataType, System.Action onBeforeExport, System.Action onAfterExport)
        {
            if (dataType == null)
                return;
            callbacksOnTextExport[dataType] = new KeyValuePair<System.Action, System.Action>(onBeforeExport, onAfterExport);
        }

        /// <summary>
        /// Adds a callback run after every load of the type's library, in the order registered; a
        /// callback registered again is kept once.
        /// </summary>
        public static void RegisterOnAfterDeserialization(Type dataType, System.Action callback)
        {
            if (dataType == null || callback == null)
                return;
            if (!callbacksOnAfterDeserialization.TryGetValue(dataType, out var callbacks))
            {
                callbacks = new List<System.Action>();
                callbacksOnAfterDeserialization.Add(dataType, callbacks);
            }
            if (!callbacks.Contains(callback))
                callbacks.Add(callback);
        }

        public static void RegisterTextResolution(Type dataType, System.Action callback)
        {
            if (dataType == null || callback == null)
                return;
            callbacksOnTextResolution[dataType] = callback;
        }

        public static void OnAfterDeserialization(Type dataType)
        {
            if (dataType != null && callbacksOnAfterDeserialization.TryGetValue(dataType, out var callbacks))
            {
                foreach (var callback in callbacks.ToArray())
                    callback.Invoke();
            }
        }

        /// <summary>
        /// Resolves the text of every loaded library with text again, e.g. after the language changed.
        /// </summary>
        public static void ResolveTextInLoadedData()
        {
            foreach (var callback in callbacksOnTextResolution.Values.ToList())
                callback.Invoke();
        }

        /// <summary>
        /// The classes deriving directly from the given generic linker with the given container type,
        /// e.g. DataMultiLinkerCreditsGroup for DataMultiLinker&lt;DataContainerCreditsGroup&gt;.
        /// </summary>
        public static List<Type> FindLinkerTypes(Type genericLinker, Type dataType)
        {
            Type closed = genericLinker.MakeGenericType(dataType);
            if (typesInAssembly == null)
                typesInAssembly = typeof(DataMultiLinkerUtility).Assembly.GetTypes();
            return typesInAssembly.Where(type => !type.IsAbstract && type.BaseType == closed).ToList();
        }
    }
}
