/*
 * Stores a free-text comment, plus a read-only view of it that YAML ignores and whose setter
 * discards any assignment, so only comment is serialized.
 */
using System.Runtime.CompilerServices;
using UnityEngine;
using YamlDotNet.Serialization;

namespace PhantomBrigade.Data
{
	public class DataBlockComment
	{
		[TextArea(0, 10)]
		public string comment;

		[YamlIgnore]
		public string commentReadonly
		{
			get
			{
				return comment;
			}
			set
			{
			}
		}

		[YamlIgnore]
		[HideInInspector]
		private bool editMode;

		/// <summary>
		/// Saturation 0 makes this hue irrelevant, giving white at 0.66 alpha.
		/// </summary>
		private Color commentColor = UtilityColor.WithAlpha(Color.HSVToRGB(0.3f, 0f, 1f), 0.66f);
	}
}
