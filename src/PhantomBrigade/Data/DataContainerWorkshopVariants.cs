/*
 * Holds workshop project variants by key and, when text is resolved, fills each variant's name and
 * description from the workshop_variants text table.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

namespace PhantomBrigade.Data
{
	[Serializable]
	public class DataContainerWorkshopVariants : DataContainerWithText
	{
		public override void ResolveText()
		{
			if (variants == null)
			{
				return;
			}
			foreach (KeyValuePair<string, DataBlockWorkshopProjectVariant> variant in variants)
			{
				string key = variant.Key;
				DataBlockWorkshopProjectVariant value = variant.Value;
				// Null variants and empty keys are skipped, so those entries keep whatever text
				// they already had.
				if (value != null && !string.IsNullOrEmpty(key))
				{
					// Keys join the container key and variant key with a double underscore:
					// container proj with variant a reads proj__a_name and proj__a_text.
					value.textName = DataManagerText.GetText("workshop_variants", base.key + "__" + key + "_name", replaceTagsInText: false);
					value.textDesc = DataManagerText.GetText("workshop_variants", base.key + "__" + key + "_text", replaceTagsInText: false);
				}
			}
		}

		public SortedDictionary<string, DataBlockWorkshopProjectVariant> variants = new SortedDictionary<string, DataBlockWorkshopProjectVariant>();
	}
}
