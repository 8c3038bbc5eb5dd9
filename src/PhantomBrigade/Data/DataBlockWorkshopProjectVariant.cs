/*
 * Describes one workshop project variant: an icon, optional rating and duration overrides, base
 * part and stat requirements, input multipliers, and tag maps for produced parts, subsystems and
 * units. Name and description are excluded from YAML and are filled in by
 * DataContainerWorkshopVariants when it resolves text.
 */
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using PhantomBrigade.Data.DataEditor;
using UnityEngine;
using YamlDotNet.Serialization;

namespace PhantomBrigade.Data
{
	public class DataBlockWorkshopProjectVariant
	{
		[YamlIgnore]
		public string textName;

		[YamlIgnore]
		[TextArea(1, 10)]
		public string textDesc;

		[SpriteName(true, 32f)]
		public string icon;

		/// <summary>
		/// As class wrappers, these fields can be left null, which a plain int or float cannot.
		/// </summary>
		public DataBlockInt ratingOverride;

		public DataBlockFloat durationMultiplier;

		public SortedDictionary<string, int> basePartRequirements;

		public SortedDictionary<string, DataBlockOverworldEventSubcheckFloat> baseStatRequirements;

		public DataBlockFloat inputChargeMultiplier;

		public SortedDictionary<string, float> inputResourceMultipliers;

		public SortedDictionary<string, bool> outputPartTags;

		public SortedDictionary<string, bool> outputSubsystemTags;

		public SortedDictionary<string, bool> outputUnitTags;
	}
}
