/*
 * Extends the rating range with a multi-line text that YAML serialization skips.
 */
using UnityEngine;
using YamlDotNet.Serialization;

namespace PhantomBrigade.Data {
    public class DataBlockFromRatingDesc : DataBlockFromRating {
        [YamlIgnore]
        [TextArea (1, 10)]
        public string s;
    }
}
