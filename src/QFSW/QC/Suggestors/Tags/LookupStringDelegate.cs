/*
 * Declares a parameterless callback type that produces a sequence of strings.
 */
using System.Collections.Generic;

namespace QFSW.QC.Suggestors.Tags
{
    public delegate IEnumerable<string> LookupStringDelegate();
}
