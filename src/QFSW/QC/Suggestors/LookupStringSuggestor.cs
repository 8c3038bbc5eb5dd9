/*
 * Supplies suggestions for parameters tagged with LookupStringTag by calling the tag's delegate on
 * every request, so the list always reflects what that delegate returns at that moment.
 */
using System.Collections.Generic;
using QFSW.QC.Suggestors.Tags;

namespace QFSW.QC.Suggestors
{
    public class LookupStringSuggestor : BasicQcSuggestor<string>
    {
        protected override bool CanProvideSuggestions(SuggestionContext context, SuggestorOptions options)
        {
            return context.HasTag<LookupStringTag>();
        }

        protected override IQcSuggestion ItemToSuggestion(string commandName)
        {
            return new RawSuggestion(commandName, true);
        }

        protected override IEnumerable<string> GetItems(SuggestionContext context, SuggestorOptions options)
        {
            return context.GetTag<LookupStringTag>().del();
        }
    }
}
