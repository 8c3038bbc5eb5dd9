/*
 * Objective block whose YAML holds a blueprint key, a name suffix and tags. The internal name and
 * the memory key are not serialized; OnAfterDeserialization derives them after loading.
 */
using System.Collections.Generic;
using YamlDotNet.Serialization;

namespace PhantomBrigade.Data {
	public class DataBlockProvinceWarObjectiveDecisive {
		public string blueprintKey;
		
		public string nameInternalSuffix;

		[YamlIgnore]
		public string nameInternal;
		
		[YamlIgnore]
		public string memoryKeyOnClear;

		/// <summary>
		/// Needs both key and suffix to be non-empty, or neither field changes. With key "p1" and
		/// suffix "a", nameInternal becomes "p1_a" and the memory key ends in "_a".
		/// </summary>
		public void OnAfterDeserialization(string key) {
			if (!string.IsNullOrEmpty(key) && !string.IsNullOrEmpty(nameInternalSuffix)) {
				nameInternal = key + "_" + nameInternalSuffix;
				memoryKeyOnClear = OverworldMemoryKeys.province_auto_cleared + "_" + nameInternalSuffix;
			}
		}
		
		public bool tagsUsed = true;
		
		public Dictionary<string, bool> tags = new Dictionary<string, bool>();
	}
}
