/*
 * Parent reference by key, plus a hierarchy string that is neither serialized nor shown in the
 * inspector.
 */
using UnityEngine;
using YamlDotNet.Serialization;

namespace PhantomBrigade.Data {
	public class DataBlockPartPresetParent {
		public string key;

		[HideInInspector]
		[YamlIgnore]
		public string hierarchy;

		[HideInInspector]
		[YamlIgnore]
		private string hierarchyProperty {
			get {
				// Yields an empty string unless
				// DataMultiLinkerPartPreset.Presentation.showHierarchy is set; otherwise it
				// returns the stored hierarchy.
				if (!DataMultiLinkerPartPreset.Presentation.showHierarchy) {
					return string.Empty;
				}
				
				return hierarchy;
			}
		}
	}
}
