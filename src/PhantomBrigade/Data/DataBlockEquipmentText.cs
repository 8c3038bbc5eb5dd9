/*
 * Name and description text blocks. Each keeps its string out of YAML and has a split flag that
 * defaults to true.
 */
using UnityEngine;
using YamlDotNet.Serialization;

namespace PhantomBrigade.Data {
	public class DataBlockEquipmentTextName {
		[YamlIgnore]
		public string s;
		public bool split = true;
	}
	
	public class DataBlockEquipmentTextDesc {
		[TextArea (1, 10)]
		[YamlIgnore]
		public string s;
		public bool split = true;
	}
}
