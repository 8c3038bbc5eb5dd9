/*
 * Pairs a tag recording which data container type to read keys from with an attribute that
 * attaches that tag to a console parameter.
 */
using System;

namespace QFSW.QC.Suggestors.Tags
{
    public struct DataLinkerAutocompleteTag : IQcSuggestorTag
    {
        public readonly Type dataContainerType;

        public DataLinkerAutocompleteTag(Type dataContainerType)
        {
            this.dataContainerType = dataContainerType;
        }
    }

    public sealed class DataLinkerAutocompleteAttribute : SuggestorTagAttribute
    {
        private readonly IQcSuggestorTag[] _tags;

        public DataLinkerAutocompleteAttribute(Type dataContainerType)
        {
            // The tag array is built once per attribute instance, and every call returns that same
            // array.
            _tags = new IQcSuggestorTag[]
            {
                new DataLinkerAutocompleteTag(dataContainerType)
            };
        }
        
        public override IQcSuggestorTag[] GetSuggestorTags() => _tags;
    }
}
