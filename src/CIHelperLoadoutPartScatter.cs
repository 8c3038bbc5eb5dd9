using Entitas;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.Rendering;
using UnityEngine.UI;
using System.Linq;
using Sirenix.OdinInspector;
using PhantomBrigade;
using PhantomBrigade.Functions;
using PhantomBrigade.Data;

/// <summary>
/// Draws top and bottom scatter cone sprites for the idle angle and, when different, the wider
/// angle used while moving.
/// </summary>
public class CIHelperLoadoutPartScatter : MonoBehaviour
{
    //References
    private const string onValueChanged = "RedrawAngle";
    /// <summary> Widget for queuing redraws </summary>
    public UIWidget widget;
    /// <summary> Holder for regular scatter </summary>
    public GameObject holderMain;
    /// <summary> Holder for scatter when weapon's unit is moving </summary>
    public GameObject holderWide;
    /// <summary> Top cone sprite within the holder for regular scatter </summary>
    public UIBasicSprite coneMainSpriteTop;
    /// <summary> Bottom cone sprite within the holder for regular scatter </summary>
    public UIBasicSprite coneMainSpriteBottom;
    /// <summary> Top cone sprite within the holder for expanded scatter when the weapon's unit is moving </summary>
    public UIBasicSprite coneWideSpriteTop;
    /// <summary> Bottom cone sprite within the holder for expanded scatter when the weapon's unit is moving </summary>
    public UIBasicSprite coneWideSpriteBottom;
    /// <summary> Color for regular scatter ray sprites </summary>
    public Color colorConeMain;
    /// <summary> Color for expanded scatter ray sprites when the unit is moving </summary>
    public Color colorConeWide;
    /// <summary> Hint near the scatter angle below the ruler </summary>
    public UILabel labelAngleHint;
    /// <summary> Value near the scatter angle below the ruler </summary>
    public UILabel labelAngleValue;
    /// <summary> Width of scatter range within which it narrows down towards the ray position </summary>
    public int coneRegionWidth = 240;
    /// <summary> Maximum width of both rays at top and bottom of the scatter range </summary>
    public int coneRegionHeight = 60;
    /// <summary> Ray sprites that remain the same between the two scatter modes </summary>
    public List<UIWidget> widgetsConeMain;
    /// <summary> Ray sprites that differ between scatter modes (widened if the unit is moving) </summary>
    public List<UIWidget> widgetsConeWide;
    /// <summary> Whether to move rays up or down to represent sharper difference in scatter angles </summary>
    public bool heightOffsetUsed = false;
    /// <summary> How much to multiply ray offset by before adding it when heightOffsetUsed is enabled </summary>
    public float heightOffsetMultiplier = 0.5f;
    /// <summary> Base scatter angle </summary>
    public float angleMain = 30f;
    /// <summary> Wider scatter angle </summary>
    public float angleWide  = 45f;
    /// <summary> Amount that'll be added to angleMain when calculating scatter ray visuals </summary>
    public float angleOffsetMain = 5f;
    /// <summary> Amount that'll be added to angleWide when calculating scatter ray visuals </summary>
    public float angleOffsetWide = 5f;

    /// <summary>
    /// Clamps the inputs, sizes and places the idle cone, then the wide cone if it differs, then
    /// sets colors and labels.
    /// </summary>
    public void RedrawAngle()
    {
        coneRegionWidth = Mathf.Max(2, coneRegionWidth);
        coneRegionHeight = Mathf.Max(2, coneRegionHeight);

        // The cone is half the region height on each side; 60 gives a radius of 30.
        int radius = Mathf.RoundToInt((float)coneRegionHeight * 0.5f);
        
        angleMain = Mathf.Clamp(angleMain, 1f, 120f);
        // The wide angle never drops below the idle angle, so the wide cone is never narrower.
        angleWide = Mathf.Clamp(angleWide, angleMain, 120f);
        angleOffsetMain = Mathf.Max(0f, angleOffsetMain);
        angleOffsetWide = Mathf.Max(0f, angleOffsetWide);
        bool wideHolderShowing = !UtilityMath.RoughlyEqual(angleWide, angleMain);

        // Cache angles, convert to radians for Mathf operations

        float angleTotalMain = (angleMain + angleOffsetMain) * 0.5f;
        // Half the total angle is used because each sprite draws only one side of the cone.
        float angleRadiansMain = angleTotalMain * Mathf.Deg2Rad;

        // Determine cone height and width based on main scatter angle

        // first calculate the number for cone width and height independently based on a "prefab" size for the cone (240x60)
        float height = radius;
        float length = height / Mathf.Tan(angleRadiansMain);
        // The factor is never below 1, so a cone only shrinks to fit the region width and never
        // grows. With radius 30 and half angle 17.5°, length is about 95, within 240, so nothing
        // scales.
        float scaleFactor = Mathf.Max(1f, length / coneRegionWidth);
        float scaleFactorInverse = 1f / scaleFactor;
        // then scale proportionally to fit width
        height *= scaleFactorInverse;
        length *= scaleFactorInverse;

        // By this point, height and width can be represented as integers (pixels)

        int widthPixels = Mathf.Max(2, Mathf.RoundToInt(length));
        int heightPixels = Mathf.Max(2, Mathf.RoundToInt(height));
        // Moves the sprites toward the centre line by part of the height lost to scaling.
        int heightOffsetMain = heightOffsetUsed ? Mathf.RoundToInt(((float)radius - heightPixels) * heightOffsetMultiplier) : 0; // multiplier should help with lining up direction with the visible scatter stat value
        
        coneMainSpriteTop.SetDimensions(widthPixels, heightPixels);
        coneMainSpriteBottom.SetDimensions(widthPixels, heightPixels);

        holderWide.SetActive(wideHolderShowing);
        if (wideHolderShowing)
        {
            //Cache and convert to radians

            // this angle is more in line with visible range for the optimal scatter angle 
            float angleTotalWide = Mathf.Max(angleTotalMain, (angleWide + angleOffsetMain + angleOffsetWide) * 0.5f);
            float angleRadiansWide = angleTotalWide * Mathf.Deg2Rad;

            // basic formulas are the same as before, just change hypotenuse angle (only affects length) and verify length after downsizing
            float height2 = radius;
            float length2 = height2 / Mathf.Tan(angleRadiansWide);
            
            // verify that the scatter isn't too wide within the main scatter height
            float scaleFactorWide = Mathf.Max(1f, length2 / coneRegionWidth);
            float scaleFactorWideInverse = 1f / scaleFactorWide;
            // then scale proportionally to fit width
            height2 *= scaleFactorWideInverse;
            length2 *= scaleFactorWideInverse;

            // By this point, height and width can be represented as integers (pixels)
            // The process is mostly repeated for the wider scatter cone

            int widthPixels2 = Mathf.Max(2, Mathf.RoundToInt(length2));
            int heightPixels2 = Mathf.Max(2, Mathf.RoundToInt(height2));
            int heightOffsetMainWide = heightOffsetUsed ? Mathf.RoundToInt(((float)radius - heightPixels2) * heightOffsetMultiplier) : 0; // multiplier should help with lining up direction with the visible scatter stat value
            // The wide cone's offset is never less than the idle cone's, so the wide cone never
            // sits outside it.
            heightOffsetMainWide = Mathf.Max(heightOffsetMainWide, heightOffsetMain);

            // Shrinks the wide cone so that its height plus offset stays within the radius;
            // clamped to 1 so it only ever shrinks.
            float scaleFactorHeight = Mathf.Clamp01(Mathf.Max(1f, (float)radius - heightOffsetMainWide)/ (float)height2);
            height2 *= scaleFactorHeight;
            length2 *= scaleFactorHeight;

            // These two names are filled swapped and passed to SetDimensions swapped, so width
            // ends up from length2 and height from height2, as with the idle cone.
            heightPixels2 = Mathf.Max(2, Mathf.RoundToInt(length2));
            widthPixels2 = Mathf.Max(2, Mathf.RoundToInt(height2));
            
            coneWideSpriteTop.SetDimensions(heightPixels2, widthPixels2);
            coneWideSpriteBottom.SetDimensions(heightPixels2, widthPixels2);

            coneWideSpriteTop.transform.localPosition = new Vector3(2, heightOffsetMainWide, 0);
            coneWideSpriteBottom.transform.localPosition = new Vector3(2, -heightOffsetMainWide, 0);
        }

        coneMainSpriteTop.transform.localPosition = new Vector3(2, heightOffsetMain, 0);
        coneMainSpriteBottom.transform.localPosition = new Vector3(2, -heightOffsetMain, 0);

        // The idle-cone widgets take colorConeMain when both cones show and colorConeWide when
        // only one shows.
        Color scatterConeColor = wideHolderShowing ? colorConeMain : colorConeWide;
        foreach (UIWidget widget in widgetsConeMain)
        {
            widget.color = scatterConeColor;
        }

        if (wideHolderShowing)
        {
            labelAngleHint.text = "Scatter (idle — moving)";
            labelAngleValue.text = $"{Mathf.RoundToInt(angleMain)}° — {Mathf.RoundToInt(angleWide)}°";
        }
        else
        {
            labelAngleHint.text = "Scatter";
            labelAngleValue.text = $"{Mathf.RoundToInt(angleMain)}°";
        }
    }
}
