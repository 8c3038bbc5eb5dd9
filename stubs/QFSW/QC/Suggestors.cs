// Stand-in for the console library's suggestion framework: suggestors turn the tags of the parameter being typed into completions.
using System;
using System.Collections.Generic;
using System.Linq;

namespace QFSW.QC
{
    /// <summary>A marker a parameter carries so that suggestors know what to offer for it.</summary>
    public interface IQcSuggestorTag
    {
    }

    /// <summary>Put on a parameter: hands the suggestor tags it stands for to the suggestion context.</summary>
    [AttributeUsage(AttributeTargets.Parameter, AllowMultiple = true, Inherited = false)]
    public abstract class SuggestorTagAttribute : Attribute
    {
        public abstract IQcSuggestorTag[] GetSuggestorTags();
    }

    public struct SuggestorOptions
    {
        public bool CaseSensitive;
    }

    public class SuggestionContext
    {
        /// <summary>The text typed so far for the argument being completed.</summary>
        public string Prompt;
        public Type TargetType;
        public IQcSuggestorTag[] Tags = Array.Empty<IQcSuggestorTag>();

        public bool HasTag<T>() where T : IQcSuggestorTag
        {
            return Tags.OfType<T>().Any();
        }

        public T GetTag<T>() where T : IQcSuggestorTag
        {
            foreach (IQcSuggestorTag tag in Tags)
            {
                if (tag is T match)
                    return match;
            }
            throw new ArgumentException($"The suggestion context has no tag of type {typeof(T).Name}");
        }
    }

    public interface IQcSuggestion
    {
        string FullSignature { get; }
        bool MatchesPrompt(string prompt);
        string GetCompletion(string prompt);
    }

    /// <summary>A plain string offered as a completion; a single literal is quoted when it holds spaces.</summary>
    public class RawSuggestion : IQcSuggestion
    {
        private readonly string value;
        private readonly bool singleLiteral;

        public string FullSignature => value;

        public RawSuggestion(string value, bool singleLiteral = false)
        {
            this.value = value ?? string.Empty;
            this.singleLiteral = singleLiteral;
        }

        public bool MatchesPrompt(string prompt)
        {
            return string.IsNullOrEmpty(prompt) || value.StartsWith(prompt.Trim('"'), StringComparison.OrdinalIgnoreCase);
        }

        public string GetCompletion(string prompt)
        {
            return singleLiteral && value.Any(char.IsWhiteSpace) ? "\"" + value + "\"" : value;
        }
    }

    public interface IQcSuggestor
    {
        IEnumerable<IQcSuggestion> GetSuggestions(SuggestionContext context, SuggestorOptions options);
    }

    /// <summary>A suggestor over a set of items: each item that matches the prompt becomes a suggestion.</summary>
    public abstract class BasicQcSuggestor<TItem> : IQcSuggestor
    {
        protected abstract bool CanProvideSuggestions(SuggestionContext context, SuggestorOptions options);
        protected abstract IQcSuggestion ItemToSuggestion(TItem item);
        protected abstract IEnumerable<TItem> GetItems(SuggestionContext context, SuggestorOptions options);

        public IEnumerable<IQcSuggestion> GetSuggestions(SuggestionContext context, SuggestorOptions options)
        {
            if (!CanProvideSuggestions(context, options))
                return Enumerable.Empty<IQcSuggestion>();
            IEnumerable<TItem> items = GetItems(context, options) ?? Enumerable.Empty<TItem>();
            return items.Select(ItemToSuggestion).Where(x => x != null && x.MatchesPrompt(context.Prompt)).ToList();
        }
    }
}
