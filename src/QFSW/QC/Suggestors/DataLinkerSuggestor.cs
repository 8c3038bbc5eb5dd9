/*
 * Offers key names as autocomplete values for parameters carrying a DataLinkerAutocompleteTag, by
 * reflecting into DataMultiLinker closed over the tag's container type. The GetKeys method is
 * looked up once per container type and cached for later prompts.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using PhantomBrigade.Data;
using QFSW.QC.Suggestors.Tags;
using UnityEngine;

namespace QFSW.QC.Suggestors
{
    public class DataLinkerSuggestor : BasicQcSuggestor<string>
    {
        protected override bool CanProvideSuggestions(SuggestionContext context, SuggestorOptions options)
        {
            // An empty or whitespace-only prompt yields no suggestions, so keys are only fetched
            // once something has been typed.
            return context.HasTag<DataLinkerAutocompleteTag>() && !string.IsNullOrWhiteSpace(context.Prompt);
        }

        private readonly Dictionary<Type, object> dataDictionaries = new Dictionary<Type, object>();
        private readonly Dictionary<Type, PropertyInfo> keysGetters = new Dictionary<Type, PropertyInfo>();
        private readonly Dictionary<Type, MethodInfo> dataKeyMethods = new Dictionary<Type, MethodInfo>();
        
        protected override IQcSuggestion ItemToSuggestion(string commandName)
        {
            return new RawSuggestion(commandName, false);
        }

        protected override IEnumerable<string> GetItems(SuggestionContext context, SuggestorOptions options)
        {
            Type type = context.GetTag<DataLinkerAutocompleteTag>().dataContainerType;

            // FlattenHierarchy lets GetKeys be found even when it is a public static declared on a
            // base class of the closed generic type.
            if (!dataKeyMethods.ContainsKey(type))
            {
                dataKeyMethods[type] = typeof(DataMultiLinker<>)
                    .MakeGenericType(type)
                    .GetMethod("GetKeys", BindingFlags.Static | BindingFlags.Public | BindingFlags.FlattenHierarchy);
            }

            // Static call with no target and no arguments; a result that is not a List<string>
            // becomes null through the as cast.
            return dataKeyMethods[type].Invoke(null, null) as List<string>;
        }
    }
}
