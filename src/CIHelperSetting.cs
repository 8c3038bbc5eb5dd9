/*
 * Holds the widgets of one settings row: a shared name, gradient and background, plus separate
 * holders for toggle, slider and level controls.
 */
using UnityEngine;
using System;

public class CIHelperSetting : MonoBehaviour
{
    public CIScrollViewElementSimple scrollElement;

    public UILabel sharedLabelName;
    public UISprite sharedSpriteGradient;
    public UISprite sharedSpriteBackground;
    /// <summary>
    /// NonSerialized keeps this color out of Unity serialization, so it is not saved with the
    /// object.
    /// </summary>
    [NonSerialized]
    public Color sharedSpriteGradientColor;

    public GameObject toggleHolder;
    public CIButton toggleButton;
    public CIHoverable toggleHoverable;
    public UILabel toggleLabel;

    public GameObject sliderHolder;
    public CIBar sliderBar;

    public GameObject levelHolder;
    public UILabel levelLabel;
    public CIButton levelButtonLeft;
    public CIButton levelButtonRight;
    public UISprite levelSpriteBackground;
    public UISprite levelSpriteIndex;
}
