/*
 * Holds one socket's button, equipped-entry helper, empty widget, name label, icons and hardpoint
 * background, plus runtime-only target position and hardpoint-background target alpha, target
 * height and current height, which Unity does not serialize.
 */
using System;
using UnityEngine;

public class CIHelperLoadoutSocket : MonoBehaviour
{
    public CIButton buttonBody;
    public CIHelperLoadoutEntry helperEquipped;
    public UIWidget widgetEmpty;
    public UILabel labelName;
    public UISprite spriteIcon;
    public UISprite spriteFoldout;
    public UISprite spriteRating;
    public UIWidget widgetBackgroundHardpoints;
    [NonSerialized]
    public Vector3 targetPosition = new Vector3(0, 0, 0);
    [NonSerialized]
    public float targetBackgroundHardpointsAlpha;
    [NonSerialized]
    public float targetBackgroundHardpointsHeight;
    [NonSerialized]
    public float currentBackgroundHardpointsHeight;
}
