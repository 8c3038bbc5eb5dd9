using UnityEngine;
using System.Collections.Generic;
using System.Linq;

/// <summary>
/// Helper for managing fonts.
/// </summary>

public static class UIFontHelper
{
    /// <summary>
    /// Set before loading in Initialize, so a failed load is not retried automatically by the
    /// getters.
    /// </summary>
    private static bool init = false;
    private static string setKey = setKeyDefault;
    public const string setKeyDefault = "default";
    public const string setKeyJP = "jp";
    public const string setKeyTC = "tc";
    public const string setKeyOX = "ox";
    private static Dictionary<FontWeight, NGUIFont> assets = new Dictionary<FontWeight, NGUIFont>();
    private static Dictionary<string, Dictionary<FontWeight, string>> paths = new Dictionary<string, Dictionary<FontWeight, string>>()
    {
        { setKeyDefault, new Dictionary<FontWeight, string>()
            {
                { FontWeight.Thin, "Content/UI/Fonts/Roboto-Thin" },
                { FontWeight.Light, "Content/UI/Fonts/Roboto-Light" },
                { FontWeight.Regular, "Content/UI/Fonts/Roboto-Regular" },
                { FontWeight.Medium, "Content/UI/Fonts/Roboto-Medium" },
                { FontWeight.Bold, "Content/UI/Fonts/Roboto-Bold" }
            }
        },
        { setKeyJP, new Dictionary<FontWeight, string>()
            {
                { FontWeight.Thin, "Content/UI/Fonts/NotoSansJP-Thin" },
                { FontWeight.Light, "Content/UI/Fonts/NotoSansJP-Light" },
                { FontWeight.Regular, "Content/UI/Fonts/NotoSansJP-Regular" },
                { FontWeight.Medium, "Content/UI/Fonts/NotoSansJP-Medium" },
                { FontWeight.Bold, "Content/UI/Fonts/NotoSansJP-Bold" }
            }
        },
        { setKeyTC, new Dictionary<FontWeight, string>()
            {
                { FontWeight.Thin, "Content/UI/Fonts/NotoSansTC-Thin" },
                { FontWeight.Light, "Content/UI/Fonts/NotoSansTC-Light" },
                { FontWeight.Regular, "Content/UI/Fonts/NotoSansTC-Regular" },
                { FontWeight.Medium, "Content/UI/Fonts/NotoSansTC-Medium" },
                { FontWeight.Bold, "Content/UI/Fonts/NotoSansTC-Bold" }
            }
        },
        { setKeyOX, new Dictionary<FontWeight, string>()
            {
                { FontWeight.Thin, "Content/UI/Fonts/Oxanium-Thin" },
                { FontWeight.Light, "Content/UI/Fonts/Oxanium-Light" },
                { FontWeight.Regular, "Content/UI/Fonts/Oxanium-Regular" },
                { FontWeight.Medium, "Content/UI/Fonts/Oxanium-Medium" },
                { FontWeight.Bold, "Content/UI/Fonts/Oxanium-Bold" }
            }
        }
    };
    private const string fontNameSegmentThin = "Thin";
    private const string fontNameSegmentLight = "Light";
    private const string fontNameSegmentRegular = "Regular";
    private const string fontNameSegmentMedium = "Medium";
    private const string fontNameSegmentBold = "Bold";

    #region Public Operations

    /// <summary>
    /// Initializes font asset references.
    /// MUST be called before any font get calls.
    /// </summary>
    public static void Initialize(string setKeyNew)
    {
        // Mark as inited
        init = true;

        // Clear assets
        assets.Clear();

        // Verify key & load set
        if (string.IsNullOrEmpty(setKeyNew) || !paths.ContainsKey(setKeyNew))
        {
            Debug.LogError("Failed to find font paths for current font set key: " + setKeyNew + " | Available sets: "
                + UtilityString.ToStringFormatted(paths.Keys));
            // An unknown, null or empty key falls back to the default set rather than leaving
            // assets empty, so a bad key still yields usable fonts.
            setKey = setKeyDefault;
        }
        else
        {
            setKey = setKeyNew;
        }

        // Grab font paths for set
        Dictionary<FontWeight, string> pathsCurrent = paths[setKey];

        // Load assets via resources
        foreach (KeyValuePair<FontWeight, string> setPair in pathsCurrent)
        {
            // Alias
            FontWeight fontWeight = setPair.Key;
            string setValue = setPair.Value;

            // Load asset
            NGUIFont fontAssetLoad = Resources.Load<NGUIFont>(setValue);

            // Error
            if (fontAssetLoad == null)
            {
                Debug.LogError(string.Format("Failed to find font weight {0} for set {1} at path {2}", fontWeight, setKey, setValue));
                // A missing resource leaves that weight absent from assets; GetFontWithWeight then
                // logs and returns null for it instead of throwing.
                continue;
            }

            // Add
            assets.Add(fontWeight, fontAssetLoad);
        }

        // Statics
        if (!string.Equals(setKey, setKeyDefault))
        {
            // Logged only for non-default sets, so switching back to default is silent.
            Debug.Log("Font set changed to " + setKey + ". New asset paths:\n"
                    + UtilityString.ToStringFormatted(assets, true, null, true, "- "));
        }
    }

    /// <summary>
    /// Gets a font for the given weight. 
    /// </summary>
    public static NGUIFont GetFontWithWeight(FontWeight weight)
    {
        // Auto-init
        if (!init)
        {
            // Lazy init uses the current setKey, which is the default until Initialize has run
            // with another key.
            Initialize(setKey);
        }

        // Get asset
        NGUIFont returnLoadedAsset = null;
        if (!assets.TryGetValue(weight, out returnLoadedAsset))
        {
            Debug.LogError(string.Format("Failed to find font asset for weight {0}", weight));
            // Callers get null here, and RefreshFontOnLabel assigns that null to the label as is.
            return null;
        }

        // Return
        return returnLoadedAsset;
    }

    /// <summary>
    /// Marks all NGUIFont for rebuild and refreshes all labels globally.
    /// </summary>
    public static void RebuildFontsGlobally(bool refreshLabels)
    {
        // Auto-init
        if (!init)
        {
            Initialize(setKey);
        }

        // assets holds only fonts that loaded, so every value here is non-null.
        foreach (KeyValuePair<FontWeight, NGUIFont> fontPair in assets)
        {
            // Mark font for rebuild
            fontPair.Value.MarkAsChanged();
        }

        // Refresh all fonts on all labels
        if (refreshLabels)
        {
            // Passing true includes inactive objects, so hidden labels are refreshed too.
            UILabel[] labels = Object.FindObjectsOfType<UILabel>(true);
            for (int i = 0; i < labels.Length; i++)
            {
                // Enum refresh
                INGUIFont labelFontTemp = labels[i].font;
                // Nulling and then reassigning the same font makes the label treat it as a change;
                // assigning the same reference directly could be ignored as no-op.
                labels[i].font = null;
                labels[i].font = labelFontTemp;
            }
        }
    }

    /// <summary>
    /// Refreshes references and sizes on all fonts on all labels, in-scene.
    /// </summary>
    /// <param name="rebuildFirst">If set to true then rebuild first.</param>
    public static void RefreshFontsGlobally(bool rebuildFirst)
    {
        // Rebuild fonts
        if (rebuildFirst)
        {
            // Labels are not refreshed here because the loop below reassigns each label's font
            // anyway.
            RebuildFontsGlobally(false);
        }

        // Refresh all fonts on all labels globally
        UILabel[] labels = Object.FindObjectsOfType<UILabel>(true);
        for (int i = 0; i < labels.Length; i++)
        {
            RefreshFontOnLabel(labels[i]);
        }
    }

    /// <summary>
    /// Refreshes the font on the given label, using the font weight stored on the label.
    /// </summary>
    public static void RefreshFontOnLabel(UILabel label)
    {
        // Validate
        if (label == null
            || label.GetComponent<CIFontLock>() != null)
        {
            // Labels carrying a CIFontLock component are left untouched, as are null labels.
            return;
        }

        // Backwards compatibility: if new font weight variable is unassigned, derive from font
        if (label.fontWeight == -1)
        {
            // Derive from TTF
            if (label.trueTypeFont != null)
            {
                string ttfName = label.trueTypeFont.name;
                // Only writes the weight when it is still -1, so an explicit weight stored on the
                // label always takes precedence over the font name.
                label.fontWeight = GetFontWeightIndexFromName(ttfName);
            }
            // Derive from NGUI font
            else if (label.font != null && label.font is NGUIFont)
            {
                string nguiFontName = ((NGUIFont)label.font).name;
                label.fontWeight = GetFontWeightIndexFromName(nguiFontName);
            }
        }

        // Validate again
        if (label.fontWeight == -1)
        {
            // Reached when neither a true-type nor an NGUIFont name contained a known weight
            // segment, or the label had no font at all.
            Debug.LogWarning("Failed to refresh font on label: " + label.GetTransformPath());
            return;
        }

        // Get appropriate font
        NGUIFont fontRefreshed = UIFontHelper.GetFontWithWeight((FontWeight)label.fontWeight);

        // Re-assign
        label.font = fontRefreshed;
    }

    #endregion Public Operations

    #region Internals

    /// <summary>
    /// Returns the FontWeight index derived from a font name containing a known suffix.
    /// </summary>
    private static int GetFontWeightIndexFromName(string fontName)
    {
        // Checks run in a fixed order and the first segment found wins, so a name holding several
        // segments maps to the earliest one tested; Thin is tested before Light, Regular, Medium
        // and Bold.
        if (fontName.Contains(fontNameSegmentThin))
        {
            return (int)FontWeight.Thin;
        }
        else if (fontName.Contains(fontNameSegmentLight))
        {
            return (int)FontWeight.Light;
        }
        else if (fontName.Contains(fontNameSegmentRegular))
        {
            return (int)FontWeight.Regular;
        }
        else if (fontName.Contains(fontNameSegmentMedium))
        {
            return (int)FontWeight.Medium;
        }
        else if (fontName.Contains(fontNameSegmentBold))
        {
            return (int)FontWeight.Bold;
        }
        // -1 is the same sentinel the label uses for an unassigned weight, so callers treat "no
        // known segment" and "never set" alike.
        return -1;
    }

    #endregion Internals
}
