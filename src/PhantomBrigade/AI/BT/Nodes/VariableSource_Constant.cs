/*
 * Lets a literal float stand wherever tree nodes take a float variable source; the value is set
 * once at construction.
 */
using System;
using UnityEngine;
using YamlDotNet.Serialization;

namespace PhantomBrigade.AI.BT.Nodes {
	// value that never changes
	[Serializable]
	public class VariableSource_Constant : IVariableSource<float> {
		[YamlForce]
		private float m_value;

		public VariableSource_Constant(float p_value) {
			m_value = p_value;
		}
		/// <summary>
		/// The entity argument is ignored, so null works too.
		/// </summary>
		public float GetValue(AIEntity p_entity) {
			return m_value;
		}

		public override string ToString() {
			return VariableSourceUtility.GetVariableDebugString(string.Format("Constant({0})", m_value));
		}
	}
}
