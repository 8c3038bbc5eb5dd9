/*
 * Holds serializable data for world-space Vectrosity lines. VectorLineSettings describes how a
 * line looks, and its values can be copied between instances through a static clipboard.
 * VectorLineInfo records one drawn line with its unit and action IDs, local points and renderer,
 * plus the fill, time and transition values last applied.
 */
using System;
using System.Collections.Generic;
using Vectrosity;
using UnityEngine;
using PhantomBrigade;

[Serializable]
public class VectorLineSettings
{
    public string name; // Used for reapplying to lines simulated in the editor
    public Color color = Color.white.WithAlpha(1f);
    public Color colorSelected = Color.white.WithAlpha(1f);
    public Material material;

    /// <summary>
    /// When non-empty, the color comes from the named faction, and IsColorConfigurable reports the
    /// color fields as not configurable.
    /// </summary>
    public string colorOverrideFromFaction = string.Empty;
    public Texture texture;

    [Range(0f, 6f)]
    public float brightness = 1f;
    [Range(0.01f, 10f)]
    public float depthFade = 1f;
    [Space(10)]
    public Joins joins = Joins.None;
    public LineType type; // Continuous vs Discrete texturing from the start
    [Space(10)]
    public float width = 4.0f;
    public float rightOffset;
    public float verticalOffset = 0.5f;
    [Space(10)]
    public bool continuousTexture = true;
    public bool textureScaleUsed;
    public float textureScale = 1f;
    public bool smooth;
    public bool loop;

    /// <summary>
    /// Static, so every settings instance shares one clipboard: Copy on one instance and Paste on
    /// another transfers the values.
    /// </summary>
    static VectorLineSettings clipboard;

    // Buttons

    void Copy()
    {
        // Created on the first Copy, so a Paste before any Copy does nothing.
        if (clipboard == null)
            clipboard = new VectorLineSettings();
            
        // The name, colorSelected and rightOffset fields are not copied, so a paste keeps the
        // target's own name, selected color and right offset.
        clipboard.material = material;
        clipboard.texture = texture;
        clipboard.color = color;
        clipboard.colorOverrideFromFaction = colorOverrideFromFaction;
        clipboard.brightness = brightness;
        clipboard.depthFade = depthFade;
        clipboard.joins = joins;
        clipboard.type = type;
        clipboard.width = width;
        clipboard.verticalOffset = verticalOffset;
        clipboard.continuousTexture = continuousTexture;
        clipboard.textureScaleUsed = textureScaleUsed;
        clipboard.textureScale = textureScale;
        clipboard.smooth = smooth;
        clipboard.loop = loop;
    }

    void Paste()
    {
        if (clipboard == null)
            return;

        material = clipboard.material;
        texture = clipboard.texture;
        color = clipboard.color;
        colorOverrideFromFaction = clipboard.colorOverrideFromFaction;
        brightness = clipboard.brightness;
        depthFade = clipboard.depthFade;
        joins = clipboard.joins;
        type = clipboard.type;
        width = clipboard.width;
        verticalOffset = clipboard.verticalOffset;
        continuousTexture = clipboard.continuousTexture;
        textureScaleUsed = clipboard.textureScaleUsed;
        textureScale = clipboard.textureScale;
        smooth = clipboard.smooth;
        loop = clipboard.loop;
    }

    // Editor functionality

    bool IsColorConfigurable()
    {
        return string.IsNullOrEmpty(colorOverrideFromFaction);
    }

    void Reapply()
    {
        // Requires CIHelperVectorLinesWorld.ins to be set when called.
        CIHelperVectorLinesWorld.ins.ReapplySettings(this);
    }
}

[Serializable]
public class VectorLineInfo
{
    /// <summary>
    /// Both IDs start as IDUtility.invalidID until they are assigned.
    /// </summary>
    public int unitID = IDUtility.invalidID;
    public int actionID = IDUtility.invalidID;

    public VectorLine line;
    public List<Vector3> localPoints;
    public VectorLineSettings settingsLast;
    public MeshRenderer renderer;
    public Texture textureLast;

    /// <summary>
    /// Defaults: the To fills start at 1, the From fills at 0 and every transition value at 0.1
    /// until first set.
    /// </summary>
    public float fillXToLast = 1f;
    public float fillYToLast = 1f;
    public float fillXFromLast;
    public float fillYFromLast;

    public bool selected;
    public bool friendly;

    public float actionStartTime;
    public float actionDuration;

    public float timeFromLast;
    public float timeToLast;

    public float transitionXFromLast = 0.1f;
    public float transitionXToLast = 0.1f;

    public float transitionYFromLast = 0.1f;
    public float transitionYToLast = 0.1f;
}
