/*
 * Holds references for one subsystem slot: its button, icon, name and hardpoint labels, fill and
 * frame sprites, and two widget lists.
 */
using Entitas;
using System.Collections.Generic;
using UnityEngine;
using UnityEngine.UI;
using Sirenix.OdinInspector;
using PhantomBrigade;

public class CIHelperLoadoutPartSubsystem : MonoBehaviour
{
    public CIButton button;
    public UISprite spriteIcon;
    public UILabel labelName;
    public UILabel labelHardpoint;
    public UISprite spriteFill;
    public UISprite spriteFrame;
    public UISprite spriteFrameLock;
    public UISprite spriteFrameHardpoint;
    public List<UIWidget> widgetsFilled;
    public List<UIWidget> widgetsEmpty;
}
