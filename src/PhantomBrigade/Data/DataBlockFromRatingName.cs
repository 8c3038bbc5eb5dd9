/*
 * Extends the rating range with a name string that YAML serialization skips.
 */
using Sirenix.OdinInspector;
using YamlDotNet.Serialization;

namespace PhantomBrigade.Data {
    public class DataBlockFromRatingName : DataBlockFromRating {
        [YamlIgnore]
        public string s;
    }
}
