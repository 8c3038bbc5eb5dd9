/*
 * Shows a subsystem, or an equipment group, as a badge with a name, a caption, an icon and a
 * tooltip, and widens the background to fit the text. The subsystem overload walks the whole stat
 * library and lists each stat that the subsystem sets to a nonzero value, using the final computed
 * value. Targeted stats get their own paragraph with a socket and hardpoint line. The tooltip then
 * adds the description and a fused or customizable note. The shared builder is cleared at the
 * start of each call.
 */
using UnityEngine;
using PhantomBrigade.Data;
using System.Text;

public class CIHelperSubsystemBlock : MonoBehaviour
{
	private const int targetModeNone = 0;
	/// <summary>
	/// A targetMode of 3 is shown as a plain multiplier, and any other nonzero mode as a signed
	/// percent.
	/// </summary>
	private const int targetModeMultiplier = 3;

	private StringBuilder sb = new StringBuilder();

	public CIButton button;
	public Color colorDefault;
	public Color colorFused;
	public UILabel labelSubsystem;
	public UILabel labelHardpoint;
	public UISprite spriteIcon;
	public UISprite spriteBackground;

	public void Activate(EquipmentEntity subsystem)
	{
		// A subsystem without a parent part is logged and skipped, and the badge keeps its
		// previous content.
		if (!subsystem.hasSubsystemParentPart)
		{
			Debug.LogWarning($"Failed at displaying subsystem {subsystem.nameInternal.s} ({subsystem.id.id}) due to it lacking parent part");
			return;
		}

		var data = subsystem.dataLinkSubsystem.data;
		var hardpoint = DataMultiLinker<DataContainerSubsystemHardpoint>.GetEntry(subsystem.subsystemParentPart.hardpoint, false);
		bool isFused = subsystem.isFused;

		string actualName = data.textNameProcessed?.s;
		string actualNameFinal = string.IsNullOrEmpty(actualName) ? data.key : actualName;
		// Names fall back to the data keys when no display text is set.
		string hardpointFinal = string.IsNullOrEmpty(hardpoint.textName) ? hardpoint.key : hardpoint.textName;

		// The object is switched off while the texts change and on again before the label widths
		// are read below.
		gameObject.SetActive(false);
		labelSubsystem.text = actualNameFinal;
		labelHardpoint.text = hardpointFinal;
		spriteIcon.spriteName = hardpoint.icon;
		gameObject.SetActive(true);

		// The width is 80 plus the wider label, rounded up to a multiple of 24. A 100 px label
		// gives 180 → 7.5 → 8 → 192.
		float widthDesired = 80 + Mathf.Max(labelSubsystem.width, labelHardpoint.width);
		widthDesired /= 24f;
		widthDesired = Mathf.Ceil(widthDesired);
		widthDesired *= 24f;
		spriteBackground.width = Mathf.RoundToInt(widthDesired);

		// Generate subsystem stat description

		sb.Clear();

		var statsSubsystem = data.statsProcessed;
		var statsLibrary = DataMultiLinker<DataContainerUnitStat>.data;
		int statsCount = 0;
		bool breakRequired = false;

		// The loop runs over the library rather than the subsystem's stats, so lines follow
		// library order and library stats the subsystem lacks are skipped.
		foreach (var keyValuePair in statsLibrary)
		{
			string statName = keyValuePair.Key;
			var statData = keyValuePair.Value;

			bool statUsed = statsSubsystem.ContainsKey(statName);

			var statUsedData = statUsed ? statsSubsystem[statName] : null;
			int targetMode = statUsed ? statUsedData.targetMode : targetModeNone;
			bool targeted = targetMode != targetModeNone;

			// Targeting needs an entry, so this skips exactly the stats the subsystem does not
			// set.
			if (!targeted && !statUsed)
				continue;

			if (UtilityMath.RoughlyEqual(statsSubsystem[statName].value, 0f))
				continue;

			float finalStatValue = DataHelperStats.GetFinalStatForSubsystem(statName, subsystem, out _, -1, null, 1f);

			// breakRequired is set after each targeted block, so the next line starts after a
			// blank line. A targeted block adds its own leading blank line unless one was just
			// written, so targeted blocks always stand apart.
			bool breakRequiredPrevious = breakRequired;

			if (breakRequired)
			{
				sb.Append("\n");
				breakRequired = false;
			}

			if (!targeted)
			{
				// Rounded stats and whole values show as integers; other values show two decimals.
				string statValueTextModified = statData.rounded || UtilityMath.RoughlyEqual(
					finalStatValue % 1, 0.0f)
						? Mathf.RoundToInt(finalStatValue).ToString()
						: finalStatValue.ToString("F2");

				sb.Append(statValueTextModified + " [aa]—[ff] " + statData.textName + "\n");
			}
			else
			{
				// Modifer value

				string sign = (targetMode == targetModeMultiplier) ? string.Empty : (finalStatValue > 0 ? "+" : "-");
				// Percent mode turns 0.25 into "+25%" and -0.1 into "-10%", while multiplier mode
				// turns 1.5 into "1.5" with no sign.
				string statValueTextModified = targetMode == targetModeMultiplier ? finalStatValue.ToString("0.##") : $"{sign}{Mathf.RoundToInt(finalStatValue * 100f)}%";

				if (!breakRequiredPrevious)
				{
					sb.Append("\n");
				}

				sb.Append(statValueTextModified + " [aa]—[ff] " + statData.textName + "\n");

				// Eligible socket info

				var statEntry = statsSubsystem[statName];
				// The same targetSocket key is looked up in both the socket and hardpoint tables.
				// The four branches below print whichever names exist, with the localized "current
				// part" text in place of a missing socket.
				DataContainerPartSocket socketData = DataMultiLinker<DataContainerPartSocket>.GetEntry(statEntry.targetSocket, false);
				DataContainerSubsystemHardpoint hardpointData = DataMultiLinker<DataContainerSubsystemHardpoint>.GetEntry(statEntry.targetSocket, false);

				breakRequired = true;

				if (socketData != null)
				{
					if (hardpointData != null)
					{
						sb.Append("[aa]└[ff] " + socketData.textName + " / " + hardpointData.textName + "\n");
					}
					else
					{
						sb.Append("[aa]└[ff] " + socketData.textName + "\n");
					}
				}
				else if (hardpointData != null)
				{
					sb.Append("[aa]└[ff] " + Txt.Get("ui_base", "inventory_info_current_part", false) + " / " + hardpointData.textName + "\n");
				}
				else
				{
					sb.Append("[aa]└[ff] " + Txt.Get("ui_base", "inventory_info_current_part", false) + "\n");
				}
			}

			statsCount += 1;
		}

		// The stat list is followed by a gap, the description (or localized placeholder text when
		// it is empty) and then the fused or customizable note.
		sb.Append("\n\n");

		string actualDescription = data.textDescProcessed?.s;
		string actualDescriptionFinal = 
			!string.IsNullOrEmpty(actualDescription) ? 
			actualDescription : Txt.Get("ui_base", "inventory_info_no_description", false);
		sb.Append(actualDescriptionFinal);
		sb.Append("\n\n");

		if (isFused)
		{
			sb.Append(Txt.Get("ui_base", "inventory_info_subsystem_fused_name", false));
			sb.Append("[aa]: ");
			sb.Append(Txt.Get("ui_base", "inventory_info_subsystem_fused_desc", false));
			sb.Append("[ff]");
		}
		else
		{
			sb.Append(Txt.Get("ui_base", "inventory_info_subsystem_customizable_name", false));
			sb.Append("[aa]: ");
			sb.Append(Txt.Get("ui_base", "inventory_info_subsystem_customizable_desc", false));
			sb.Append("[ff]");
		}

		button.tooltipContent = sb.ToString();
	}

	/// <summary>
	/// An unknown group type gets the "feature" caption. The sizing rule is the same as for
	/// subsystems.
	/// </summary>
	public void Activate(DataContainerEquipmentGroup group)
	{
		gameObject.SetActive(false);

		switch (group.type)
		{
			case "manufacturer":
				labelHardpoint.text = Txt.Get("ui_base", "inventory_info_part_manufacturer", false);
				break;
			case "trait":
				labelHardpoint.text = Txt.Get("ui_base", "inventory_info_part_trait", false);
				break;
			case "category":
				labelHardpoint.text = Txt.Get("ui_base", "inventory_info_part_category", false);
				break;
			default:
				labelHardpoint.text = Txt.Get("ui_base", "inventory_info_part_feature", false);
				break;
		}

		labelSubsystem.text = group.textName;
		spriteIcon.spriteName = group.icon;
		gameObject.SetActive(true);

		float widthDesired = 80 + Mathf.Max(labelSubsystem.width, labelHardpoint.width);
		widthDesired /= 24f;
		widthDesired = Mathf.Ceil(widthDesired);
		widthDesired *= 24f;
		spriteBackground.width = Mathf.RoundToInt(widthDesired);

		button.tooltipContent = group.textDesc;
	}

	public void Deactivate()
	{
		gameObject.SetActive(false);
	}
}
