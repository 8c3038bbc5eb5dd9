/*
 * Lets a console parameter name a static method that produces suggestion strings, with the
 * attribute holding a tag whose delegate is bound to that method.
 */
using System;

namespace QFSW.QC.Suggestors.Tags
{
    public struct LookupStringTag : IQcSuggestorTag
    {
        public readonly LookupStringDelegate del;

        public LookupStringTag(Type delegateType, string delegateName)
        {
            // This binds to the static method named delegateName on delegateType and throws if no
            // matching method exists, so a bad name fails when the tag is built.
            del = (LookupStringDelegate)Delegate.CreateDelegate(typeof(LookupStringDelegate), delegateType, delegateName);
        }
    }

    public sealed class LookupStringAttribute : SuggestorTagAttribute
    {
        private readonly IQcSuggestorTag[] _tags;

        public LookupStringAttribute(Type delegateType, string delegateName)
        {
            _tags = new IQcSuggestorTag[]
            {
                new LookupStringTag(delegateType, delegateName)
            };
        }

        public override IQcSuggestorTag[] GetSuggestorTags() => _tags;
    }
}
