/*
 * Builds a text summary of a unit preset for an internal combat panel and writes it into one
 * label. Redraw is the only method that produces output. It clears a reused StringBuilder and
 * writes a fixed header. It then walks the preset's processed parts and describes each part's
 * preset resolver and subsystem resolvers by their concrete type. TryEntry and TryExit pass
 * through to the base view only when the entered state would actually change.
 */
using Newtonsoft.Json;
using PhantomBrigade.Data;
using System;
using UnityEngine;

public class CIViewInternalCombatSpawnInfo : CIView
{
    /// <summary>
    /// Static handle to the view, assigned in Awake. If several instances wake, the last one to
    /// wake is kept.
    /// </summary>
    public static CIViewInternalCombatSpawnInfo ins;

    public UILabel labelDesc;

    /// <summary>
    /// True only while an instance is registered and the player is running.
    /// </summary>
    static bool IsSafe() { return ins != null && Application.isPlaying; }

    protected override void Awake()
    {
        base.Awake();
        ins = this;
    }

    protected override void Start()
    {
        base.Start();
    }

    public override void TryEntry()
    {
        // Entering a view that is already entered returns early, so the base entry logic runs once
        // per opening.
        if (entered == true)
            return;

        base.TryEntry();
    }

    public override void TryExit(Action callbackOnComplete = null)
    {
        // Exiting a view that is not entered returns early, and the completion callback is never
        // passed on in that case.
        if (entered == false)
            return;

        base.TryExit(callbackOnComplete);
    }

    /// <summary>
    /// Shared by every Redraw call and cleared at the start of each, so the label only ever
    /// receives the latest summary.
    /// </summary>
    System.Text.StringBuilder sb = new System.Text.StringBuilder();

    public void Redraw(PhantomBrigade.Data.DataContainerUnitPreset unitPreset)
    {
        sb.Clear();
        var dataContainerUnitPreset = unitPreset;
        sb.Append("[aa]Custom unit preset info\n");
        sb.Append("Click EDIT to select object hosting the data\n");
        sb.Append("This mode is only available in Editor[ff]\n\n\n");

        // A null preset still produces the header followed by "No data created", so the label
        // never keeps text from an earlier preset.
        if (dataContainerUnitPreset == null)
        {
            sb.Append("No data created");
        }
        else
        {
            sb.Append("MAIN\n\n");
            sb.Append("Unit blueprint: " + dataContainerUnitPreset.blueprintProcessed + "\n");

            // With a null parts collection, only the blueprint line follows the header.
            if (dataContainerUnitPreset.partsProcessed != null)
            {
                foreach (var kvp in dataContainerUnitPreset.partsProcessed)
                {
                    var key = kvp.Key;
                    var part = kvp.Value;

                    sb.Append(key.ToUpperInvariant() + "\n\n");

                    // Only key-driven and tag-driven resolvers get a heading. Any other resolver
                    // type writes nothing except the trailing blank line.
                    if (part.preset != null)
                    {
                        var presetPartSlot = part.preset as DataBlockPartSlotResolverKeys;
                        if (presetPartSlot != null)
                        {
                            sb.Append("Part preset override (key driven)\n");
                            // Null keys print a placeholder line, while an empty key list prints
                            // the heading with no entries under it.
                            if (presetPartSlot.keys != null)
                            {
                                foreach (var presetKey in presetPartSlot.keys)
                                    sb.Append("- " + presetKey + "\n");
                            }
                            else
                                sb.Append("- null or empty\n");
                        }
                        else
                        {
                            var presetPartTag = part.preset as DataBlockPartSlotResolverTags;
                            if (presetPartTag != null)
                            {
                                sb.Append("Part preset override (tag driven)\n");
                                if (presetPartTag.filters != null)
                                {
                                    // Each filter's tag map is written as key-value pairs on a
                                    // line of its own.
                                    foreach (var presetFilter in presetPartTag.filters)
                                        sb.Append("- " + presetFilter.tags.ToStringFormattedKeyValuePairs() + "\n");
                                }
                                else
                                    sb.Append("- null or empty\n");
                            }
                        }

                        sb.Append("\n");
                    }

                    if (part.systems != null)
                    {
                        // This heading has no line break, so the first subsystem entry continues
                        // on the same line.
                        sb.Append("Subsystem overrides: ");
                        foreach (var kvp2 in part.systems)
                        {
                            var systemKey = kvp2.Key;
                            var system = kvp2.Value;
                            // Null subsystem entries are skipped without output, while a present
                            // entry with a null resolver is reported as empty.
                            if (system == null)
                                continue;

                            if (system.resolver == null)
                            {
                                sb.Append("- " + systemKey + ": empty\n");
                                continue;
                            }

                            // Resolver types are tested in the order hardpoint, keys, tags. The
                            // first match writes one line and moves on, and an unmatched type
                            // writes nothing.
                            if (system.resolver is DataBlockSubsystemSlotResolverHardpoint)
                            {
                                sb.Append("- " + systemKey + ": fill from hardpoint\n");
                                continue;
                            }

                            var presetSubsystemKeys = system.resolver as DataBlockSubsystemSlotResolverKeys;
                            if (presetSubsystemKeys != null)
                            {
                                sb.Append("- " + systemKey + " (keys): " + presetSubsystemKeys.keys.ToStringFormatted() + "\n");
                                continue;
                            }

                            var presetSubsystemTags = system.resolver as DataBlockSubsystemSlotResolverTags;
                            if (presetSubsystemTags != null)
                            {
                                sb.Append("- " + systemKey + " (tags): " + presetSubsystemTags.filter.ToStringFormattedKeyValuePairs() + "\n");
                                continue;
                            }
                        }
                    }
                }
            }
        }

        // The label text is replaced as a whole, not appended to.
        labelDesc.text = sb.ToString();
    }
}
